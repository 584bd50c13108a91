/*
 * Maps one heat input's block of device parameters onto typed wrappers: a parameter collection at
 * the block start and a custom measurement scheme 128 indices later. Every wrapper stores only the
 * driver and a base index. Each getter calls NetReadParameter, and each setter calls
 * NetWriteParameter, at that base plus a fixed step, so nothing is cached and every access goes
 * through the driver. Nested constructors add their own steps to the parent's index, so an
 * absolute index is the sum of the steps down the tree. Enum properties move one byte and check
 * reads with EnumHelper.ParseToEnum, whose fallback throws NetworkDeviceBadContentException.
 */
using System;
using System.Collections.Generic;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {

        /// <summary>
        /// Тепловой ввод
        /// </summary>
        public sealed class HeatInput : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// Тепловой ввод
            /// </summary>
            internal HeatInput(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
                // Parameters share the heat input's base index, so the Use flag sits at the very
                // start of the block; for NetDataBase1's first input that is index 512.
                Parameters = new ParameterCollection(driver, paramOffset);
                // The scheme starts 128 indices in. For a heat input at 512 it begins at 640 and,
                // by the steps in CustomMeasurementScheme, its last field is at 707.
                Scheme = new CustomMeasurementScheme(driver, paramOffset + 128);
            }

            /// <summary>
            /// Коллекция параметров
            /// </summary>
            public ParameterCollection Parameters { get; }
            /// <summary>
            /// Самостоятельно формируемая схема измерений
            /// </summary>
            public CustomMeasurementScheme Scheme { get; }

            /// <summary>
            /// Коллекция параметров
            /// </summary>
            public sealed class ParameterCollection : DataGroupVector<HeatMeterCalcDriver>
            {
                /// <summary>
                /// Builds the pipe and sensor-connector wrappers at fixed steps from the heat
                /// input's base. The constructors shown here call neither NetReadParameter nor
                /// NetWriteParameter.
                /// </summary>
                internal ParameterCollection(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                {
                    // The pipes start at +16, +17 and +18, and each Pipe steps its fields by 8, so
                    // the three pipes interleave. For base 512, pipe 1's temperature is 528, pipe
                    // 2's is 529 and pipe 1's pressure is 536.
                    Pipe1 = new Pipe(driver, paramOffset + 16);
                    Pipe2 = new Pipe(driver, paramOffset + 17);
                    Pipe3 = new Pipe(driver, paramOffset + 18);
                    // The list holds the same three instances as Pipe1 to Pipe3, so Pipes[0] and
                    // Pipe1 address the same parameters.
                    Pipes = new List<Pipe> { Pipe1, Pipe2, Pipe3 };
                    // The connector groups interleave the same way at +56 to +58 with an 8 step
                    // per field. For base 512, sensor 1 uses 568, 576, 584 and 592.
                    NumberConnectingSensor1 = new NumberConnectingSensor(driver, paramOffset + 56);
                    NumberConnectingSensor2 = new NumberConnectingSensor(driver, paramOffset + 57);
                    NumberConnectingSensor3 = new NumberConnectingSensor(driver, paramOffset + 58);
                    // Same instances as NumberConnectingSensor1 to 3, in that order.
                    NumberConnectingSensors = new List<NumberConnectingSensor> { NumberConnectingSensor1, NumberConnectingSensor2, NumberConnectingSensor3 };
                }

                /// <summary>
                /// Настройка трубопроводов
                /// </summary>
                public IList<Pipe> Pipes { get; }
                /// <summary>
                /// Номер подключения датчика
                /// </summary>
                public IList<NumberConnectingSensor> NumberConnectingSensors { get; }
                /// <summary>
                /// Команда использования ТВ
                /// </summary>
                public Access Use
                {
                    // One byte at the block start. If ParseToEnum calls the fallback, the getter
                    // throws NetworkDeviceBadContentException and returns nothing.
                    get => EnumHelper.ParseToEnum<Access, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение команды использования ТВ"));
                    // Cast straight to Byte with no range check, so Allowed is written as 1 and
                    // any cast integer goes through unchanged.
                    set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);
                }
                /// <summary>
                /// Схема измерений
                /// </summary>
                public Byte MeasurementScheme { get => driver.NetReadParameter<Byte>(paramOffset + 1); set => driver.NetWriteParameter<Byte>(paramOffset + 1, value); }
                /// <summary>
                /// Конфигурация трубопровода №3
                /// </summary>
                public PipelineConfiguration PipelineConfiguration
                {
                    // Read from base +2, for example index 514 in the first heat input of database
                    // 1.
                    get => EnumHelper.ParseToEnum<PipelineConfiguration, Byte>(driver.NetReadParameter<Byte>(paramOffset + 2), () => throw new NetworkDeviceBadContentException("Получено не корректное значение команды конфигурации трубопровода #3"));
                    // Writes the enum code: NotUsed 0, VolumeMeasurement 1, EnergyCalculation 2.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 2, (Byte)value);
                }
                /// <summary>
                /// Формула расчёта тепловой энергии
                /// </summary>
                public Byte FormulaCalculatingThermalEnergy { get => driver.NetReadParameter<Byte>(paramOffset + 4); set => driver.NetWriteParameter<Byte>(paramOffset + 4, value); }
                /// <summary>
                /// Контрактная температура холодной воды
                /// </summary>
                public Single ContractualColdWaterTemperature { get => driver.NetReadParameter<Single>(paramOffset + 5); set => driver.NetWriteParameter<Single>(paramOffset + 5, value); }
                /// <summary>
                /// Контрактное давление холодной воды
                /// </summary>
                public Single ContractualColdWaterPressure { get => driver.NetReadParameter<Single>(paramOffset + 6); set => driver.NetWriteParameter<Single>(paramOffset + 6, value); }
                /// <summary>
                /// Минимальная разница температур
                /// </summary>
                public Single MinimumTemperatureDifference { get => driver.NetReadParameter<Single>(paramOffset + 7); set => driver.NetWriteParameter<Single>(paramOffset + 7, value); }
                /// <summary>
                /// Максимально допустимая разница масс
                /// </summary>
                public Single MaximumMassDifference { get => driver.NetReadParameter<Single>(paramOffset + 8); set => driver.NetWriteParameter<Single>(paramOffset + 8, value); }
                /// <summary>
                /// Опция контроля объёма/расхода
                /// </summary>
                public VolumeControlOption VolumeControlOption
                {
                    // Byte at +9. The Single settings before it, from +5 to +8, are separate
                    // parameters, each one index wide.
                    get => EnumHelper.ParseToEnum<VolumeControlOption, Byte>(driver.NetReadParameter<Byte>(paramOffset + 9), () => throw new NetworkDeviceBadContentException("Получено не корректное значение опции контроля объёма/расхода"));
                    // ControlOutsideBordersAndSubstitution, for example, is written as 2.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 9, (Byte)value);
                }
                /// <summary>
                /// Опция контроля температур
                /// </summary>
                public TemperatureControlOption TemperatureControlOption
                {
                    // Byte at +10. Only codes 0 and 1 exist in TemperatureControlOption.
                    get => EnumHelper.ParseToEnum<TemperatureControlOption, Byte>(driver.NetReadParameter<Byte>(paramOffset + 10), () => throw new NetworkDeviceBadContentException("Получено не корректное значение опции контроля температур"));
                    // Any cast value is written without checks, including codes the enum does not
                    // define.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 10, (Byte)value);
                }
                /// <summary>
                /// Опция контроля разности температур
                /// </summary>
                public TemperatureDifferenceControlOption OptionControlTemperatureDifference
                {
                    // Byte at +11, handled like the other option bytes.
                    get => EnumHelper.ParseToEnum<TemperatureDifferenceControlOption, Byte>(driver.NetReadParameter<Byte>(paramOffset + 11), () => throw new NetworkDeviceBadContentException("Получено не корректное значение опции контроля разности температур подачи/обратки"));
                    // Writes the raw code of the chosen option.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 11, (Byte)value);
                }
                /// <summary>
                /// Опция контроля разности массы
                /// </summary>
                public MassDifferenceControlOption OptionControlMassDifference
                {
                    // Byte at +12. MassDifferenceControlOption defines codes 0 to 4.
                    get => EnumHelper.ParseToEnum<MassDifferenceControlOption, Byte>(driver.NetReadParameter<Byte>(paramOffset + 12), () => throw new NetworkDeviceBadContentException("Получено не корректное значение опции контроля разности масс подачи/обратки"));
                    // Control4, for example, is written as 4.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 12, (Byte)value);
                }
                /// <summary>
                /// Опция контроля тепловой энергии
                /// </summary>
                public ThermalEnergyMonitoringOption ThermalEnergyMonitoringOption
                {
                    // Byte at +13, the last of the option bytes before the pipe blocks at +16.
                    get => EnumHelper.ParseToEnum<ThermalEnergyMonitoringOption, Byte>(driver.NetReadParameter<Byte>(paramOffset + 13), () => throw new NetworkDeviceBadContentException("Получено не корректное значение опции контроля тепловой энергии"));
                    // Writes 0, 1 or 2 for the defined options.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 13, (Byte)value);
                }

                /// <summary>
                /// Характеристики трубопровода 1
                /// </summary>
                public Pipe Pipe1 { get; }
                /// <summary>
                /// Характеристики трубопровода 2
                /// </summary>
                public Pipe Pipe2 { get; }
                /// <summary>
                /// Характеристики трубопровода 3
                /// </summary>
                public Pipe Pipe3 { get; }

                /// <summary>
                /// Номер подключения датчика температуры
                /// </summary>
                public NumberConnectingSensor NumberConnectingSensor1 { get; } 
                /// <summary>
                /// Номер подключения датчика давления
                /// </summary>
                public NumberConnectingSensor NumberConnectingSensor2 { get; } 
                /// <summary>
                /// Номер подключения датчика объёма/расхода
                /// </summary>
                public NumberConnectingSensor NumberConnectingSensor3 { get; } 

                /// <summary>
                /// Значение архивируемой температуры
                /// </summary>
                public ValueArchivedTemperature ValueArchivedTemperature
                {
                    // +88 lies past the connector groups, whose highest field, sensor 3's power
                    // connector, is at +58 + 24 = +82.
                    get => EnumHelper.ParseToEnum<ValueArchivedTemperature, Byte>(driver.NetReadParameter<Byte>(paramOffset + 88), () => throw new NetworkDeviceBadContentException("Получено не корректное значение архивируемой температуры"));
                    // ArithmeticMean is written as 0 and WeightedAverage as 1.
                    set => driver.NetWriteParameter<Byte>(paramOffset + 88, (Byte)value);
                }

                /// <summary>
                /// Характеристики трубопровода
                /// </summary>
                public sealed class Pipe : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// The base is +16, +17 or +18 of the collection. Its five Single fields sit at
                    /// +0, +8, +16, +24 and +32, so one field's three pipe values are adjacent
                    /// indices.
                    /// </summary>
                    internal Pipe(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                    }
                    /// <summary>
                    /// Контрактная температура в трубопроводе
                    /// </summary>
                    public Single ContractualTemperature { get => driver.NetReadParameter<Single>(paramOffset); set => driver.NetWriteParameter<Single>(paramOffset, value); }
                    /// <summary>
                    /// Контрактное давление в трубопроводе
                    /// </summary>
                    public Single ContractualPressure { get => driver.NetReadParameter<Single>(paramOffset + 8); set => driver.NetWriteParameter<Single>(paramOffset + 8, value); }
                    /// <summary>
                    /// Контрактный расход в трубопроводе
                    /// </summary>
                    public Single ContractualSpend { get => driver.NetReadParameter<Single>(paramOffset + 16); set => driver.NetWriteParameter<Single>(paramOffset + 16, value); }
                    /// <summary>
                    /// Верхняя уставка расхода
                    /// </summary>
                    public Single UpperSetpointConsumption { get => driver.NetReadParameter<Single>(paramOffset + 24); set => driver.NetWriteParameter<Single>(paramOffset + 24, value); }
                    /// <summary>
                    /// Нижняя уставка расхода
                    /// </summary>
                    public Single LowerSetpointConsumption { get => driver.NetReadParameter<Single>(paramOffset + 32); set => driver.NetWriteParameter<Single>(paramOffset + 32, value); }

                }

                /// <summary>
                /// Номер подключения датчика
                /// </summary>
                public sealed class NumberConnectingSensor : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// The base is +56, +57 or +58 of the collection, and each connector field
                    /// steps by 8 from it.
                    /// </summary>
                    internal NumberConnectingSensor(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                    }
                    /// <summary>
                    /// Номер разъёма для подключения датчика температуры
                    /// </summary>
                    public TemperatureSensorConnector Temperature
                    {
                        // Temperature connector byte at +0. If ParseToEnum rejects the byte and
                        // calls the fallback, the read throws.
                        get => EnumHelper.ParseToEnum<TemperatureSensorConnector, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера разъёма для подключения датчика температуры"));
                        // None is written as 6, X4 as 0.
                        set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);
                    }
                    /// <summary>
                    /// Номер разъёма для подключения датчика давления
                    /// </summary>
                    public PressureSensorConnector Pressure
                    {
                        // Pressure connector byte at +8, for example 576 for sensor 1 of the first
                        // input in database 1.
                        get => EnumHelper.ParseToEnum<PressureSensorConnector, Byte>(driver.NetReadParameter<Byte>(paramOffset + 8), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера разъёма для подключения датчика давления"));
                        // Writes codes 0 to 6 from PressureSensorConnector.
                        set => driver.NetWriteParameter<Byte>(paramOffset + 8, (Byte)value);
                    }
                    /// <summary>
                    /// Номер разъёма для подключения датчика объёма/расхода
                    /// </summary>
                    public VolumeSensorConnector Volume
                    {
                        // Volume connector byte at +16.
                        get => EnumHelper.ParseToEnum<VolumeSensorConnector, Byte>(driver.NetReadParameter<Byte>(paramOffset + 16), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера разъёма для подключения датчика объёма/расхода"));
                        // None is written as 6.
                        set => driver.NetWriteParameter<Byte>(paramOffset + 16, (Byte)value);
                    }
                    /// <summary>
                    /// Номер разъёма для контроля питания датчика объёма/расхода
                    /// </summary>
                    public VolumeMonitoringPowerSensorConnector PowerControlVolume
                    {
                        // Power-control connector byte at +24. This enum only reaches code 3.
                        get => EnumHelper.ParseToEnum<VolumeMonitoringPowerSensorConnector, Byte>(driver.NetReadParameter<Byte>(paramOffset + 24), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера разъёма для контроля питания датчика объёма/расхода"));
                        // None is written as 3 here, not 6 as in the other connector enums.
                        set => driver.NetWriteParameter<Byte>(paramOffset + 24, (Byte)value);
                    }
                }
            }

            /// <summary>
            /// Самостоятельно формируемая схема измерений расчёта тепловой энергии
            /// </summary>
            public sealed class CustomMeasurementScheme : DataGroupVector<HeatMeterCalcDriver>
            {
                /// <summary>
                /// Places three mass formulas 12 indices apart, then the mass-difference formula at
                /// +48, and the heating and hot-water energy formulas at +56 and +62.
                /// </summary>
                internal CustomMeasurementScheme(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                {
                    // Each MassSummands uses 9 indices (three summands of 3 fields), so the 12
                    // step leaves +9 to +11 of each slot unused by these classes. For base 640 the
                    // three formulas span 640–648, 652–660 and 664–672.
                    MassSummands1 = new MassSummands(driver, paramOffset);
                    MassSummands2 = new MassSummands(driver, paramOffset + 12);
                    MassSummands3 = new MassSummands(driver, paramOffset + 24);
                    // Difference summands take 2 indices each: 688, 690 and 692 for base 640.
                    DifferenceMassSummands = new DifferenceMassSummand(driver, paramOffset + 48);
                    // Heating summands take 3 indices each, at 696 and 699 for base 640, ending at
                    // 701, so the hot-water block at +62 (702) follows with no gap.
                    HeatingEnergySummands1 = new HeatingEnergySummands(driver, paramOffset + 56);
                    // Hot-water summands sit at 702 and 705 for base 640; the last field is 707.
                    GVSEnergySummands1 = new GVSEnergySummands(driver, paramOffset + 62);

                }

                /// <summary>
                /// Слагаемое формулы расчёта массы
                /// </summary>
                public MassSummands MassSummands1 { get; }
                /// <summary>
                /// Слагаемое формулы расчёта массы
                /// </summary>
                public MassSummands MassSummands2 { get; }
                /// <summary>
                /// Слагаемое формулы расчёта массы
                /// </summary>
                public MassSummands MassSummands3 { get; }
                /// <summary>
                /// Слагаемое формулы расчёта разности масс
                /// </summary>
                public DifferenceMassSummand DifferenceMassSummands { get; }
                /// <summary>
                /// Слагаемое формулы расчёта энергии отопления
                /// </summary>
                public HeatingEnergySummands HeatingEnergySummands1 { get; }
                /// <summary>
                /// Слагаемое формулы расчёта энергии ГВС
                /// </summary>
                public GVSEnergySummands GVSEnergySummands1 { get; }

                /// <summary>
                /// Слагаемое формулы расчёта массы
                /// </summary>
                public sealed class MassSummands : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// The three summands step by 3, one index per field: sign, volume channel and
                    /// density channel.
                    /// </summary>
                    internal MassSummands(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                        // Summand1 shares this formula's base, so its Sign is the formula's first
                        // byte.
                        Summand1 = new Summand(driver, paramOffset);
                        Summand2 = new Summand(driver, paramOffset + 3);
                        Summand3 = new Summand(driver, paramOffset + 6);
                        // Same instances as Summand1 to Summand3, so editing through the list and
                        // through the properties hits the same indices.
                        Summands = new List<Summand> { Summand1, Summand2, Summand3 };
                    }

                    /// <summary>
                    /// Слагаемое формулы расчёта массы
                    /// </summary>
                    public Summand Summand1 { get; }
                    /// <summary>
                    /// Слагаемое формулы расчёта массы
                    /// </summary>
                    public Summand Summand2 { get; }
                    /// <summary>
                    /// Слагаемое формулы расчёта массы
                    /// </summary>
                    public Summand Summand3 { get; }

                    /// <summary>
                    /// Слагаемые формулы расчёта массы
                    /// </summary>
                    public IList<Summand> Summands { get; }

                    /// <summary>
                    /// Слагаемое формулы расчёта массы
                    /// </summary>
                    public sealed class Summand : DataGroupVector<HeatMeterCalcDriver>
                    {
                        /// <summary>
                        /// Holds only the base index; its fields are at +0, +1 and +2.
                        /// </summary>
                        internal Summand(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                        {
                        }
                        /// <summary>
                        /// Знак слагаемого формулы расчёта массы
                        /// </summary>
                        public SignSummand Sign
                        {
                            // Sign byte at +0. SignSummand maps 0 to None, 1 to Minus and 2 to
                            // Plus.
                            get => EnumHelper.ParseToEnum<SignSummand, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение знака слагаемого формулы расчёта массы"));
                            // Excess equals Plus, so setting either writes 2.
                            set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);

                        }
                        /// <summary>
                        /// Номер канала объёма слагаемого формулы расчёта массы
                        /// </summary>
                        public VolumeSummand Volume
                        {
                            // Volume channel byte at +1, for example 641 for the first summand of
                            // a scheme at 640.
                            get => EnumHelper.ParseToEnum<VolumeSummand, Byte>(driver.NetReadParameter<Byte>(paramOffset + 1), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера канала объёма слагаемого формулы расчёта массы"));
                            // V1 is written as 0, V3 as 2.
                            set => driver.NetWriteParameter<Byte>(paramOffset + 1, (Byte)value);
                        }
                        /// <summary>
                        /// Номер канала плотности слагаемого формулы расчёта массы
                        /// </summary>
                        public DensitySummand Density
                        {
                            // Density channel byte at +2. DensitySummand defines 0 to 3, with Px
                            // as 3.
                            get => EnumHelper.ParseToEnum<DensitySummand, Byte>(driver.NetReadParameter<Byte>(paramOffset + 2), () => throw new NetworkDeviceBadContentException("Получено не корректное значение номера канала плотности слагаемого формулы расчёта массы"));
                            // Writes the density channel code unchecked.
                            set => driver.NetWriteParameter<Byte>(paramOffset + 2, (Byte)value);
                        }

                    }
                }
                /// <summary>
                /// Слагаемое формулы разности массы
                /// </summary>
                public sealed class DifferenceMassSummand : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// Summands step by 2 because each has only a sign and a mass channel.
                    /// </summary>
                    internal DifferenceMassSummand(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                        // The full path names this class's own two-field Summand, not
                        // MassSummands.Summand, which has three fields.
                        Summand1 = new HeatMeterCalcDriver.HeatInput.CustomMeasurementScheme.DifferenceMassSummand.Summand(driver, paramOffset);
                        Summand2 = new HeatMeterCalcDriver.HeatInput.CustomMeasurementScheme.DifferenceMassSummand.Summand(driver, paramOffset + 2);
                        Summand3 = new HeatMeterCalcDriver.HeatInput.CustomMeasurementScheme.DifferenceMassSummand.Summand(driver, paramOffset + 4);
                        // Same instances as Summand1 to Summand3.
                        Summands = new List<Summand> { Summand1, Summand2, Summand3 };
                    }

                    /// <summary>
                    /// Слагаемое формулы разности массы
                    /// </summary>
                    public Summand Summand1 { get; }
                    /// <summary>
                    /// Слагаемое формулы разности массы
                    /// </summary>
                    public Summand Summand2 { get; }
                    /// <summary>
                    /// Слагаемое формулы разности массы
                    /// </summary>
                    public Summand Summand3 { get; }

                    /// <summary>
                    /// Слагаемые формулы разности массы
                    /// </summary>
                    public IList<Summand> Summands { get; }

                    /// <summary>
                    /// Слагаемое формулы разности массы
                    /// </summary>
                    public sealed class Summand : DataGroupVector<HeatMeterCalcDriver>
                    {
                        /// <summary>
                        /// Holds only the base index; Sign is at +0 and Mass at +1.
                        /// </summary>
                        internal Summand(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                        {
                        }
                        /// <summary>
                        /// Знак слагаемого формулы расчёта разности масс
                        /// </summary>
                        public SignSummand Sign
                        {
                            // Same sign coding as the mass summands: 0, 1 or 2.
                            get => EnumHelper.ParseToEnum<SignSummand, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение знака слагаемого формулы расчёта разности масс"));
                            // Writes the sign code, 2 for Plus or Excess.
                            set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);

                        }
                        /// <summary>
                        /// Слагаемое формулы расчёта разности масс
                        /// </summary>
                        public HeatMeterCalcDriver.DifferenceMassSummand Mass
                        {
                            // Inside the class named DifferenceMassSummand the bare name would
                            // mean that class itself, so the enum of the same name is reached
                            // through HeatMeterCalcDriver.
                            get => EnumHelper.ParseToEnum<HeatMeterCalcDriver.DifferenceMassSummand, Byte>(driver.NetReadParameter<Byte>(paramOffset + 1), () => throw new NetworkDeviceBadContentException("Получено не корректное значение слагаемого формулы расчёта разности масс"));
                            // M1 is written as 0, M3 as 2.
                            set => driver.NetWriteParameter<Byte>(paramOffset + 1, (Byte)value);
                        }

                    }
                }
                /// <summary>
                /// Слагаемое формулы расчёта энергии отопления
                /// </summary>
                public sealed class HeatingEnergySummands : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// Two summands of 3 fields each, at +0 and +3.
                    /// </summary>
                    internal HeatingEnergySummands(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                        Summand1 = new NumberChannelSummand(driver, paramOffset);
                        Summand2 = new NumberChannelSummand(driver, paramOffset + 3);
                        // Same two instances as Summand1 and Summand2.
                        Summands = new List<NumberChannelSummand> { Summand1, Summand2 };

                    }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии отопления
                    /// </summary>
                    public NumberChannelSummand Summand1 { get; }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии отопления
                    /// </summary>
                    public NumberChannelSummand Summand2 { get; }

                    /// <summary>
                    /// Слагаемые формулы расчёта энергии отопления
                    /// </summary>
                    public IList<NumberChannelSummand> Summands { get; }
                }
                /// <summary>
                /// Слагаемое формулы расчёта энергии ГВС 
                /// </summary>
                public sealed class GVSEnergySummands : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// Same shape as HeatingEnergySummands, placed 6 indices after it.
                    /// </summary>
                    internal GVSEnergySummands(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                        Summand1 = new NumberChannelSummand(driver, paramOffset);
                        Summand2 = new NumberChannelSummand(driver, paramOffset + 3);
                        // Same two instances as Summand1 and Summand2.
                        Summands = new List<NumberChannelSummand> { Summand1, Summand2 };

                    }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии ГВС
                    /// </summary>
                    public NumberChannelSummand Summand1 { get; }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии ГВС
                    /// </summary>
                    public NumberChannelSummand Summand2 { get; }
                    /// <summary>
                    /// Слагаемые формулы расчёта энергии ГВС
                    /// </summary>
                    public IList<NumberChannelSummand> Summands { get; }
                }

                /// <summary>
                ///  Слагаемое формулы расчёта энергии
                /// </summary>
                public sealed class NumberChannelSummand : DataGroupVector<HeatMeterCalcDriver>
                {
                    /// <summary>
                    /// Fields sit at +0 (mass channel), +1 (first enthalpy) and +2 (second
                    /// enthalpy).
                    /// </summary>
                    internal NumberChannelSummand(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                    {
                    }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии  масс
                    /// </summary>
                    public MassEnergySummand Mass
                    {
                        // Mass channel byte at +0. MassEnergySummand defines 0 to 3, with dM as 3.
                        get => EnumHelper.ParseToEnum<MassEnergySummand, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение слагаемого формулы расчёта энергии  масс"));
                        // Writes the mass channel code unchecked.
                        set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);
                    }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии энтальпия 1
                    /// </summary>
                    public EnergySummand Enthalpy1
                    {
                        // First enthalpy byte at +1. Code 4 has two names, None and NotInscribed,
                        // which are the same value, so the parse returns a single value for it.
                        get => EnumHelper.ParseToEnum<EnergySummand, Byte>(driver.NetReadParameter<Byte>(paramOffset +1), () => throw new NetworkDeviceBadContentException("Получено не корректное значение слагаемого формулы расчёта энергии энтальпия 1"));
                        // Setting None or NotInscribed writes the same byte, 4.
                        set => driver.NetWriteParameter<Byte>(paramOffset + 1, (Byte)value);
                    }
                    /// <summary>
                    /// Слагаемое формулы расчёта энергии энтальпия 2
                    /// </summary>
                    public EnergySummand Enthalpy2
                    {
                        // Second enthalpy byte at +2, parsed like the first.
                        get => EnumHelper.ParseToEnum<EnergySummand, Byte>(driver.NetReadParameter<Byte>(paramOffset + 2), () => throw new NetworkDeviceBadContentException("Получено не корректное значение слагаемого формулы расчёта энергии энтальпия 2"));
                        // Writes the enthalpy channel code unchecked.
                        set => driver.NetWriteParameter<Byte>(paramOffset + 2, (Byte)value);
                    }
                }

            }
        }
    }
}
