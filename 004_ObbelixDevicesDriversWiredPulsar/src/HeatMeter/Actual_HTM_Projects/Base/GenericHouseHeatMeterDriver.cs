/*
 * Extends the generic heat meter driver with registers for a house meter: season switch dates
 * packed as day and month bytes, extra consumption limits, winter and summer virtual temperatures,
 * and mass-control values. It replaces the archive-depth and energy-accounting helpers by hiding
 * the base properties with new. Which helper a caller gets therefore depends on the static type of
 * its reference. The replacement ArchivingDepthInfo can write the event log depth and re-reads its
 * register after each write. The replacement EnergyAccountingParameters fixes the accounting type
 * to Heat.
 */
using System;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base
{
    public class GenericHouseHeatMeterDriver : GenericHeatMeterDriver
    {
        /// <summary>
        /// The base constructor runs first and has already built the base helpers. These
        /// assignments fill the hiding properties, so code that holds this object as a
        /// GenericHeatMeterDriver still sees the base instances, each with its own separate cache.
        /// </summary>
        public GenericHouseHeatMeterDriver()
        {
            NetArchivingDepthInfo = new ArchivingDepthInfo(this);
            NetEnergyAccountingParameters = new EnergyAccountingParameters(this);
        }

        public SeasonModeActivationDate NetDateSwitchToWinterMode
        {
            get
            {
                // The low byte holds the day and the high byte the month. For 0x0A0F the getter
                // returns day 15, month 10. Setting day 15, month 10 writes 10 << 8 | 15 = 2575.
                // Register 51 below uses the same layout.
                ushort regValue = NetReadParameter<ushort>(50);
                return new SeasonModeActivationDate((byte)regValue, (byte)(regValue >> 8));
            }
            set => NetWriteParameter(50, (int)value.Month << 8 | (int)value.Day);
        }

        public SeasonModeActivationDate NetDateSwitchToSummerMode
        {
            get
            {
                ushort regValue = NetReadParameter<ushort>(51);
                return new SeasonModeActivationDate((byte)regValue, (byte)(regValue >> 8));
            }
            set => NetWriteParameter(51, (int)value.Month << 8 | (int)value.Day);
        }

        /// <summary>
        /// Reads the same register 299 as the inherited NetIsReturnFlowAccounting, with the same
        /// rule: only a byte of 1 gives true.
        /// </summary>
        public bool NetIsReturnFlowAllowed => NetReadParameter<byte>(299) == 1;

        public float NetMinimumConsumption2 => NetReadParameter<float>(300);

        public float NetMaximumConsumption2 => NetReadParameter<float>(301);

        public float NetMinimumConsumption3 => NetReadParameter<float>(302);

        public float NetMaximumConsumption3 => NetReadParameter<float>(303);

        /// <summary>
        /// Register 315 is also read by the inherited NetVirtualTemperature, so both return the
        /// same value; only this property can write it.
        /// </summary>
        public float NetVirtualTemperatureInWinter { get => NetReadParameter<float>(315); set => NetWriteParameter(315, value); }

        public float NetVirtualTemperatureInSummer { get => NetReadParameter<float>(318); set => NetWriteParameter(318, value); }


        public byte NetNominalPressureX100 => NetReadParameter<byte>(337);

        public new ArchivingDepthInfo NetArchivingDepthInfo { get; }

        public new EnergyAccountingParameters NetEnergyAccountingParameters { get; }

        public byte NetEnergyCalculationFormula { get => NetReadParameter<byte>(371); set => NetWriteParameter(371, value); }

        public byte NetEnergyControlMethod { get => NetReadParameter<byte>(372); set => NetWriteParameter(372, value); }


        /// <summary>
        /// The stored float is multiplied by 100 on each read, so a stored 0.05 reads as 5. There
        /// is no setter.
        /// </summary>
        public float NetMaximumUnbalanceForMassControl => NetReadParameter<float>(768) * 100;

        public byte NetMassControlMethod { get => NetReadParameter<byte>(769); set => NetWriteParameter(769, value); }

        public float NetInputMassConsumption => NetReadParameter<float>(770);

        public float NetOutputMassConsumption => NetReadParameter<float>(771);

        public float NetMassConsumptionLostWater => NetReadParameter<float>(772);


        /// <summary>
        /// new hides the base Channels type while inheriting from it, so the base channels 0 and 2
        /// to 11 can still be reached through this class alongside the ones added here.
        /// </summary>
        public new class Channels : GenericHeatMeterDriver.Channels
        {
            public Channels()
            {
            }
            public static readonly ChannelInfo InputPipeReverseVolumeChannelInfo = new ChannelInfo<float>(1);
            public static readonly ChannelInfo InputPressureChannelInfo = new ChannelInfo<float>(12);
            public static readonly ChannelInfo OutputPressureChannelInfo = new ChannelInfo<float>(13);
            public static readonly ChannelInfo OutputPipeVolumeChannelInfo = new ChannelInfo<float>(14);
            public static readonly ChannelInfo LostOrConsumedWaterVolumeChannelInfo = new ChannelInfo<float>(15);
            public static readonly ChannelInfo InputPipeWeightChannelInfo = new ChannelInfo<float>(16);
            public static readonly ChannelInfo InputPipeReverseWeightChannelInfo = new ChannelInfo<float>(17);
            public static readonly ChannelInfo ReturnPipeWeightChannelInfo = new ChannelInfo<float>(18);
            public static readonly ChannelInfo LostOrConsumedWaterWeightChannelInfo = new ChannelInfo<float>(19);
            public static readonly ChannelInfo UltrasonicAmplitude = new ChannelInfo<float>(20);

        }

        /// <summary>
        /// A plain day and month pair with no range checks; the setters above write whatever bytes
        /// it holds.
        /// </summary>
        public struct SeasonModeActivationDate
        {
            public SeasonModeActivationDate(byte day, byte month)
            {
                Day = day;
                Month = month;
            }
            public byte Day { get; set; }


            public byte Month { get; set; }


        }

        /// <summary>
        /// Adds a writable EventLogDepth and a cache that is cleared after each write. isMaskActual
        /// starts false, so the first GetMask clears mask and reads register 130 through the base
        /// method. Later calls return the stored mask until ChangeParameter sets isMaskActual back
        /// to false.
        /// </summary>
        public new class ArchivingDepthInfo : GenericHeatMeterDriver.ArchivingDepthInfo
        {
            protected readonly GenericHouseHeatMeterDriver driver;
            public ArchivingDepthInfo(GenericHouseHeatMeterDriver driver) : base(driver)
            {
                this.driver = driver;
            }

            private bool isMaskActual;

            private ushort hourlyArchiveDepth, dailyArchiveDepth, monthlyArchiveDepth, eventLogDepth;
            public new ushort HourlyArchiveDepth => hourlyArchiveDepth = (ushort)GetMask();

            public new ushort DailyArchiveDepth => dailyArchiveDepth = (ushort)(GetMask() >> 16);

            public new ushort MonthlyArchiveDepth => monthlyArchiveDepth = (ushort)(GetMask() >> 32);

            /// <summary>
            /// The getter stores its slice in eventLogDepth. The setter passes through
            /// ChangeParameter, which compares the new value with that field.
            /// </summary>
            public new ushort EventLogDepth { get => eventLogDepth = (ushort)(GetMask() >> 48); set => ChangeParameter(ref eventLogDepth, value); }

            protected override ulong GetMask()
            {
                if (isMaskActual)
                    return (ulong)mask;

                isMaskActual = true;
                mask = null;
                return base.GetMask();
            }
            /// <summary>
            /// Returns without writing when the value equals the field. Otherwise it puts
            /// eventLogDepth in bits 48–63 above the other three depths, writes the 64-bit value to
            /// register 130, and marks the cache stale. For example, depths 3840, 90 and 36 with a
            /// new event depth of 20 give 0x00140024005A0F00.
            /// </summary>
            private void ChangeParameter<T>(ref T field, T value)
            {
                if (field.Equals(value))
                    return;

                field = value;
                // All four depths are written back as one 64-bit value, so the other fields must
                // already hold device values; they are read from the device here before writing.
                ulong currentMask = GetMask();
                hourlyArchiveDepth = (ushort)currentMask;
                dailyArchiveDepth = (ushort)(currentMask >> 16);
                monthlyArchiveDepth = (ushort)(currentMask >> 32);
                ulong ch_archive_mask = ((ulong)eventLogDepth << 48) | ((ulong)monthlyArchiveDepth << 32) | ((ulong)dailyArchiveDepth << 16) | hourlyArchiveDepth;
                driver.NetWriteParameter(PARAM_ADDRESS, ch_archive_mask);
                isMaskActual = false;
            }
        }

        /// <summary>
        /// Unit and install place are still decoded from register 369, but the accounting type
        /// always reports Heat whatever bits 4–6 hold.
        /// </summary>
        public new class EnergyAccountingParameters : GenericHeatMeterDriver.EnergyAccountingParameters
        {
            public EnergyAccountingParameters(GenericHeatMeterDriver driver) : base(driver)
            {

            }
            public override EnergyAccountingTypes EnergyAccountingType => EnergyAccountingTypes.Heat;
        }
    }
}
