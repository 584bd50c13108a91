using System;
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Parameters;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Devices;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter
{
    /// <summary>
    /// Трехфазный прибор учета ЭЛЕКТОРИКА ПУЛЬСАР М
    /// </summary>
    public partial class ThreePhaseElectroMeterDriver : ElectroMeterDriver
    {
        #region ---- Конструктор ----
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ThreePhaseElectroMeterDriver()
            : this(new ElectroMeterAdapter())
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        protected internal ThreePhaseElectroMeterDriver(ElectroMeterAdapter adapter)
            : base(adapter)
        {
        }
        #endregion

        #region ---- Свойства ----

        /// <summary>
        /// Модификация прибора
        /// </summary>
        public ModificationInfo NetModification { get { return ModificationInfo.Parse(NetReadParameter<UInt64>(ParamCaptions.ModificationInfo)); } }

        /// <summary>
        /// Спецификация параметров, общих для всех фаз
        /// </summary>
        public Common NetCommon { get { return new Common(this); } }

        /// <summary>
        /// Спецификация параметров фазы A
        /// </summary>
        public Phase NetPhaseA { get { return new Phase(this, (int)ParamCaptions.PhaseA); } }

        /// <summary>
        /// Спецификация параметров фазы B
        /// </summary>
        public Phase NetPhaseB { get { return new Phase(this, (int)ParamCaptions.PhaseB); } }

        /// <summary>
        /// Спецификация параметров фазы C
        /// </summary>
        public Phase NetPhaseC { get { return new Phase(this, (int)ParamCaptions.PhaseC); } }

        /// <summary>
        /// Спецификация параметров фаз A, B, C
        /// </summary>
        public IList<Phase> NetPhases { get { return new[] { NetPhaseA, NetPhaseB, NetPhaseC }; } }

        /// <summary>
        /// Получить/записать критериальное значение активной мощности (т1) для формирования управляющих воздействий, Вт
        /// </summary>
        public Double NetRelayCriteriaActivePowerTariff1
        {
            // Watts are sent as signed watts, rounded to the whole watt.
            set { NetWriteParameter(ParamCaptions.RelayCriteriaActivePowerTariff1, (Int32)Math.Round(value)); }
            get { return NetReadParameter<Int32>(ParamCaptions.RelayCriteriaActivePowerTariff1); }
        }

        /// <summary>
        /// Получить/записать критериальное значение активной мощности (т2) для формирования управляющих воздействий, Вт
        /// </summary>
        public Double NetRelayCriteriaActivePowerTariff2
        {
            set { NetWriteParameter(ParamCaptions.RelayCriteriaActivePowerTariff2, (Int32)Math.Round(value)); }
            get { return NetReadParameter<Int32>(ParamCaptions.RelayCriteriaActivePowerTariff2); }
        }

        /// <summary>
        /// Получить/записать критериальное значение активной мощности (т3) для формирования управляющих воздействий, Вт
        /// </summary>
        public Double NetRelayCriteriaActivePowerTariff3
        {
            set { NetWriteParameter(ParamCaptions.RelayCriteriaActivePowerTariff3, (Int32)Math.Round(value)); }
            get { return NetReadParameter<Int32>(ParamCaptions.RelayCriteriaActivePowerTariff3); }
        }

        /// <summary>
        /// Получить/записать критериальное значение активной мощности (т4) для формирования управляющих воздействий, Вт
        /// </summary>
        public Double NetRelayCriteriaActivePowerTariff4
        {
            set { NetWriteParameter(ParamCaptions.RelayCriteriaActivePowerTariff4, (Int32)Math.Round(value)); }
            get { return NetReadParameter<Int32>(ParamCaptions.RelayCriteriaActivePowerTariff4); }
        }

        /// <summary>
        /// Получить информацию о состоянии входов телесигнализации
        /// </summary>
        public TelesignalizationInputsInfo NetTelesignalizationInputs
        {
            // Bit 0 is input 1 and bit 1 is input 2. Higher bits are ignored.
            get
            {
                var state = NetReadParameter<UInt16>(ParamCaptions.TelesignalizationInputs);
                return new TelesignalizationInputsInfo((state & 1) == 1, (state & 2) == 2);
            }
        }

        /// <summary>
        /// Получить/записать пороговое значение тока для Журнала превышения среднесуточных значений тока, в А
        /// </summary>
        public Double NetCurrentJournalLimit
        {
            // Amperes are sent as units of 0.0001 A, so 5.25 A becomes 52500, rounded to the
            // nearest unit.
            set { NetWriteParameter(ParamCaptions.CurrentJournalLimit, (UInt32)Math.Round(value * 10000.0)); }
            get { return NetReadParameter<UInt32>(ParamCaptions.CurrentJournalLimit) / 10000.0; }
        }

        /// <summary>
        /// Получить/записать пороговое значение мощности для Журнала превышения среднесуточных значений мощности, в Вт
        /// </summary>
        public Double NetPowerJournalLimit
        {
            // Watts are sent as signed watts, rounded to the whole watt.
            set { NetWriteParameter(ParamCaptions.PowerJournalLimit, (Int32)Math.Round(value)); }
            get { return NetReadParameter<Int32>(ParamCaptions.PowerJournalLimit); }
        }

        /// <summary>
        /// Получить/записать интервал контроля напряжения для определения возможности срабатывания встроенного реле, в минутах
        /// </summary>
        public Byte NetCheckingIntervalForRelayActivation
        {
            set { NetWriteParameter(ParamCaptions.CheckingIntervalForRelayActivation, value); }
            get { return NetReadParameter<Byte>(ParamCaptions.CheckingIntervalForRelayActivation); }
        }

        /// <summary>
        /// Получить/записать номинал напряжения сети, в В
        /// </summary>
        public UInt16 NetRatedVoltage
        {
            // Volts are sent in hundredths. The getter divides as integers, so a stored 23050
            // reads back as 230 and the fraction is lost.
            set { NetWriteParameter(ParamCaptions.RatedVoltage, value * 100); }
            get { return (UInt16)(NetReadParameter<UInt16>(ParamCaptions.RatedVoltage) / 100); }
        }

        /// <summary>
        /// Получить/записать пороговое отклонение напряжения от номинального значения, в %
        /// </summary>
        public Int16 NetThresholdDeviationRatedVoltage
        {
            // Percent is sent in hundredths. Reading back uses integer division, which truncates
            // toward zero, so a stored -550 reads as -5.
            set { NetWriteParameter(ParamCaptions.ThresholdDeviationRatedVoltage, value * 100); }
            get { return (Int16)(NetReadParameter<Int16>(ParamCaptions.ThresholdDeviationRatedVoltage) / 100); }
        }

        /// <summary>
        /// Получить/записать коэффициент трансформации по напряжению
        /// </summary>
        public UInt16 NetVoltageTransformCoef
        {
            set { NetWriteParameter(ParamCaptions.VoltageTransformCoef, value); }
            get { return NetReadParameter<UInt16>(ParamCaptions.VoltageTransformCoef); }
        }

        /// <summary>
        /// Получить/записать коэффициент трансформации по току
        /// </summary>
        public UInt16 NetCurrentTransformCoef
        {
            set { NetWriteParameter(ParamCaptions.CurrentTransformCoef, value); }
            get { return NetReadParameter<UInt16>(ParamCaptions.CurrentTransformCoef); }
        }

        /// <summary>
        /// Получить/записать признак использования коэффициента трансформации напряжения и тока при индикации напряжения и тока
        /// </summary>
        public LcdUsingTransformCoef NetLcdUsingTransformCoef
        {
            get
            {
                // Bit 0 is the voltage flag and bit 1 is the current flag.
                var raw = NetReadParameter<Byte>(ParamCaptions.LcdUsingTransformCoef);
                return new LcdUsingTransformCoef
                {
                    Voltage = (raw & 1) != 0,
                    Current = (raw & 2) != 0
                };
            }
            set
            {
                // Only bits 0 and 1 are ever set, so every other bit of the stored byte is written
                // as zero.
                var mask = 0;

                mask |= value.Voltage ? 0x01 : 0;
                mask |= value.Current ? 0x02 : 0;

                NetWriteParameter(ParamCaptions.LcdUsingTransformCoef, (Byte)mask);
            }
        }
        #endregion
    }
}
