using System;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// Общие параметры и уставки
        /// </summary>
        public sealed class Common : DataGroupVector<HeatMeterCalcDriver> // 256..
        {
            /// <summary>
            /// All child offsets are relative to the block start given here. The driver passes 256,
            /// so UpperLimits begins at address 304 and the third pulse input at 390. Child groups
            /// are built once per Common instance; no device access happens until a property is
            /// read.
            /// </summary>
            internal Common(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
                // UpperLimits and PulseWeights each span six consecutive addresses, at offsets
                // 48..53 and 64..69.
                UpperLimits         = new UpperLimit(driver, paramOffset + 48);
                PulseWeights        = new PulseWeight(driver, paramOffset + 64);
                // The mass groups for the two heat inputs sit eight addresses apart; each group
                // uses only three of them.
                MassConsumptionsTV1 = new MassConsumption(driver, paramOffset + 86);
                MassConsumptionsTV2 = new MassConsumption(driver, paramOffset + 94);
                // Each pulse input takes three addresses (mode, time, weight), so the inputs begin
                // at 128, 131 and 134 with no gap.
                PulseInput1         = new PulseInput(driver, paramOffset + 128);
                PulseInput2         = new PulseInput(driver, paramOffset + 131);
                PulseInput3         = new PulseInput(driver, paramOffset + 134);
                // The error time counters of the two heat inputs take six addresses each, starting
                // eight apart.
                TimeCounterTV1      = new TimeCounterError(driver, paramOffset + 144);
                TimeCounterTV2      = new TimeCounterError(driver, paramOffset + 152);
                // Each thermal power group holds two values, heating and hot water, so the second
                // group starts two addresses later.
                ThermalPowerTV1     = new ThermalPower(driver, paramOffset + 168);
                ThermalPowerTV2     = new ThermalPower(driver, paramOffset + 170);
            }

            #region DB1, DB2 и DBp

            // Номер активной базы данных
            /// <summary>
            /// Номер активной базы данных
            /// </summary>
            public Db NumberActiveDatabase
            {
                // The device byte must match a defined Db value, 0..2. Any other value raises
                // NetworkDeviceBadContentException instead of returning an undefined enum.
                get => EnumHelper.ParseToEnum<Db, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера активной базы данных"));
                set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);
            }

            // Автоматическая смена активной базы данных по дате
            /// <summary>
            /// Автоматическая смена активной базы данных по дате
            /// </summary>
            public Byte AutomaticDatabaseChangeByDate
            {
                // The raw byte is passed through unchanged, so no range check is made in either
                // direction.
                get => driver.NetReadParameter<Byte>(paramOffset + 1);
                set => driver.NetWriteParameter<Byte>(paramOffset + 1, value);
            }

            // Дата активации прибора для работы с БД№1 (месяц, день, час)
            /// <summary>
            /// Дата активации прибора для работы с БД№1 (месяц, день, час)
            /// </summary>
            public DateTime ActivationDateDB1
            {
                // The stored value keeps only month, day and hour. The year is filled from the
                // local clock and minute and second are zero, so two reads can differ only when
                // the year changes.
                get => UInt32ToDateTime(driver.NetReadParameter<UInt32>(paramOffset + 2));
                set
                {
                    // Converting from DateTime can lose data: the year, minutes and seconds are
                    // dropped before the write.
                    var packed = DateTimeToUInt32(value);
                    driver.NetWriteParameter<UInt32>(paramOffset + 2, packed);
                }
            }

            // Дата активации прибора для работы с БД№2 (месяц, день, час)
            /// <summary>
            /// Дата активации прибора для работы с БД№2 (месяц, день, час)
            /// </summary>
            public DateTime ActivationDateDB2
            {
                get => UInt32ToDateTime(driver.NetReadParameter<UInt32>(paramOffset + 3));
                set
                {
                    var packed = DateTimeToUInt32(value);
                    driver.NetWriteParameter<UInt32>(paramOffset + 3, packed);
                }
            }

            /// <summary>
            /// The bytes are packed in memory order month, day, hour, 0, so on any host the lowest
            /// byte of the result is the month. For example, 5 March 14:00 gives bytes 03 05 0E 00,
            /// which is 0x000E0503.
            /// </summary>
            private static UInt32 DateTimeToUInt32(DateTime value)
            {
                var bytes = new[] { (Byte)value.Month, (Byte)value.Day, (Byte)value.Hour, (Byte)0 };

                // Reversing on big-endian hosts keeps the month in the low byte, making the result
                // independent of host byte order.
                if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);

                return BitConverter.ToUInt32(bytes, 0);
            }

            /// <summary>
            /// This is not the exact inverse of DateTimeToUInt32. After the reversal on
            /// little-endian, bytes[3] is the lowest byte of the value, bytes[2] the next and
            /// bytes[1] the third, so 0x000E0503 reads back as month 3, day 5, hour 14.
            /// </summary>
            private static DateTime UInt32ToDateTime(UInt32 packedDate)
            {
                var bytes = BitConverter.GetBytes(packedDate);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);

                // The year is taken from the current local date. A day that does not exist in that
                // year, such as 29 February, or a month or hour out of range, raises
                // NetworkDeviceBadContentException.
                var nowDate = DateTime.Now;
                if (bytes[3] < 1 || bytes[3] > 12 || bytes[2] < 1 || bytes[2] > DateTime.DaysInMonth(nowDate.Year, bytes[3]) || bytes[1] > 23)
                    throw new NetworkDeviceBadContentException("Получено не корректное значение даты активации");
                return new DateTime(nowDate.Year, bytes[3], bytes[2], bytes[1], 0, 0);
            }

            // Расчет контрольной суммы DB1 (порядковый номер БД + расчётная длина БД)
            /// <summary>
            /// Расчет контрольной суммы DB1 (порядковый номер БД + расчётная длина БД)
            /// </summary>
            public UInt16 CheckSumDB1 => driver.NetReadParameter<UInt16>(paramOffset + 4);
            // Расчет контрольной суммы DB2 (порядковый номер БД + расчётная длина БД)
            /// <summary>
            /// Расчет контрольной суммы DB2 (порядковый номер БД + расчётная длина БД)
            /// </summary>
            public UInt16 CheckSumDB2 => driver.NetReadParameter<UInt16>(paramOffset + 5);
            // Копирование БД1 в БД2
            /// <summary>
            /// Копирование БД1 в БД2
            /// </summary>
            public Byte CopyingBD1ToBD2 { set => driver.NetWriteParameter<Byte>(paramOffset + 6, value); }
            // Копирование БД2 в БД1
            /// <summary>
            /// Копирование БД2 в БД1
            /// </summary>
            public Byte CopyingBD2ToBD1 { set => driver.NetWriteParameter<Byte>(paramOffset + 7, value); }
            #endregion

            #region Общие настройки


            // Период измерения (6c, 60c, 600с)
            /// <summary>
            /// Период измерения (6c, 60c, 600с)
            /// </summary>
            public Period MeasurementPeriod
            {
                get => EnumHelper.ParseToEnum<Period, Byte>(driver.NetReadParameter<Byte>(paramOffset + 16), () => throw new NetworkDeviceBadContentException("Получено не корректное значение периода измерения"));
                set => driver.NetWriteParameter<Byte>(paramOffset + 16, (Byte)value);
            }

            // Единицы измерения энергии (Мдж, Гдж, ккал, Мкал, Гкал, кВтч, МВтч)
            /// <summary>
            /// Единицы измерения энергии (Мдж, Гдж, ккал, Мкал, Гкал, кВтч, МВтч)
            /// </summary>
            public EnergyUnit EnergyMeasurementUnits
            {
                get => EnumHelper.ParseToEnum<EnergyUnit, Byte>(driver.NetReadParameter<Byte>(paramOffset + 24), () => throw new NetworkDeviceBadContentException("Получено не корректное значение единицы измерения энергии"));
                set => driver.NetWriteParameter<Byte>(paramOffset + 24, (Byte)value);
            }

            // Единицы измерения давления в трубопроводе (МПа, бар, кгс/см2)
            /// <summary>
            /// Единицы измерения давления в трубопроводе (МПа, бар, кгс/см2)
            /// </summary>
            public PressureUnit PressureMeasurementUnits
            {
                get => EnumHelper.ParseToEnum<PressureUnit, Byte>(driver.NetReadParameter<Byte>(paramOffset + 25), () => throw new NetworkDeviceBadContentException("Получено не корректное значение единицы измерения давления"));
                set => driver.NetWriteParameter<Byte>(paramOffset + 25, (Byte)value);
            }

            // Типы термодатчиков (Pt100, Pt500, Pt1000, 100П, 500П)
            /// <summary>
            /// Типы термодатчиков (Pt100, Pt500, Pt1000, 100П, 500П)
            /// </summary>
            public TypeTemperatureSensor TypeThermalSensors
            {
                get => EnumHelper.ParseToEnum<TypeTemperatureSensor, Byte>(driver.NetReadParameter<Byte>(paramOffset + 32), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типов термодатчиков"));
                set => driver.NetWriteParameter<Byte>(paramOffset + 32, (Byte)value);
            }

            /// <summary>
            /// Верхние пределы измерения датчиков давления подающего/обратного трубопровода ТВ№1, ТВ№2 и магистрального трубопровода
            /// </summary>
            public UpperLimit        UpperLimits  { get; }
            /// <summary>
            /// Веса импульса датчиков расхода подающего/обратного трубопровода ТВ№1 и ТВ№2 и магистрального трубопровода
            /// </summary>
            public PulseWeight       PulseWeights { get; }
            /// <summary>
            /// Сброс интегральных счётчиков ТВ1
            /// </summary>
            public Byte              ResetIntegratedCountersTV1       { set => driver.NetWriteParameter<Byte>(paramOffset + 80,  value); }
            /// <summary>
            /// Сброс интегральных счётчиков ТВ2
            /// </summary>
            public Byte              ResetIntegratedCountersTV2       { set => driver.NetWriteParameter<Byte>(paramOffset + 81,  value); }
            /// <summary>
            /// Суммарный часовой объём ошибок ВВ1
            /// </summary>
            public UInt32            CumulativeErrorsPerHourTV1       { get => driver.NetReadParameter<UInt32>(paramOffset + 83);  set => driver.NetWriteParameter<UInt32>(paramOffset + 83, value); }
            /// <summary>
            /// Суммарный часовой объём ошибок ВВ2
            /// </summary>
            public UInt32            CumulativeErrorsPerHourTV2       { get => driver.NetReadParameter<UInt32>(paramOffset + 84);  set => driver.NetWriteParameter<UInt32>(paramOffset + 84, value); }


            /// <summary>
            /// Массы подающих/обратных трубопроводов ТВ1 и ТВ2 
            /// </summary>
            public MassConsumption   MassConsumptionsTV1      { get; }
            /// <summary>
            /// Массы подающих/обратных трубопроводов ТВ1 и ТВ2 
            /// </summary>
            public MassConsumption   MassConsumptionsTV2      { get; }
            /// <summary>
            /// День формирования архивных записей
            /// </summary>
            public Byte              DayReportFormationArchivalRecords     { get => driver.NetReadParameter<Byte>(paramOffset + 110);   set => driver.NetWriteParameter<Byte>(paramOffset + 110, value); }
            /// <summary>
            /// Час формирования архивных записей
            /// </summary>
            public Byte              HourReportFormationArchivalRecords    { get => driver.NetReadParameter<Byte>(paramOffset + 111);   set => driver.NetWriteParameter<Byte>(paramOffset + 111, value); }
            /// <summary>
            /// Счётчик дампов архива
            /// </summary>
            public UInt32            ArchiveDumpCounter                    { get => driver.NetReadParameter<UInt32>(paramOffset + 112);   set => driver.NetWriteParameter<UInt32>(paramOffset + 112, value); }
            /// <summary>
            /// Текущее значение импульсного входа 1
            /// </summary>
            public UInt32            CurrentValuePulseInput1               { get => driver.NetReadParameter<UInt32>(paramOffset + 140); set => driver.NetWriteParameter<UInt32>(paramOffset + 140, value); }
            /// <summary>
            /// Текущее значение импульсного входа 2
            /// </summary>
            public UInt32            CurrentValuePulseInput2               { get => driver.NetReadParameter<UInt32>(paramOffset + 141); set => driver.NetWriteParameter<UInt32>(paramOffset + 141, value); }
            /// <summary>
            /// Текущее значение импульсного входа 3
            /// </summary>
            public UInt32            CurrentValuePulseInput3               { get => driver.NetReadParameter<UInt32>(paramOffset + 142); set => driver.NetWriteParameter<UInt32>(paramOffset + 142, value); }

            /// <summary>
            /// Параметры импульсных вводов
            /// </summary>
            public PulseInput        PulseInput1      { get; }
            /// <summary>
            /// Параметры импульсных вводов
            /// </summary>
            public PulseInput        PulseInput2      { get; }
            /// <summary>
            /// Параметры импульсных вводов
            /// </summary>
            public PulseInput        PulseInput3      { get; }
           
            ///Значения счётчиков наработки в ошибочных режимах ВВ1
            public TimeCounterError  TimeCounterTV1   { get; }
            ///Значения счётчиков наработки в ошибочных режимах ВВ2
            public TimeCounterError  TimeCounterTV2   { get; }
            /// <summary>
            /// Текущая тепловая мощность ВВ1 и ВВ2
            /// </summary>
            public ThermalPower      ThermalPowerTV1  { get; }
            /// <summary>
            /// Текущая тепловая мощность ВВ1 и ВВ2
            /// </summary>
            public ThermalPower      ThermalPowerTV2  { get; }
            #endregion
        }

        // Верхние пределы измерения датчиков давления подающего/обратного трубопровода ТВ№1, ТВ№2 и магистрального трубопровода (МПа) 
        /// <summary>
        /// Верхние пределы измерения датчиков давления подающего/обратного трубопровода ТВ№1, ТВ№2 и магистрального трубопровода (МПа)
        /// </summary>
        public sealed class UpperLimit : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// The six limits are read one address apart, starting at the given offset.
            /// </summary>
            internal UpperLimit(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {

            }
            /// <summary>
            ///верхний предел измерения датчика давления 1
            /// </summary>
            public Single PressureSensor1 { get => driver.NetReadParameter<Single>(paramOffset); set => driver.NetWriteParameter<Single>(paramOffset, value); }
            /// <summary>
            ///верхний предел измерения датчика давления 2
            /// </summary>
            public Single PressureSensor2 { get => driver.NetReadParameter<Single>(paramOffset + 1); set => driver.NetWriteParameter<Single>(paramOffset + 1, value); }
            /// <summary>
            ///верхний предел измерения датчика давления 3
            /// </summary>
            public Single PressureSensor3 { get => driver.NetReadParameter<Single>(paramOffset + 2); set => driver.NetWriteParameter<Single>(paramOffset + 2, value); }
            /// <summary>
            ///верхний предел измерения датчика давления 4
            /// </summary>
            public Single PressureSensor4 { get => driver.NetReadParameter<Single>(paramOffset + 3); set => driver.NetWriteParameter<Single>(paramOffset + 3, value); }
            /// <summary>
            ///верхний предел измерения датчика давления 5
            /// </summary>
            public Single PressureSensor5 { get => driver.NetReadParameter<Single>(paramOffset + 4); set => driver.NetWriteParameter<Single>(paramOffset + 4, value); }
            /// <summary>
            ///верхний предел измерения датчика давления 6
            /// </summary>
            public Single PressureSensor6 { get => driver.NetReadParameter<Single>(paramOffset + 5); set => driver.NetWriteParameter<Single>(paramOffset + 5, value); }
        }

        // Веса импульса датчиков расхода подающего/обратного трубопровода ТВ№1 и ТВ№2 и магистрального трубопровода (м3/имп) 
        /// <summary>
        /// Веса импульса датчиков расхода подающего/обратного трубопровода ТВ№1 и ТВ№2 и магистрального трубопровода (м3/имп)
        /// </summary>
        public sealed class PulseWeight : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// The six pulse weights are read one address apart, starting at the given offset.
            /// </summary>
            internal PulseWeight(HeatMeterCalcDriver driver, Int32 paramOffset) : base (driver, paramOffset)
            {

            }
            /// <summary>
            ///вес импульса датчика объёма/расхода 1
            /// </summary>
            public Single VolumeFlowSensor1 { get => driver.NetReadParameter<Single>(paramOffset);      set => driver.NetWriteParameter<Single>(paramOffset, value); } 
            /// <summary>
            ///вес импульса датчика объёма/расхода 2
            /// </summary>
            public Single VolumeFlowSensor2 { get => driver.NetReadParameter<Single>(paramOffset + 1);  set => driver.NetWriteParameter<Single>(paramOffset + 1, value); } 
            /// <summary>
            ///вес импульса датчика объёма/расхода 3
            /// </summary>
            public Single VolumeFlowSensor3 { get => driver.NetReadParameter<Single>(paramOffset + 2);  set => driver.NetWriteParameter<Single>(paramOffset + 2, value); } 
            /// <summary>
            ///вес импульса датчика объёма/расхода 4
            /// </summary>
            public Single VolumeFlowSensor4 { get => driver.NetReadParameter<Single>(paramOffset + 3);  set => driver.NetWriteParameter<Single>(paramOffset + 3, value); } 
            /// <summary>
            ///вес импульса датчика объёма/расхода 5
            /// </summary>
            public Single VolumeFlowSensor5 { get => driver.NetReadParameter<Single>(paramOffset + 4);  set => driver.NetWriteParameter<Single>(paramOffset + 4, value); } 
            /// <summary>
            ///вес импульса датчика объёма/расхода 6
            /// </summary>
            public Single VolumeFlowSensor6 { get => driver.NetReadParameter<Single>(paramOffset + 5);  set => driver.NetWriteParameter<Single>(paramOffset + 5, value); } 
        }

        // Массы подающих/обратных трубопроводов ТВ1 и ТВ2 
        /// <summary>
        /// Массы подающих/обратных трубопроводов
        /// </summary>
        public sealed class MassConsumption : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// Read-only group: the three masses come from the device and nothing here writes them.
            /// </summary>
            internal MassConsumption(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
            }
            /// <summary>
            /// Масса 1
            /// </summary>
            public Single Consumption1 { get => driver.NetReadParameter<Single>(paramOffset); }
            /// <summary>
            /// Масса 2
            /// </summary>
            public Single Consumption2 { get => driver.NetReadParameter<Single>(paramOffset + 1); }
            /// <summary>
            /// Масса 3
            /// </summary>
            public Single Consumption3 { get => driver.NetReadParameter<Single>(paramOffset + 2); }
        }

        /// <summary>
        /// Параметры импульсного входа
        /// </summary>
        public sealed class PulseInput : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// Layout of one pulse input: mode at +0, measuring time at +1, weight at +2. Common
            /// places inputs three addresses apart to match.
            /// </summary>
            internal PulseInput(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {

            }
            /// <summary>
            /// Режим настройки импульсного входа
            /// </summary>
            public PulseInputMode SettingMode
            {
                // Only the PulseInputMode values 0..2 are accepted; any other byte throws.
                get => EnumHelper.ParseToEnum<PulseInputMode, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение команды режима настройки"));
                set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);
            }
            /// <summary>
            /// Время измерения импульсного входа
            /// </summary>
            public Byte TimeMeasuring { get => driver.NetReadParameter<Byte>(paramOffset + 1); set => driver.NetWriteParameter<Byte>(paramOffset + 1, value); }
            /// <summary>
            /// Вес импульса со счётного входа
            /// </summary>
            public Single PulseWeight { get => driver.NetReadParameter<Single>(paramOffset + 2); set => driver.NetWriteParameter<Single>(paramOffset + 2, value); }
        }

        /// <summary>
        /// Текущая тепловая мощность
        /// </summary>
        public sealed class ThermalPower : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// Both values are read on every access; nothing is cached between calls.
            /// </summary>
            internal ThermalPower(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
            }
            /// <summary>
            /// Тепловая мощность на отопление
            /// </summary>
            public Single Heating => driver.NetReadParameter<Single>(paramOffset);
            /// <summary>
            /// Тепловая мощность на ГВС
            /// </summary>
            public Single DHW => driver.NetReadParameter<Single>(paramOffset + 1);
        }

        // Значения счётчиков наработки в ошибочных режимах ВВ
        /// <summary>
        /// Ошибки трубопровода
        /// </summary>
        public sealed class TimeCounterError : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// Six consecutive counters. Each can be written back, for example to reset it.
            /// </summary>
            internal TimeCounterError(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
            }
            /// <summary>
            /// Общее время отработки прибора с ошибкой
            /// </summary>
            public UInt32 TotalTimeSpentWorkingWithErrors { get => driver.NetReadParameter<UInt32>(paramOffset); set => driver.NetWriteParameter<UInt32>(paramOffset, value); }
            /// <summary>
            ///время отработки с ошибкой "отсутствие внешнего питание"
            /// </summary>
            public UInt32 NoExternalPowerSupply { get => driver.NetReadParameter<UInt32>(paramOffset + 1); set => driver.NetWriteParameter<UInt32>(paramOffset + 1, value); }
            /// <summary>
            ///время отработки с ошибкой "объемный расход меньше минимального"
            /// </summary>
            public UInt32 VolumeFlowIsLessThanMinimum { get => driver.NetReadParameter<UInt32>(paramOffset + 2); set => driver.NetWriteParameter<UInt32>(paramOffset + 2, value); }
            /// <summary>
            ///время отработки с ошибкой "объемный расход больше максимального"
            /// </summary>
            public UInt32 VolumeFlowIsGreaterThanMaximum { get => driver.NetReadParameter<UInt32>(paramOffset + 3); set => driver.NetWriteParameter<UInt32>(paramOffset + 3, value); }
            /// <summary>
            ///время отработки с ошибкой "разность температур в/от меньше порога"
            /// </summary>
            public UInt32 TemperatureDifferenceSupplyReturnIsLessThanThreshold { get => driver.NetReadParameter<UInt32>(paramOffset + 4); set => driver.NetWriteParameter<UInt32>(paramOffset + 4, value); }
            /// <summary>
            ///время отработки с ошибкой "неисправность"
            /// </summary>
            public UInt32 FunctionalFailure { get => driver.NetReadParameter<UInt32>(paramOffset + 5); set => driver.NetWriteParameter<UInt32>(paramOffset + 5, value); }
        }
    }
}
