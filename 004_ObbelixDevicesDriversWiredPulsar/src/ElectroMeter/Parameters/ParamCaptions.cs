using System;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Parameters
{
    /// <summary>
    /// Номера параметров трехфазного прибора учета. A value the one-phase meter also has keeps the
    /// one-phase number; the rest sit in numbers no other electricity meter parameter uses.
    /// </summary>
    public static class ParamCaptions
    {
        public const UInt32 Frequency = 256;

        /// <summary>
        /// Each phase is a block of ten numbers, Voltage at +0 up to CoeffReactPower at +9.
        /// </summary>
        public const UInt32 PhaseA = 266;
        public const UInt32 PhaseB = 276;
        public const UInt32 PhaseC = 286;

        /// <summary>
        /// The one-phase meter reads its neutral current here too (its neutral block starts at 299).
        /// </summary>
        public const UInt32 NeturalCurrent = 300;

        public const UInt32 ActivePowerSumm = 307;
        public const UInt32 ReactivePowerSumm = 308;
        public const UInt32 FullPowerSumm = 309;
        public const UInt32 CoeffPowerSumm = 310;
        public const UInt32 CoeffReactPower = 311;
        public const UInt32 CoeffAsymmetriesVoltage = 312;

        public const UInt32 ModificationInfo = 364;

        public const UInt32 RelayCriteriaActivePowerTariff1 = 400;
        public const UInt32 RelayCriteriaActivePowerTariff2 = 401;
        public const UInt32 RelayCriteriaActivePowerTariff3 = 402;
        public const UInt32 RelayCriteriaActivePowerTariff4 = 403;

        public const UInt32 RatedVoltage = 477;
        public const UInt32 ThresholdDeviationRatedVoltage = 478;
        public const UInt32 CurrentJournalLimit = 482;
        public const UInt32 PowerJournalLimit = 483;

        /// <summary>
        /// Each deviation group is Positive, Negative and Established at +0, +1 and +2.
        /// </summary>
        public const UInt32 VoltageDeviationA = 524;
        public const UInt32 VoltageDeviationB = 527;
        public const UInt32 VoltageDeviationC = 530;

        public const UInt32 TelesignalizationInputs = 533;
        public const UInt32 CheckingIntervalForRelayActivation = 534;
        public const UInt32 VoltageTransformCoef = 535;
        public const UInt32 CurrentTransformCoef = 536;
        public const UInt32 LcdUsingTransformCoef = 537;
    }
}
