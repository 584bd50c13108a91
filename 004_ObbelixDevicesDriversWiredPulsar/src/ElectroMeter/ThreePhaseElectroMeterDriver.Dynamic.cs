using System;
using System.Linq;
using System.Text;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Parameters;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Devices;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter
{
    public partial class ThreePhaseElectroMeterDriver
    {
        /// <summary>
        /// Модификация прибора
        /// </summary>
        public sealed class ModificationInfo
        {
            /// <summary>
            /// The raw code is kept so that ToString returns it unchanged and Parse(string) can
            /// read it back.
            /// </summary>
            private readonly UInt64 raw;

            /// <summary>
            /// Тип прибора
            /// </summary>
            public MeterType Meter { get; private set; }

            /// <summary>
            /// Класс точности для расчетов потребляемой активной энергии
            /// </summary>
            public ActiveAccuracyType ActiveAccuracy { get; private set; }

            /// <summary>
            /// Класс точности для расчетов потребляемой и генерируемой реактивной энергии
            /// </summary>
            public ReactiveAccuracyType ReactiveAccuracy { get; private set; }

            /// <summary>
            /// Максимальное/базовое значение тока
            /// </summary>
            public CurrentLimitType CurrentLimit { get; private set; }

            /// <summary>
            /// Тип интерфейса прибора
            /// </summary>
            public InterfaceType Interface { get; private set; }

            /// <summary>
            /// Модификация индикатора прибора
            /// </summary>
            public LcdType Lcd { get; private set; }

            /// <summary>
            /// Тип корпуса прибора
            /// </summary>
            public CaseType Case { get; private set; }

            /// <summary>
            /// Наличие встроенного реле
            /// </summary>
            public bool Relay { get; private set; }

            /// <summary>
            /// Поддержка измерения тока и потребляемой активной энергии в нейтральном проводе
            /// </summary>
            public bool IsNeutralChannelMeterSupport { get; private set; }

            #region Методы
            #region Member

            /// <summary>
            /// Instances come only from Parse, which sets every property before returning.
            /// </summary>
            private ModificationInfo(UInt64 raw)
            {
                this.raw = raw;
            }

            #endregion

            /// <summary>
            /// Акроним с ограниченной длиной. Без префиксов и дополнительных полей.
            /// </summary>
            public string FriendlyName
            {
                // Builds the model string from the decoded fields. For example, R,
                // active S05, reactive L10, CurrentLimit Is5Imax60, Rs485, WideTemperatureWithDag, relay
                // present and a Universal case give "3/3Т-05/1К-5/60-1-3-ОУ".
                get
                {
                    var result = new StringBuilder();

                    switch (Meter)
                    {
                        case MeterType.R:
                            result.Append("3/3Т-");
                            break;
                        case MeterType.Rt:
                            result.Append("3/1Т-");
                            break;
                        // Any meter type without a prefix here makes the getter throw, so a new
                        // MeterType value needs its own case.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    switch (ActiveAccuracy)
                    {
                        case ActiveAccuracyType.S02:
                            result.Append("02/");
                            break;
                        case ActiveAccuracyType.S05:
                            result.Append("05/");
                            break;
                        case ActiveAccuracyType.S10:
                            result.Append("1/");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    switch (ReactiveAccuracy)
                    {
                        case ReactiveAccuracyType.L05:
                            result.Append("05");
                            break;
                        case ReactiveAccuracyType.L10:
                            result.Append("1");
                            break;
                        case ReactiveAccuracyType.L20:
                            result.Append("2");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    result.Append("К-");

                    switch (CurrentLimit)
                    {
                        case CurrentLimitType.Is1Imax1p5:
                            result.Append("1/1,5");
                            break;
                        case CurrentLimitType.Is1Imax7p5:
                            result.Append("1/7,5");
                            break;
                        case CurrentLimitType.Is1Imax10:
                            result.Append("1/10");
                            break;
                        case CurrentLimitType.Is5Imax7p5:
                            result.Append("5/7,5");
                            break;
                        case CurrentLimitType.Is5Imax10:
                            result.Append("5/10");
                            break;
                        case CurrentLimitType.Is5Imax60:
                            result.Append("5/60");
                            break;
                        case CurrentLimitType.Is5Imax80:
                            result.Append("5/80");
                            break;
                        case CurrentLimitType.Is5Imax100:
                            result.Append("5/100");
                            break;
                        case CurrentLimitType.Is10Imax80:
                            result.Append("10/80");
                            break;
                        case CurrentLimitType.Is10Imax100:
                            result.Append("10/100");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Interface and Lcd are written as their numeric enum values, not as names.
                    // Rs485 gives "1" and WideTemperatureWithDag gives "3".
                    result.AppendFormat("-{0}-", (int)Interface);

                    result.AppendFormat("{0}", (int)Lcd);

                    // The relay mark comes before the case mark in the suffix, for example "ОП".
                    var ext = string.Empty;

                    if (Relay)
                        ext = "О";

                    switch (Case)
                    {
                        case CaseType.Universal:
                            ext += "У";
                            break;

                        case CaseType.Plane:
                            ext += "П";
                            break;

                        case CaseType.Com:
                            ext += "И";
                            break;

                        // A DIN case adds no letter. With no relay and a DIN case the trailing "-"
                        // suffix is left off entirely.
                        case CaseType.DIN:
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (ext.Length > 0)
                        result.AppendFormat("-{0}", ext);

                    return result.ToString();
                }
            }

            public override string ToString()
            {
                return raw.ToString();
            }

            /// <summary>
            /// Returns null for text that is not an unsigned 64-bit number, and also for any code
            /// the UInt64 overload rejects.
            /// </summary>
            public static ModificationInfo Parse(string value)
            {
                UInt64 raw;

                return UInt64.TryParse(value, out raw) ? Parse(raw) : null;
            }

            /// <summary>
            /// Each byte of the converted value holds one field. Any unknown code in a byte returns
            /// null rather than a partly filled object.
            /// </summary>
            public static ModificationInfo Parse(UInt64 value)
            {
                var bytes = DataHelper.ConvertTo(value);

                var result = new ModificationInfo(value);

                switch (bytes[0])
                {
                    case 1:
                        result.Meter = MeterType.R;
                        break;
                    case 3:
                        result.Meter = MeterType.Rt;
                        break;
                    default:
                        return null;
                }

                // The low two bits of byte 1 hold the active accuracy class, and bits 2 and 3 hold
                // the reactive one. The value 3 is rejected in both.
                switch (bytes[1] & 3)
                {
                    case 0:
                        result.ActiveAccuracy = ActiveAccuracyType.S02;
                        break;
                    case 1:
                        result.ActiveAccuracy = ActiveAccuracyType.S05;
                        break;
                    case 2:
                        result.ActiveAccuracy = ActiveAccuracyType.S10;
                        break;
                    default:
                        return null;
                }

                switch ((bytes[1] >> 2) & 3)
                {
                    case 0:
                        result.ReactiveAccuracy = ReactiveAccuracyType.L05;
                        break;
                    case 1:
                        result.ReactiveAccuracy = ReactiveAccuracyType.L10;
                        break;
                    case 2:
                        result.ReactiveAccuracy = ReactiveAccuracyType.L20;
                        break;
                    default:
                        return null;
                }

                switch (bytes[2])
                {
                    case 0:
                        result.CurrentLimit = CurrentLimitType.Is1Imax1p5;
                        break;
                    case 1:
                        result.CurrentLimit = CurrentLimitType.Is1Imax7p5;
                        break;
                    case 2:
                        result.CurrentLimit = CurrentLimitType.Is1Imax10;
                        break;
                    case 3:
                        result.CurrentLimit = CurrentLimitType.Is5Imax7p5;
                        break;
                    case 4:
                        result.CurrentLimit = CurrentLimitType.Is5Imax10;
                        break;
                    case 5:
                        result.CurrentLimit = CurrentLimitType.Is5Imax60;
                        break;
                    case 6:
                        result.CurrentLimit = CurrentLimitType.Is5Imax80;
                        break;
                    case 7:
                        result.CurrentLimit = CurrentLimitType.Is5Imax100;
                        break;
                    case 8:
                        result.CurrentLimit = CurrentLimitType.Is10Imax80;
                        break;
                    case 9:
                        result.CurrentLimit = CurrentLimitType.Is10Imax100;
                        break;
                    default:
                        return null;
                }

                switch (bytes[3])
                {
                    case 0:
                        result.Interface = InterfaceType.No;
                        break;
                    case 1:
                        result.Interface = InterfaceType.Rs485;
                        break;
                    case 2:
                        result.Interface = InterfaceType.MBus;
                        break;
                    case 3:
                        result.Interface = InterfaceType.Iot;
                        break;
                    case 4:
                        result.Interface = InterfaceType.Plc;
                        break;
                    case 5:
                        result.Interface = InterfaceType.Optical;
                        break;
                    case 6:
                        result.Interface = InterfaceType.GsmGprs;
                        break;
                    case 7:
                        result.Interface = InterfaceType.Ethernet;
                        break;
                    case 8:
                        result.Interface = InterfaceType.Module;
                        break;
                    case 9:
                        result.Interface = InterfaceType.PulseOutput;
                        break;
                    case 10:
                        result.Interface = InterfaceType.Rs485Integrated;
                        break;
                    case 11:
                        result.Interface = InterfaceType.LoRaWan;
                        break;
                    default:
                        return null;
                }

                // Only codes 2 and 3 are accepted, so they match the LcdType values.
                switch (bytes[4])
                {
                    case 2:
                        result.Lcd = LcdType.WideTemperature;
                        break;
                    case 3:
                        result.Lcd = LcdType.WideTemperatureWithDag;
                        break;
                    default:
                        return null;
                }

                switch (bytes[5])
                {
                    case 0:
                        result.Relay = false;
                        break;
                    case 1:
                        result.Relay = true;
                        break;
                    default:
                        return null;
                }

                switch (bytes[6])
                {
                    case 0:
                        result.Case = CaseType.DIN;
                        break;
                    case 1:
                        result.Case = CaseType.Universal;
                        break;
                    case 2:
                        result.Case = CaseType.Plane;
                        break;
                    case 3:
                        result.Case = CaseType.Com;
                        break;
                    default:
                        return null;
                }

                // Only bit 0 of byte 7 is used, and the other bits are ignored.
                result.IsNeutralChannelMeterSupport = (bytes[7] & 1) == 1;

                return result;
            }
            #endregion

            #region Nested types

            /// <summary>
            /// Тип прибора
            /// </summary>
            public enum MeterType
            {
                /// <summary>
                /// Трехфазный 3/3Т, 220В
                /// </summary>
                R = 1,

                /// <summary>
                /// Трехфазный 3/1Т, 57.7В
                /// </summary>
                Rt = 3,
            }

            /// <summary>
            /// Класс точности для расчетов потребляемой активной энергии
            /// </summary>
            public enum ActiveAccuracyType
            {
                /// <summary>
                /// Класс точности: прямое включение - 0.2  Трансформаторное включение - 0.2/0.5S 
                /// </summary>
                S02 = 0,

                /// <summary>
                /// Класс точности: прямое включение - 0.5  Трансформаторное включение - 0.5/0.5S 
                /// </summary>
                S05 = 1,

                /// <summary>
                /// Класс точности: прямое включение - 1  Трансформаторное включение - 1/1S 
                /// </summary>
                S10 = 2,
            }

            /// <summary>
            /// Класс точности для расчетов потребляемой и генерируемой реактивной энергии
            /// </summary>
            public enum ReactiveAccuracyType
            {
                /// <summary>
                /// Класс точности: прямое включение - 0.5  Трансформаторное включение - 0.5/1S
                /// </summary>
                L05 = 0,

                /// <summary>
                /// Класс точности: прямое включение - 1  Трансформаторное включение - 1/1S 
                /// </summary>
                L10 = 1,

                /// <summary>
                /// Класс точности: прямое включение - 2  Трансформаторное включение - 2/1S
                /// </summary>
                L20 = 2,
            }

            /// <summary>
            /// Максимальное/базовое значение тока
            /// </summary>
            public enum CurrentLimitType
            {
                /// <summary>
                /// 1/1.5А
                /// </summary>
                Is1Imax1p5 = 0,

                /// <summary>
                /// 1/7.5А
                /// </summary>
                Is1Imax7p5 = 1,

                /// <summary>
                /// 1/10А
                /// </summary>
                Is1Imax10 = 2,

                /// <summary>
                /// 5/7.5А
                /// </summary>
                Is5Imax7p5 = 3,

                /// <summary>
                /// 5/10А
                /// </summary>
                Is5Imax10 = 4,

                /// <summary>
                /// 5/60А
                /// </summary>
                Is5Imax60 = 5,

                /// <summary>
                /// 5/80А
                /// </summary>
                Is5Imax80 = 6,

                /// <summary>
                /// 5/100А
                /// </summary>
                Is5Imax100 = 7,

                /// <summary>
                /// 10/80А
                /// </summary>
                Is10Imax80 = 8,

                /// <summary>
                /// 10/100А
                /// </summary>
                Is10Imax100 = 9,
            }

            /// <summary>
            /// Тип интерфейса прибора
            /// </summary>
            public enum InterfaceType
            {
                /// <summary>
                /// Отсутствует
                /// </summary>
                No = 0,

                /// <summary>
                /// Внешний интерфейс RS485
                /// </summary>
                Rs485 = 1,

                /// <summary>
                /// Интерфейс M-BUS
                /// </summary>
                MBus = 2,

                /// <summary>
                /// Интерфейс Iot (гибридный интерфейс NB-IoT (БЕТОН))
                /// </summary>
                Iot = 3,

                /// <summary>
                /// Выносной PLC модем
                /// </summary>
                Plc = 4,

                /// <summary>
                /// Интерфейс оптопорта
                /// </summary>
                Optical = 5,

                /// <summary>
                /// Выносной GSM модем
                /// </summary>
                GsmGprs = 6,

                /// <summary>
                /// Выносной Ethernet модем
                /// </summary>
                Ethernet = 7,

                /// <summary>
                /// Интерфейс входа/выхода внешнего коммуникационного модуля
                /// </summary>
                Module = 8,

                /// <summary>
                /// Телеметрический выход (импульсный)
                /// </summary>
                PulseOutput = 9,

                /// <summary>
                /// Внутренний RS485 (сетевой вариант прибора)
                /// </summary>
                Rs485Integrated = 10,

                /// <summary>
                /// LoRa для комфортной передачи данных по радиоканалу
                /// </summary>
                LoRaWan = 11,
            }

            /// <summary>
            /// Модификация индикатора прибора
            /// </summary>
            public enum LcdType
            {
                /// <summary>
                /// Модификация Индикатора Прибора ЖКИ 40/60
                /// </summary>
                WideTemperature = 2,

                /// <summary>
                /// Модификация Индикатора Прибора ЖКИ 20/60
                /// </summary>
                WideTemperatureWithDag = 3,
            }

            /// <summary>
            /// Тип корпуса прибора
            /// </summary>
            public enum CaseType
            {
                /// <summary>
                /// Корпус DIN
                /// </summary>
                DIN = 0,

                /// <summary>
                /// Корпус Универсальный
                /// </summary>
                Universal = 1,

                /// <summary>
                /// Корпус Планка
                /// </summary>
                Plane = 2,

                /// <summary>
                /// Корпус для выносных коммуникационных модулей
                /// </summary>
                Com = 3
            }
            #endregion
        }


        /// <summary>
        /// Признаки использования коэффициентов трансформации при индикации напряжения и тока
        /// </summary>
        public struct LcdUsingTransformCoef
        {
            /// <summary>
            /// Признак использования коэффициента трансформации напряжения при индикации напряжения фаз прибора
            /// </summary>
            public bool Voltage { get; set; }

            /// <summary>
            /// Признак использования коэффициента трансформации тока при индикации тока фаз прибора
            /// </summary>
            public bool Current { get; set; }
        }


        /// <summary>
        /// Параметры измеренных на границе АИИС среднесуточных величин, общие для всех фаз
        /// </summary>
        public sealed class Common : NetworkDeviceDriver.DataGroup<ThreePhaseElectroMeterDriver>
        {
            /// <summary>
            /// Each phase's deviation group starts at its own base parameter number. The members
            /// inside a group sit at offsets +0, +1 and +2 from that base.
            /// </summary>
            internal Common(ThreePhaseElectroMeterDriver driver)
                : base(driver)
            {
                VoltageDeviationA = new VoltageDeviationParams(driver, (int)ParamCaptions.VoltageDeviationA);
                VoltageDeviationB = new VoltageDeviationParams(driver, (int)ParamCaptions.VoltageDeviationB);
                VoltageDeviationC = new VoltageDeviationParams(driver, (int)ParamCaptions.VoltageDeviationC);
            }

            /// <summary>
            /// Частота сети, Гц
            /// </summary>
            public double Frequency { get { return this.driver.NetReadParameter<UInt16>(ParamCaptions.Frequency) / 100.0; } }

            /// <summary>
            /// Ток в нулевом проводе, А
            /// </summary>
            public double NeturalCurrent { get { return this.driver.NetReadParameter<UInt32>(ParamCaptions.NeturalCurrent) / 10000.0; } }

            /// <summary>
            /// Суммарная активная мощность, кВт
            /// </summary>
            public double ActivePowerSumm { get { return this.driver.NetReadParameter<Int32>(ParamCaptions.ActivePowerSumm) / 1000.0; } }

            /// <summary>
            /// Суммарная реактивная мощность, кВар
            /// </summary>
            public double ReactivePowerSumm { get { return this.driver.NetReadParameter<Int32>(ParamCaptions.ReactivePowerSumm) / 1000.0; } }

            /// <summary>
            /// Суммарная полная мощность, кВа
            /// </summary>
            public double FullPowerSumm { get { return this.driver.NetReadParameter<Int32>(ParamCaptions.FullPowerSumm) / 1000.0; } }

            /// <summary>
            /// Суммарный коэффициент мощности
            /// </summary>
            public double CoeffPowerSumm { get { return this.driver.NetReadParameter<Int16>(ParamCaptions.CoeffPowerSumm) / 1000.0; } }

            /// <summary>
            /// Суммарный коэффициент реактивной мощности
            /// </summary>
            public double CoeffReactPower { get { return this.driver.NetReadParameter<UInt16>(ParamCaptions.CoeffReactPower) / 1000.0; } }

            /// <summary>
            /// Коэффициенты несимметрии напряжений, %
            /// </summary>
            public double CoeffAsymmetriesVoltage { get { return this.driver.NetReadParameter<UInt16>(ParamCaptions.CoeffAsymmetriesVoltage) / 100.0; } }


            /// <summary>
            /// Параметры отклонения напряжения фазы A
            /// </summary>
            public VoltageDeviationParams VoltageDeviationA { get; private set; }

            /// <summary>
            /// Параметры отклонения напряжения фазы B
            /// </summary>
            public VoltageDeviationParams VoltageDeviationB { get; private set; }

            /// <summary>
            /// Параметры отклонения напряжения фазы C
            /// </summary>
            public VoltageDeviationParams VoltageDeviationC { get; private set; }


            /// <summary>
            /// Параметры отклонения напряжения фазы
            /// </summary>
            public sealed class VoltageDeviationParams : NetworkDeviceDriver.DataGroup<ThreePhaseElectroMeterDriver>
            {
                /// <summary>
                /// Базовый адрес группы параметров
                /// </summary>
                private readonly int paramOffset;

                /// <summary>
                /// paramOffset is the parameter number of Positive. Negative and Established are
                /// read from the next two numbers.
                /// </summary>
                internal VoltageDeviationParams(ThreePhaseElectroMeterDriver driver, int paramOffset)
                    : base(driver)
                {
                    this.paramOffset = paramOffset;
                }

                /// <summary>
                /// Положительное отклонение фазного напряжения, %
                /// </summary>
                public double Positive { get { return this.driver.NetReadParameter<Int16>(paramOffset) / 100.0; } }

                /// <summary>
                /// Отрицательное отклонение фазного напряжения, %
                /// </summary>
                public double Negative { get { return this.driver.NetReadParameter<Int16>(paramOffset + 1) / 100.0; } }

                /// <summary>
                /// Установившееся отклонение напряжения от номинального, %
                /// </summary>
                public double Established { get { return this.driver.NetReadParameter<Int16>(paramOffset + 2) / 100.0; } }
            }
        }

        /// <summary>
        /// Параметры одной фазы прибора
        /// </summary>
        public sealed class Phase : PulsarDeviceDriver.DataGroupVector<ThreePhaseElectroMeterDriver>
        {
            /// <summary>
            /// The phase's parameters are ten consecutive numbers. Voltage is at the base, and the
            /// later members follow in declaration order up to CoeffReactPower at base + 9.
            /// </summary>
            internal Phase(ThreePhaseElectroMeterDriver driver, int paramOffset)
                : base(driver, paramOffset)
            {
            }

            #region Среднесуточные значения параметров

            /// <summary>
            /// Фазное напряжение, В
            /// </summary>
            public double Voltage { get { return this.driver.NetReadParameter<UInt16>(this.paramOffset) / 100.0; } }

            /// <summary>
            /// Фазный ток, A
            /// </summary>
            public double Current { get { return this.driver.NetReadParameter<UInt32>(this.paramOffset + 1) / 10000.0; } }

            /// <summary>
            ///  Фазная активная мощность, кВт
            /// </summary>
            public double ActivePower { get { return this.driver.NetReadParameter<Int32>(this.paramOffset + 2) / 1000.0; } }

            /// <summary>
            ///  Фазная реактивная мощность, кВар
            /// </summary>
            public double ReactivePower { get { return this.driver.NetReadParameter<Int32>(this.paramOffset + 3) / 1000.0; } }

            /// <summary>
            ///  Фазная полная мощность, кВа
            /// </summary>
            public double FullPower { get { return this.driver.NetReadParameter<Int32>(this.paramOffset + 4) / 1000.0; } }

            /// <summary>
            ///  Фазный коэффициент мощности
            /// </summary>
            public double CoeffPower { get { return this.driver.NetReadParameter<Int16>(this.paramOffset + 5) / 1000f; } }

            /// <summary>
            /// Угол φi между фазными токами и напряжениями, град
            /// </summary>
            public double CurrentAngle { get { return this.driver.NetReadParameter<UInt16>(this.paramOffset + 6) / 10f; } }

            /// <summary>
            /// Угол между напряжениями фаз, град
            /// </summary>
            public double VoltageAngle { get { return this.driver.NetReadParameter<UInt16>(this.paramOffset + 7) / 10f; } }

            /// <summary>
            /// Линейное напряжение, В
            /// </summary>
            public double VoltageLinear { get { return this.driver.NetReadParameter<UInt16>(this.paramOffset + 8) / 100.0; } }

            /// <summary>
            /// Коэффициент реактивной мощности
            /// </summary>
            public double CoeffReactPower { get { return this.driver.NetReadParameter<Int16>(this.paramOffset + 9) / 1000.0; } }
            #endregion
        }

        /// <summary>
        /// Информация о состоянии входов телесигнализации
        /// </summary>
        public sealed class TelesignalizationInputsInfo
        {
            /// <summary>
            /// Both flags are decoded by the caller from one status word.
            /// </summary>
            internal TelesignalizationInputsInfo(Boolean isPulseInput1Closed, Boolean isPulseInput2Closed)
            {
                IsPulseInput1Closed = isPulseInput1Closed;
                IsPulseInput2Closed = isPulseInput2Closed;
            }

            /// <summary>
            /// Признак замыкания входа телесигнализации 1
            /// </summary>
            public Boolean IsPulseInput1Closed { get; private set; }

            /// <summary>
            /// Признак замыкания входа телесигнализации 2
            /// </summary>
            public Boolean IsPulseInput2Closed { get; private set; }
        }
    }
}
