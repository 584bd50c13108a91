/*
 * Describes one Pulsar heat meter family to the WPF device tree: a factory node recognises the
 * device by its version and serial number, reads its energy-accounting settings through the driver
 * into a property scope, and the model then builds its parameter list, archive channels, event
 * list and console factories from those values. Storage is the shared state. Identification writes
 * the properties; ParamSet, Factories and both consoles read them back. The edit console writes
 * them to the device and, for each write that completed, back into Storage. The nested Params
 * class builds the extra channel descriptors once, in its static constructor, and sorts them into
 * lists that ParamSet and GetArchiveChannels draw from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeter;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic;
using Obbelix.Helpers;
using Obbelix.Devices.Wpf.Value.Format;
using Obbelix.Helpers.Commands;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View;
using EnergyAccountingType = Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic
{
    /// <summary>
    /// Heat meter model whose visible parameters and energy console depend on four stored values:
    /// the formula code, the accounting type, the pressure-sensor flag and the return-flow flag.
    /// The class keeps no instance fields of its own, so a change to any of these in Storage shows
    /// on the next enumeration.
    /// </summary>
    public class HouseUltrasonicHeatMeterModel : HeatMeterModel
    {
        #region инфо

        /// <summary>
        /// Set during identification to whether the driver's nominal pressure reading is nonzero.
        /// ParamSet adds the two pressure channels after the power parameter only while this is
        /// true.
        /// </summary>
        public static BoolPropertyDeviceInfo hasPressureDetectorProperty = new BoolPropertyDeviceInfo("c21b1faf-25db-4423-fcc7-c0352a2bdd29", false);
        /// <summary>
        /// Formula code as read from or written to the device. ParamSet picks its extra mass,
        /// volume and energy channels by this code, and both consoles pick a formula entry or
        /// resource key by it.
        /// </summary>
        public static UintPropertyDeviceInfo energyCalculationFormulaProperty = new UintPropertyDeviceInfo("7554f12f-c4e1-49ed-bf2a-a327de2058af", 0);
        /// <summary>
        /// Bit mask of errors, one bit per error index: selecting the errors with bit indices 0 and
        /// 5 gives 1 | 32 = 33. The edit console builds it from selected errors and tests it again
        /// when it opens.
        /// </summary>
        public static UintPropertyDeviceInfo workingWithErrorsMaskProperty = new UintPropertyDeviceInfo("6e4a4587-e53d-487d-f804-a02f5c560639", 0);
        /// <summary>
        /// Flag read from the driver during identification. When true, ParamSet appends the
        /// return-flow volume and mass channels after all base parameters.
        /// </summary>
        public static BoolPropertyDeviceInfo isReturnFlowAllowedProperty = new BoolPropertyDeviceInfo("568cb3f0-3eaa-497c-c1e0-b12adf038224", false);

        // Добавляем свойства для экрана "Параметры учета энергии"
        /// <summary>
        /// Температура холодной воды летом
        /// </summary>
        public static RealPropertyDeviceInfo coldWaterTemperatureInSummerProperty = new RealPropertyDeviceInfo("6138e962-126c-4cfa-c839-02b745302abb", 2);
        /// <summary>
        /// День перехода на лето
        /// </summary>
        public static IntPropertyDeviceInfo daySwitchToSummerModeProperty = new IntPropertyDeviceInfo("7a4b0d51-5326-4a44-bd51-fca45ee91529", 2);
        /// <summary>
        /// Месяц перехода на лето
        /// </summary>
        public static IntPropertyDeviceInfo monthSwitchToSummerModeProperty = new IntPropertyDeviceInfo("ccf44b4a-8311-4a54-8f7e-542549f349bd", 2);
        /// <summary>
        /// Температура холодной воды зимой
        /// </summary>
        public static RealPropertyDeviceInfo coldWaterTemperatureInWinterProperty = new RealPropertyDeviceInfo("25f83366-2923-48fe-f189-56be7e91ed01", 2);
        /// <summary>
        /// День перехода на зиму
        /// </summary>
        public static IntPropertyDeviceInfo daySwitchToWinterModeProperty = new IntPropertyDeviceInfo("af2b6b1b-0a5e-4073-b104-08be0b3d20ed", 2);
        /// <summary>
        /// Месяц перехода на зиму
        /// </summary>
        public static IntPropertyDeviceInfo monthSwitchToWinterModeProperty = new IntPropertyDeviceInfo("4d3ec5db-6cd6-4226-f8b0-7e5b1908139c", 2);
        /// <summary>
        /// Минимальный расход 1
        /// </summary>
        public static RealPropertyDeviceInfo minConsumption1Property = new RealPropertyDeviceInfo("659621d5-b6a1-4c9c-fb7d-c3b2c5095367", 2);
        /// <summary>
        /// Максимальный расход 1
        /// </summary>
        public static RealPropertyDeviceInfo maxConsumption1Property = new RealPropertyDeviceInfo("48f3a314-876f-4d26-9167-d6c69952350d", 2);
        /// <summary>
        /// Минимальный расход 2
        /// </summary>
        public static RealPropertyDeviceInfo minConsumption2Property = new RealPropertyDeviceInfo("01121064-c12e-4004-c3c0-f65eaed77800", 2);
        /// <summary>
        /// Максимальный расход 2
        /// </summary>
        public static RealPropertyDeviceInfo maxConsumption2Property = new RealPropertyDeviceInfo("3b23130e-b4d3-4772-a94b-0f18f87777cd", 2);
        /// <summary>
        /// Минимальный расход 3
        /// </summary>
        public static RealPropertyDeviceInfo minConsumption3Property = new RealPropertyDeviceInfo("77d9de9c-0116-4dda-98cc-724f7edfe618", 2);
        /// <summary>
        /// Максимальный расход 3
        /// </summary>
        public static RealPropertyDeviceInfo maxConsumption3Property = new RealPropertyDeviceInfo("c6a9e1ac-4e85-4537-cc17-6c8ebd7c633e", 2);
        /// <summary>
        /// Метод контроля масс
        /// </summary>
        public static UintPropertyDeviceInfo massControlMethodProperty = new UintPropertyDeviceInfo("19ca42f9-ab67-4939-edcb-cb6f79899537", 0);
        /// <summary>
        /// Метод контроля энергии
        /// </summary>
        public static UintPropertyDeviceInfo energyControlMethodProperty = new UintPropertyDeviceInfo("2210a147-9616-4bbd-d520-e9bab60b0605", 0);
        /// <summary>
        /// Максимальный небаланс для контроля масс
        /// </summary>
        public static RealPropertyDeviceInfo maxUnbalanceForMassControlProperty = new RealPropertyDeviceInfo("44d8dd4c-27bc-4817-ae6d-57287ce2c468", 2);

        /// <summary>
        /// Hides the base Info with this family's factory node. It lists nineteen properties, and
        /// IdentifyDevice fills every one of them in the property scope before the model is created
        /// from storage.
        /// </summary>
        public new static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("63f64083-9659-4a5c-a4ac-7b0466df0568",
        new PropertyDeviceInfo[]
        {
                                hasPressureDetectorProperty,
                                isReturnFlowAllowedProperty,
                                energyCalculationFormulaProperty,
                                workingWithErrorsMaskProperty,
                                coldWaterTemperatureInSummerProperty,
                                coldWaterTemperatureInWinterProperty,
                                daySwitchToSummerModeProperty,
                                daySwitchToWinterModeProperty,
                                monthSwitchToSummerModeProperty,
                                monthSwitchToWinterModeProperty,
                                minConsumption1Property,
                                minConsumption2Property,
                                minConsumption3Property,
                                maxConsumption1Property,
                                maxConsumption2Property,
                                maxConsumption3Property,
                                massControlMethodProperty,
                                energyControlMethodProperty,
                                maxUnbalanceForMassControlProperty
        });

        /// <summary>
        /// Factory node that both creates the model and decides, through IIdentifyDeviceInfo,
        /// whether a connected device belongs to this class.
        /// </summary>
        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            /// <summary>
            /// Passes the id and the child property list straight to FactoryDeviceInfo; the node
            /// adds no state of its own.
            /// </summary>
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
            {
            }

            #region методы

            /// <summary>
            /// Called by the base factory with the storage that holds the identified properties, so
            /// the new model reads them through its Storage.
            /// </summary>
            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new HouseUltrasonicHeatMeterModel(storage);
            }

            /// <summary>
            /// Returns null when the version does not match, which marks the device as not handled
            /// here. It returns the serial-number feedback unchanged when that step fails.
            /// Otherwise it reads the nineteen settings into propertyScope and returns the same
            /// success feedback.
            /// </summary>
            IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // определяем можно ли это устройство обработать данным классом
                if (propertyScope[PulsarIotDeviceModel.VersionProperty] is not VersionInfo v)
                {
                    // A missing version property, or one that is not a VersionInfo, also yields
                    // null, so identification never reaches the driver without a version.
                    return null;
                }

                // Accepts product 15 only, and only when the tens digit of the modification is 3
                // or 5: modification 35 gives 35 / 10 = 3 and passes, 52 gives 5 and passes, while
                // 42 gives 4 and the method returns null.
                if (v.Product != 15 || (v.Modification / 10 != (3) && v.Modification / 10 != (5)))
                {
                    return null;
                }

                // определяем тип устройства через серийный сетевой номер
                var identifyFeedback = IdentifyOnSerialNumberDevice(context, propertyScope, Info);
                // Any feedback other than success is handed back as it is, before a driver is
                // created, so no settings are read for a device that failed serial-number
                // identification.
                if (identifyFeedback is not SuccessIdentifyDeviceFeedback)
                {
                    return identifyFeedback;
                }

                // читаем параметры
                var device = (PulsarDeviceModel)context;
                // The context is cast to PulsarDeviceModel; a context of another type makes the
                // cast throw InvalidCastException.
                var driver = device.CreateDriver<HouseUltrasonicHeatMeterDriver>();

                // Every read runs inside one DriverProcessing call, each one followed at once by
                // its store into propertyScope. If a read throws, the values stored before it stay
                // in the scope and the reads after it do not happen.
                device.DriverProcessing(() =>
                {
                    // чтение статуса обратного потока
                    Log.Message("Чтение конфигурации обратного потока устройства «{0}»...", LoggerLevel.Info, device);
                    // Stored as read; ParamSet later uses it to decide whether the return-flow
                    // channels appear.
                    var isReturnFlowAllowed = driver.NetEnergyAndTemperatureMeteringInfo.NetIsReturnFlowAllowed;
                    Log.Message("Успешно прочитана конфигурация обратного потока", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, isReturnFlowAllowedProperty, isReturnFlowAllowed);

                    // чтение статуса датчиков давления
                    Log.Message("Чтение статуса датчиков давления устройства «{0}»...", LoggerLevel.Info, device);
                    // Only zero versus nonzero matters here: a reading of 0 stores false, and any
                    // other value stores true for the pressure-sensor property.
                    var ps = driver.NetNominalPressureX100;
                    Log.Message("Успешно прочитан статус датчиков давления", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, hasPressureDetectorProperty, ps != 0);



                    // Чтение формулы расчета
                    Log.Message("Чтение формулы расчета энергии устройства «{0}»...", LoggerLevel.Info, device);
                    // The driver's formula value is converted to uint because the property is a
                    // UintPropertyDeviceInfo. ParamSet and both consoles compare this stored
                    // number with the codes 0 to 10.
                    var energyCalculationFormulaResult = driver.NetEnergyCalculationFormula;
                    Log.Message("Успешно прочитана формула расчета энергии", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, energyCalculationFormulaProperty, (uint)energyCalculationFormulaResult);

                    // Чтение маски наработки с ошибками
                    Log.Message("Чтение маски наработки с ошибками устройства «{0}»...", LoggerLevel.Info, device);
                    // The cast makes the call use the HeatMeterDriver member of this name, not any
                    // member of the same name that the derived driver type may declare. The edit
                    // console writes the mask through the same cast.
                    var workingWithErrorsMask = ((HeatMeterDriver)driver).NetWorkingWithErrorsMask;
                    Log.Message("Успешно прочитана маска наработки с ошибками", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, workingWithErrorsMaskProperty, workingWithErrorsMask);

                    Log.Message("Чтение температуры холодной воды летом устройства «{0}»...", LoggerLevel.Info, device);
                    // The summer and winter cold-water temperatures are stored as read. The
                    // consoles show them next to the season start dates built from the day and
                    // month values below.
                    var coldWaterTemperatureInSummer = driver.NetColdWaterTemperatureInSummer;
                    Log.Message("Успешно прочитана температура холодной воды летом", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, coldWaterTemperatureInSummerProperty, coldWaterTemperatureInSummer);

                    Log.Message("Чтение температуры холодной воды зимой устройства «{0}»...", LoggerLevel.Info, device);
                    var coldWaterTemperatureInWinter = driver.NetColdWaterTemperatureInWinter;
                    Log.Message("Успешно прочитана температура холодной воды зимой", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, coldWaterTemperatureInWinterProperty, coldWaterTemperatureInWinter);

                    Log.Message("Чтение дня перехода на летний режим устройства «{0}»...", LoggerLevel.Info, device);
                    // The day and month values stored here are later combined with the current
                    // year into a DateTime by both consoles. A month outside 1 to 12, or a day the
                    // month does not have, makes that DateTime constructor throw.
                    var daySwitchToSummerMode = driver.NetDaySwitchToSummerMode;
                    Log.Message("Успешно прочитан день перехода на летний режим", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, daySwitchToSummerModeProperty, daySwitchToSummerMode);

                    Log.Message("Чтение дня перехода на зимний режим устройства «{0}»...", LoggerLevel.Info, device);
                    var daySwitchToWinterMode = driver.NetDaySwitchToWinterMode;
                    Log.Message("Успешно прочитан день перехода на летний режим", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, daySwitchToWinterModeProperty, daySwitchToWinterMode);

                    Log.Message("Чтение месяца перехода на летний режим устройства «{0}»...", LoggerLevel.Info, device);
                    var monthSwitchToSummerMode = driver.NetMonthSwitchToSummerMode;
                    Log.Message("Успешно прочитан месяц перехода на летний режим  ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, monthSwitchToSummerModeProperty, monthSwitchToSummerMode);

                    Log.Message("Чтение месяца перехода на зимний режим устройства «{0}»...", LoggerLevel.Info, device);
                    var monthSwitchToWinterMode = driver.NetMonthSwitchToWinterMode;
                    Log.Message("Успешно прочитан месяца перехода на зимний режим", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, monthSwitchToWinterModeProperty, monthSwitchToWinterMode);

                    Log.Message("Чтение минимального расхода №1 устройства «{0}»...", LoggerLevel.Info, device);
                    // Flow limits for the first meter come from the HeatMeterDriver members
                    // through the cast. Limits 2 and 3 come from members of the derived driver.
                    var minConsumption1 = ((HeatMeterDriver)driver).NetMinimumConsumption;
                    Log.Message("Успешно прочитан минимальный расход №1 ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, minConsumption1Property, minConsumption1);

                    Log.Message("Чтение максимального расхода №1 устройства «{0}»...", LoggerLevel.Info, device);
                    var maxConsumption1 = ((HeatMeterDriver)driver).NetMaximumConsumption;
                    Log.Message("Успешно прочитан максимальный расход №1 ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, maxConsumption1Property, maxConsumption1);

                    Log.Message("Чтение минимального расхода №2 устройства «{0}»...", LoggerLevel.Info, device);
                    var minConsumption2 = driver.NetMinimumConsumption2;
                    Log.Message("Успешно прочитан минимальный расход №2 ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, minConsumption2Property, minConsumption2);

                    Log.Message("Чтение максимального расхода №2 устройства «{0}»...", LoggerLevel.Info, device);
                    var maxConsumption2 = driver.NetMaximumConsumption2;
                    Log.Message("Успешно прочитан максимальный расход №2 ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, maxConsumption2Property, maxConsumption2);

                    Log.Message("Чтение минимального расхода №3 устройства «{0}»...", LoggerLevel.Info, device);
                    var minConsumption3 = driver.NetMinimumConsumption3;
                    Log.Message("Успешно прочитан минимальный расход №3 ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, minConsumption3Property, minConsumption3);

                    Log.Message("Чтение максимального расхода №3 устройства «{0}»...", LoggerLevel.Info, device);
                    var maxConsumption3 = driver.NetMaximumConsumption3;
                    Log.Message("Успешно прочитан максимальный расход №3 ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, maxConsumption3Property, maxConsumption3);

                    Log.Message("Чтение параметра метод контроля масс устройства «{0}»...", LoggerLevel.Info, device);
                    // Stored as uint. The info console uses this number as a key into its
                    // localized dictionary, and the edit console matches it against each method's
                    // DriverValue.
                    var massControlMethod = driver.NetMassControlMethod;
                    Log.Message("Успешно прочитан параметр метод контроля масс ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, massControlMethodProperty, (uint)massControlMethod);

                    Log.Message("Чтение параметра метод контроля энергии устройства «{0}»...", LoggerLevel.Info, device);
                    var energyControlMethod = driver.NetEnergyControlMethod;
                    Log.Message("Успешно прочитан параметр метод контроля энергии ", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, energyControlMethodProperty, (uint)energyControlMethod);

                    Log.Message("Чтение параметра максимальный небаланс масс устройства «{0}»...", LoggerLevel.Info, device);
                    // Stored as read and shown by the info console as the allowed mass unbalance.
                    var maximumUnbalanceForMassControl = driver.NetMaximumUnbalanceForMassControl;
                    Log.Message("Успешно прочитан параметр максимальный небаланс масс", LoggerLevel.Success);
                    TypeValueStorageHelper.Set(propertyScope, maxUnbalanceForMassControlProperty, maximumUnbalanceForMassControl);
                });

                // The same success feedback returned by the serial-number step; the reads above
                // only add properties to the scope.
                return identifyFeedback;
            }

            /// <summary>
            /// Identification of a single property is not supported by this node; any call throws
            /// NotSupportedException.
            /// </summary>
            IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                throw new NotSupportedException();
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// ParamSet and the consoles take the formula code from Storage on each use, so a save
        /// into Storage shows when the node's consoles are built again.
        /// </summary>
        public HouseUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
        }


        #region свойства
        /// <summary>
        /// Factory for the read-only energy console. The lambda names its own field, which works
        /// because the field is read only when the factory runs, after static initialization.
        /// First() throws if the context holds no HouseUltrasonicHeatMeterModel.
        /// </summary>
        private static readonly IInteractionFactory energyCalculationsInfoFactory = InteractionFactory.Default((context) => new EnergyCalculationsInfoConsole(energyCalculationsInfoFactory, context.OfType<HouseUltrasonicHeatMeterModel>().First()), InteractionInfo<EnergyCalculationsInfoConsole, HouseUltrasonicHeatMeterModel>.Single);

        /// <summary>
        /// Factory for the editable energy console, built the same way. Factories offers it only to
        /// devices with software version 55 or above that are not water meters or Flowmeter2.
        /// </summary>
        private static readonly IInteractionFactory energyCalculationsEditFactory = InteractionFactory.Default((context) => new EnergyCalculationsEditConsole(energyCalculationsEditFactory, context.OfType<HouseUltrasonicHeatMeterModel>().First()), InteractionInfo<EnergyCalculationsEditConsole, HouseUltrasonicHeatMeterModel>.Single);
        /// <summary>
        /// Reads the formula code from Storage on every access, so a code saved by the edit console
        /// shows at once in ParamSet and in consoles opened later.
        /// </summary>
        private uint EnergyCalculationFormula => TypeValueStorageHelper.Get(Storage, energyCalculationFormulaProperty);


        /// <summary>
        /// Builds the visible parameter list from the base set. It drops some base entries for
        /// water meters, inserts energy, optional pressure and forward mass after the power
        /// parameter, and inserts errors after the device temperature. It then appends return-flow
        /// and formula-specific channels.
        /// </summary>
        public override IEnumerable<ParamKindInfo> ParamSet
        {
            // An iterator, so Storage, the accounting type and the formula code are read each time
            // the sequence is enumerated, not when the property is fetched.
            get
            {
                // param
                var waterMeterBlackListParams = new[] { 3, 4, 5, 6, 13, 20, 23, 24, 25, 26, 27, 28, 30, 31 };
                // Base parameters are kept in their order; the added entries go right after the
                // base entry they follow, which fixes where they appear.
                foreach (var param in base.ParamSet)
                {
                    // Filtering applies only to water meters; every other accounting type gets all
                    // base parameters.
                    if (EnergyAccountingType == EnergyAccountingType.WaterMeter)
                    {
                        // The && binds tighter than ||, so the channel-index test applies only to
                        // channel parameters, while the two name tests apply to any parameter. A
                        // channel with index 5 is skipped, index 7 is kept unless its parent's
                        // name is one of the two listed.
                        if (param.Parent is ChannelParamDataInfo c && waterMeterBlackListParams.Contains(c.ChannelInfo.Index) || param.Parent.Name == "Гистерезис перепада температур" || param.Parent.Name == "Минимальный перепад температур")
                        {
                            continue;
                        }
                    }

                    yield return param;
                    // Directly after the power entry come total energy, then the two pressures
                    // when the sensor flag is true, then forward mass m1. For a device with
                    // pressure sensors this adds four entries, and without them two.
                    if (param.Parent.Name == "Мощность")
                    {
                        yield return Params.energy;
                        if (TypeValueStorageHelper.Get(Storage, hasPressureDetectorProperty))
                        {
                            foreach (var p in Params.pressureParams)
                            {
                                yield return p;
                            }
                        }
                        yield return Params.weightM1;
                    }

                    // A Contains test, so any parent name that includes this text puts the
                    // error-flags channel right after it.
                    if (param.Parent.Name.Contains("Температура прибора"))
                    {
                        yield return Params.errors;
                    }
                }
                // Return-flow volume and mass come after every base parameter and before the
                // formula-specific channels.
                if (TypeValueStorageHelper.Get(Storage, isReturnFlowAllowedProperty))
                {
                    foreach (var p in Params.returnFlowParams)
                    {
                        yield return p;
                    }
                }

                // Codes 7, 6, 8, 9 and 10 add channels; any other code adds none. For example,
                // code 10 adds return mass and volume followed by lost-water mass and volume,
                // while code 7 adds energies E1 and E2 before return mass and volume.
                switch (EnergyCalculationFormula)
                {
                    case 7:
                        {
                            yield return Params.energyE1;
                            yield return Params.energyE2;
                            yield return Params.weightM2;
                            yield return Params.volumeM2;
                        }
                        break;
                    case 6:
                    case 8:
                        {
                            yield return Params.weightM2;
                            yield return Params.volumeM2;
                        }
                        break;
                    case 9:
                        {
                            yield return Params.weightM3;
                            yield return Params.volumeM3;
                        }
                        break;
                    case 10:
                        {
                            yield return Params.weightM2;
                            yield return Params.volumeM2;
                            yield return Params.weightM3;
                            yield return Params.volumeM3;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Base factories come first. A water meter gets no energy console. Other accounting types
        /// get the read-only console when software is below 55 or the type is Flowmeter2, and the
        /// edit console otherwise: software 60 with Flowmeter3 gets the edit console.
        /// </summary>
        public override IEnumerable<IInteractionFactory> Factories
        {
            get
            {
                foreach (var factory in base.Factories)
                {
                    yield return factory;
                }

                if (EnergyAccountingType != EnergyAccountingType.WaterMeter)
                {
                    if (Version.Software < 55)
                    {
                        yield return energyCalculationsInfoFactory;
                    }
                    else if (EnergyAccountingType == EnergyAccountingType.Flowmeter2)
                    {
                        yield return energyCalculationsInfoFactory;
                    }
                    else
                    {
                        yield return energyCalculationsEditFactory;
                    }
                }
            }
        }

        /// <summary>
        /// Routes the base class's driver request to the typed HouseUltrasonicHeatMeterDriver so
        /// base code talks to the same driver type as this class.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            return CreateDriver();
        }

        /// <summary>
        /// Public so the edit console can create the typed driver inside its privileged processing.
        /// </summary>
        public HouseUltrasonicHeatMeterDriver CreateDriver()
        {
            return this.CreateDriver<HouseUltrasonicHeatMeterDriver>();
        }

        /// <summary>
        /// Copies the incoming channels into a new list before adding, so the caller's sequence is
        /// left as it is. All thirteen channels from Params are appended, whatever the formula code
        /// or the sensor and return-flow flags.
        /// </summary>
        protected override IEnumerable<ParamKindInfo> GetArchiveChannels(IEnumerable<PulsarDeviceModel.ChannelParamDataInfo> archivableChannels)
        {
            var channels = new List<PulsarDeviceModel.ChannelParamDataInfo>(archivableChannels);
            channels.AddRange(Params.ArchivableChannels);
            return base.GetArchiveChannels(channels);
        }

        /// <summary>
        /// Extends the base event list with this family's error events; the third argument of each
        /// is the bit number, and those numbers match keys of ErrorMap. ErrorMap also names bits 20
        /// to 23, 26 and 27, which have no event entry here.
        /// </summary>
        protected override List<EventModel> GetEvents()
        {
            var events = base.GetEvents();
            events.AddRange(new List<EventModel>
            {
                EventModel.CreateError("Прибор", "Батарея питания разрядилась", 0, CategoryKind.Alarm, null, null),
                EventModel.CreateError("Прибор", "Ошибка чтения/записи EEPROM", 1, CategoryKind.Alarm, null, null),
                EventModel.CreateError("Прибор", "Сброс ОЗУ", 2, CategoryKind.Alarm, null, null),
                EventModel.CreateError("Прибор", "Неисправность часового кварца", 3, CategoryKind.Alarm, null, null),
                EventModel.CreateError("Радиоканал", "Неисправность RF трансивера", 4, CategoryKind.Alarm, null, null),
                EventModel.CreateError("Датчики", "Подающий термометр", 5, CategoryKind.Alarm, "Неисправность термометра в подающем трубопроводе", null),
                EventModel.CreateError("Датчики", "Обратный термометр", 6, CategoryKind.Alarm, "Неисправность термометра в обратном трубопроводе", null),
                EventModel.CreateError("Датчики", "Перепад температур", 7, CategoryKind.Warning, "Температура подачи меньше температуры обратки", null),
                EventModel.CreateError("Расходомер", "Реверсивный поток воды", 8, CategoryKind.Warning, null, null),
                EventModel.CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 9, CategoryKind.Warning, null, null),
                EventModel.CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 10, CategoryKind.Warning, "Измерение расхода невозможно из-за помех в акустическом канале", null),
                EventModel.CreateError("Расходомер", "Низкий расход", 16, CategoryKind.Warning, null, null),
                EventModel.CreateError("Расходомер", "Высокий расход", 17, CategoryKind.Warning, null, null),
                EventModel.CreateError("Датчики", "Договорной перепад температур", 18, CategoryKind.Warning, null, null),
                EventModel.CreateError("Датчики", "Ошибка датчиков давления", 19, CategoryKind.Alarm, null, null),
                EventModel.CreateError("Датчики", "Нет воды", 24, CategoryKind.Warning, null, null),
                EventModel.CreateError("Прибор", "Аппаратный сбой", 25, CategoryKind.Alarm, null, null)
            });
            // Returns the same list the base produced, now with seventeen more entries at its end.
            return events;
        }

        /// <summary>
        /// Hides the base Params class, so Params.X inside this model refers to the fields below.
        /// Its static constructor runs once, before the first use of any of its static members.
        /// </summary>
        protected new class Params : HeatMeterModel.Params
        {


            /// <summary>
            /// Holds the supply and return pressure parameters, filled only by the static
            /// constructor. ParamSet yields them in that order when the pressure-sensor flag is
            /// set.
            /// </summary>
            internal static readonly List<ParamKindInfo> pressureParams = new List<ParamKindInfo>();
            /// <summary>
            /// Holds the return-flow volume and return-flow mass parameters, in that order, filled
            /// only by the static constructor.
            /// </summary>
            internal static readonly List<ParamKindInfo> returnFlowParams = new List<ParamKindInfo>();
            /// <summary>
            /// These fields hide base fields of the same names. Code that names the base Params
            /// type still gets the base objects, not these.
            /// </summary>
            public static new readonly ParamKindInfo errors;
            public static new readonly ParamKindInfo energy;

            public static new readonly ParamKindInfo energyE1;
            public static new readonly ParamKindInfo energyE2;
            public static new readonly ParamKindInfo weightM1;
            public static new readonly ParamKindInfo weightM2;
            public static new readonly ParamKindInfo weightM3;
            public static new readonly ParamKindInfo volumeM2;
            public static new readonly ParamKindInfo volumeM3;
            /// <summary>
            /// Every channel built in the static constructor is added here, thirteen in all.
            /// GetArchiveChannels appends the whole list for each model.
            /// </summary>
            internal static new readonly IList<PulsarDeviceModel.ChannelParamDataInfo> ArchivableChannels = new List<PulsarDeviceModel.ChannelParamDataInfo>();
            static Params()
            {
                // Error-flags channel shown through ErrorMap, so each set bit is displayed by the
                // text of its ErrorMap key. It reuses the base driver's error-flags channel info.
                var channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "6e7633e6-d77c-4f55-9e32-a4eeca68adac",
                    "Ошибки",
                    AccountValueGroup.Interval,
                    new ErrorMaskValueFormat(ErrorMap),
                    ValueUnit.Empty,
                    new ParamVisualInfo(4.2),
                    HeatMeterDriver.Channels.ErrorFlagsChannelInfo
                );
                errors = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                // Each channel is added to ArchivableChannels right after it is built, so the
                // archive list keeps the order of this constructor.
                ArchivableChannels.Add(channel);

                // Return volume m3 channel: six fractional digits and a range of 0 to 99999.9999.
                // Its parameter is volumeM2, which ParamSet yields for formula codes 6, 7, 8 and
                // 10.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "d8072a8d-350a-4c26-f199-1043f4e1dff5",
                    "Объём обратный",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.ReturnVolumeChannelInfo
                );
                // Added to the base class's shared static volumes group. The static constructor
                // runs once per process, so the channel is added to that group only once.
                HeatMeterModel.Params.VolumesGroup.AddChilds(channel);
                volumeM2 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                ArchivableChannels.Add(channel);

                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "ed76de2e-579e-4bfc-91da-dbf23a0f0e66",
                    "Объём обратного потока",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.ReturnFlowVolumeChannelInfo
                );
                HeatMeterModel.Params.VolumesGroup.AddChilds(channel);
                // Return-flow volume goes into returnFlowParams instead of a named field, so it
                // appears only through the return-flow flag.
                returnFlowParams.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));
                ArchivableChannels.Add(channel);

                // Lost-water channel with three fractional digits and unit "т". Its parameter
                // volumeM3 is yielded for formula codes 9 and 10.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "2d493881-ccf0-4bd6-c440-4b0cac5c231c",
                    "Объём потерянной воды",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 3, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    new ValueUnit("т"),
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.LostOrConsumedWaterVolumeChannelInfo
                );
                HeatMeterModel.Params.VolumesGroup.AddChilds(channel);
                volumeM3 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                ArchivableChannels.Add(channel);

                // A group local to this constructor that takes the total and the two split
                // energies as children.
                var energyGroup = new ParamGroupInfo("03bb926c-f051-4748-a73b-030bd9963807", "Энергии");

                // Total energy, range 0 to 9999.9999. ParamSet always yields it after the power
                // entry, whatever the formula code.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "053936b0-5a4b-4715-e157-527eb1eb191c",
                    "Энергия",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(9999.9999))),
                    ValueUnit.Empty,
                    new ParamVisualInfo(1.3),
                    UltrasonicHeatMeterDriver.EnergyChannelInfo
                );
                energyGroup.AddChilds(channel);
                ArchivableChannels.Add(channel);
                energy = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                // Heating energy E1, yielded only for formula code 7, together with E2.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "e551f6bc-7147-4b3c-9c43-ca7f24f7b552",
                    "Энергия отопления (E1)",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(9999.9999))),
                    ValueUnit.Empty,
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.HeatingEnergyE1ChannelInfo
                );
                energyGroup.AddChilds(channel);
                ArchivableChannels.Add(channel);
                energyE1 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);


                // Lost-water energy E2, with four fractional digits and an upper bound of
                // 99999.9999, wider than the other two energies.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "ecba8b01-593a-4362-dc85-5c21eea182a0",
                    "Энергия потерянной воды (E2)",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 4, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    ValueUnit.Empty,
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.LostOrConsumedWaterEnergyChannelInfo
                );
                energyGroup.AddChilds(channel);
                ArchivableChannels.Add(channel);
                energyE2 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);

                // Group local to this constructor that takes the four mass channels.
                var massGroup = new ParamGroupInfo("c3d727f3-ae56-46b5-c8a2-257a14d2fd43", "Массы");

                // Forward mass m1, yielded after the power entry for every formula code.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "8b9a1458-0784-470f-a803-85658f66f750",
                    "Масса прямая (m1)",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    new ValueUnit("т"),
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.InputWeightChannelInfo
                );
                massGroup.AddChilds(channel);
                weightM1 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                ArchivableChannels.Add(channel);

                // Return mass m2, yielded for formula codes 6, 7, 8 and 10.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "07cbf5f4-9de8-40b9-d452-e3907fecceb6",
                    "Масса обратная (m2)",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    new ValueUnit("т"),
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.ReturnWeightChannelInfo
                );
                massGroup.AddChilds(channel);
                weightM2 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                ArchivableChannels.Add(channel);

                // Lost-water mass m3, three fractional digits, yielded for formula codes 9 and 10.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "bae8811d-f357-4754-98aa-962c9141dcd1",
                    "Масса потерянной воды (m3)",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 3, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    new ValueUnit("т"),
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.LostOrConsumedWaterWeightChannelInfo
                );
                massGroup.AddChilds(channel);
                weightM3 = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                ArchivableChannels.Add(channel);

                // Return-flow mass, the second entry of returnFlowParams, so it follows
                // return-flow volume in ParamSet.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "170df195-4774-478a-aa68-3d4dd7759ae4",
                    "Масса обратного потока",
                    AccountValueGroup.Integral,
                    new RealValueFormat(fractionRank: 6, range: new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.9999))),
                    new ValueUnit("т"),
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.ReturnFlowWeightChannelInfo
                );
                massGroup.AddChilds(channel);
                returnFlowParams.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));
                ArchivableChannels.Add(channel);

                // Group local to this constructor that takes the two instant pressure channels.
                var pressureGroup = new ParamGroupInfo("6ebfa2b5-4561-4386-ec85-f19c40afeb3e", "Давления");

                // Supply pressure is an instant value with a default real format and no unit; its
                // parameter is the first entry of pressureParams.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "141af146-489f-4e02-e4ca-9fba296fe183",
                    "Давление подачи",
                    AccountValueGroup.Instant,
                    new RealValueFormat(),
                    ValueUnit.Empty,
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.InputPipePressureChannelInfo
                );
                pressureGroup.AddChilds(channel);
                pressureParams.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));
                ArchivableChannels.Add(channel);

                // Return pressure is the second entry of pressureParams, so ParamSet always yields
                // it after supply pressure.
                channel = new PulsarDeviceModel.ChannelParamDataInfo(
                    "e38a0d7e-73db-4d6e-984f-2500b2cb2d8e",
                    "Давление обратки",
                    AccountValueGroup.Instant,
                    new RealValueFormat(),
                    ValueUnit.Empty,
                    new ParamVisualInfo(2),
                    HouseUltrasonicHeatMeterDriver.ReturnPipePressureChannelInfo
                );
                pressureGroup.AddChilds(channel);
                pressureParams.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));
                ArchivableChannels.Add(channel);
            }
        }

        /// <summary>
        /// Maps error bit numbers to display texts for the error-flags channel. Keys cover bits 0
        /// to 10 and 16 to 27; bits 11 to 15 have no entry.
        /// </summary>
        public static Dictionary<byte, string> ErrorMap { get; } = new Dictionary<byte, string>
        {
            { 0, "батарея питания разрядилась" },
            { 1, "ошибка чтения/записи EEPROM" },
            { 2, "произошел сброс даты, времени, всех значений счетчиков" },
            { 3, "неисправность часового кварца" },
            { 4, "неисправность RF трансивера" },
            { 5, "неисправность термометра в подающем трубопроводе" },
            { 6, "неисправность термометра в обратном трубопроводе" },
            { 7, "температура подачи меньше температуры обратки" },
            { 8, "реверсивный поток воды" },
            { 9, "высокий уровень акустического шума" },
            { 10, "низкий уровень ультразвука" },
            { 16, "расход ниже заданного порога" },
            { 17, "расход выше заданного порога" },
            { 18, "перепад температур меньше настраиваемого порога" },
            { 19, "ошибка датчиков давления" },
            { 20, "ошибка баланса масс" },
            { 21, "ошибка баланса энергий" },
            { 22, "низкий расход расходомера 2" },
            { 23, "высокий расход расходомера 2" },
            { 24, "отсутствует вода в трубопроводе" },
            { 25, "аппаратный сбой" },
            { 26, "низкий расход расходомера 3" },
            { 27, "высокий расход расходомера 3" }
        };


        /// <summary>
        /// Read-only energy console. It copies everything it shows from the model's Storage once,
        /// in its constructor, so values saved later show only in a console built afterwards.
        /// </summary>
        public sealed class EnergyCalculationsInfoConsole : InteractionConsole
        {

            private readonly HouseUltrasonicEnergyCalculationsInfoViewModel viewModel;

            private readonly HouseUltrasonicEnergyCalculationsInfoView view;

            /// <summary>
            /// The view built at the end of the constructor, returned as the console's content.
            /// </summary>
            public override object Content => view;
            /// <summary>
            /// Throws ArgumentNullException before reading anything when no model is given.
            /// </summary>
            public EnergyCalculationsInfoConsole(IInteractionFactory sourceFactory, HouseUltrasonicHeatMeterModel deviceModel) : base(sourceFactory, new IconicHeader("Параметры учета энергии", "Device.Pulsar.HeatCalc.Basic"))
            {
                if (deviceModel == null)
                {
                    throw new System.ArgumentNullException(nameof(deviceModel));
                }
                this.viewModel = new HouseUltrasonicEnergyCalculationsInfoViewModel();

                // Season starts use the current year with the stored month and day. A month
                // outside 1 to 12, or a day the month does not have, makes the DateTime
                // constructor throw, and the console is not built.
                var summerStart = new DateTime(DateTime.Now.Year, TypeValueStorageHelper.Get(deviceModel.Storage, monthSwitchToSummerModeProperty), TypeValueStorageHelper.Get(deviceModel.Storage, daySwitchToSummerModeProperty));
                var winterStart = new DateTime(DateTime.Now.Year, TypeValueStorageHelper.Get(deviceModel.Storage, monthSwitchToWinterModeProperty), TypeValueStorageHelper.Get(deviceModel.Storage, daySwitchToWinterModeProperty));
                bool isSummer;
                // When summer starts earlier in the year, summer covers the half-open span from
                // its start up to the winter start. With starts on 1 May and 1 October, 10 June
                // counts as summer and 1 October does not.
                if (summerStart < winterStart)
                {
                    isSummer = (summerStart <= DateTime.Now.Date) && (DateTime.Now.Date < winterStart);
                }
                else
                {
                    isSummer = (winterStart <= DateTime.Now.Date) && (DateTime.Now.Date < summerStart);
                }

                // The summer block takes its stored temperature, its start date and the computed
                // flag; the winter block gets the opposite flag, so exactly one season is marked
                // active.
                this.viewModel.SummerMode = new HouseUltrasonicEnergyCalculationsInfoViewModel.SeasonModeModel(
                    TypeValueStorageHelper.Get(deviceModel.Storage, coldWaterTemperatureInSummerProperty),
                    summerStart,
                    isSummer);

                this.viewModel.WinterMode = new HouseUltrasonicEnergyCalculationsInfoViewModel.SeasonModeModel(
                    TypeValueStorageHelper.Get(deviceModel.Storage, coldWaterTemperatureInWinterProperty),
                    winterStart,
                    !isSummer);

                // Read once and used below to decide how many flow meters the console lists.
                var energyAccountingType = deviceModel.EnergyAccountingType;

                // The first meter is always listed with limits 1. A Flowmeter2 type stops there. A
                // Flowmeter3 type adds the second meter with limits 2. Every other type adds a
                // third meter with limits 3 as well.
                viewModel.ConsumptionMeters = new List<HouseUltrasonicEnergyCalculationsInfoViewModel.ConsumptionMeterModel>
                {
                    new HouseUltrasonicEnergyCalculationsInfoViewModel.ConsumptionMeterModel(
                        "Расходомер-вычислитель",
                        TypeValueStorageHelper.Get(deviceModel.Storage, minConsumption1Property),
                        TypeValueStorageHelper.Get(deviceModel.Storage, maxConsumption1Property))
                };
                if (energyAccountingType != EnergyAccountingType.Flowmeter2)
                {
                    viewModel.ConsumptionMeters.Add(new HouseUltrasonicEnergyCalculationsInfoViewModel.ConsumptionMeterModel(
                        "Расходомер №1",
                        TypeValueStorageHelper.Get(deviceModel.Storage, minConsumption2Property),
                        TypeValueStorageHelper.Get(deviceModel.Storage, maxConsumption2Property)));
                    if (energyAccountingType != EnergyAccountingType.Flowmeter3)
                    {
                        viewModel.ConsumptionMeters.Add(new HouseUltrasonicEnergyCalculationsInfoViewModel.ConsumptionMeterModel(
                            "Расходомер №2",
                            TypeValueStorageHelper.Get(deviceModel.Storage, minConsumption3Property),
                            TypeValueStorageHelper.Get(deviceModel.Storage, maxConsumption3Property)));
                    }
                }

                // Both control methods are looked up by their stored number in the view model's
                // dictionaries; a number without an entry makes the indexer throw
                // KeyNotFoundException.
                viewModel.LocalizatedMassControl = viewModel.localizatedMassControlDictionary[TypeValueStorageHelper.Get(deviceModel.Storage, massControlMethodProperty)];
                viewModel.LocalizatedEnergyControl = viewModel.localizatedEnergyControlDictionary[TypeValueStorageHelper.Get(deviceModel.Storage, energyControlMethodProperty)];

                viewModel.MaxUnbalanceForMassControl = TypeValueStorageHelper.Get(deviceModel.Storage, maxUnbalanceForMassControlProperty);

                // Chooses the formula picture from the stored code. Codes 2 and 4 also depend on
                // where the meter is installed, and code 4 first on whether the return thermometer
                // is virtual. Codes 0, 1, 3 and any code above 10 leave the key unset.
                switch (deviceModel.EnergyCalculationFormula)
                {
                    case 2:
                        if (TypeValueStorageHelper.Get(deviceModel.Storage, isInstallOnReturnPipeProperty))
                        {
                            viewModel.FormulaResourceKey = "_0404_ReturnTermNoVirtual_InstallOnReturnPipe";
                        }
                        else
                        {
                            viewModel.FormulaResourceKey = "_0404_ReturnTermNoVirtual_InstallOnInputPipe";
                        }
                        break;
                    case 4:
                        if (TypeValueStorageHelper.Get(deviceModel.Storage, outputThermometerIsVirtualProperty))
                        {
                            viewModel.FormulaResourceKey = "_0404_ReturnTermIsVirtual";
                        }
                        else if (TypeValueStorageHelper.Get(deviceModel.Storage, isInstallOnReturnPipeProperty))
                        {
                            viewModel.FormulaResourceKey = "_0404_ReturnTermNoVirtual_InstallOnReturnPipe";
                        }
                        else
                        {
                            viewModel.FormulaResourceKey = "_0404_ReturnTermNoVirtual_InstallOnInputPipe";
                        }
                        break;
                    case 5:
                        viewModel.FormulaResourceKey = "_0505";
                        break;
                    case 6:
                        viewModel.FormulaResourceKey = "_0506";
                        break;
                    case 7:
                        viewModel.FormulaResourceKey = "_0507";
                        break;
                    case 8:
                        viewModel.FormulaResourceKey = "_0508";
                        break;
                    case 9:
                        viewModel.FormulaResourceKey = "_0609";
                        break;
                    case 10:
                        viewModel.FormulaResourceKey = "_0610";
                        break;
                }
                // The view is created last, after every view-model field has its value, and binds
                // to the view model through DataContext.
                this.view = new HouseUltrasonicEnergyCalculationsInfoView { DataContext = this.viewModel };

            }
        }


        /// <summary>
        /// Editable energy console. It writes the chosen formula, control methods, error mask and
        /// season settings to the device in ten steps, then updates Storage for each step that
        /// completed.
        /// </summary>
        public sealed class EnergyCalculationsEditConsole : InteractionConsole
        {

            private readonly HouseUltrasonicEnergyCalculationsEditViewModel viewModel;

            private readonly HouseUltrasonicEnergyCalculationsEditView view;

            public override object Content => view;

            /// <summary>
            /// Sets up the save command first. It then loads seasons, the active error list and the
            /// formula entries from Storage, and builds the view last.
            /// </summary>
            public EnergyCalculationsEditConsole(IInteractionFactory sourceFactory, HouseUltrasonicHeatMeterModel deviceModel) : base(sourceFactory, new IconicHeader("Параметры учета энергии", "Device.Pulsar.HeatCalc.Basic"))
            {
                viewModel = new HouseUltrasonicEnergyCalculationsEditViewModel();

                // Save runs in three stages: it resets the error flags, writes the ten values to
                // the device, then checks WriteProgress step by step. It stores a value only when
                // its step completed, and shows an error for each step that did not.
                viewModel.SaveChangesCommand.DoAsync = async () =>
                {
                    viewModel.IsWriteFormulaError = false;
                    viewModel.IsWriteMassControlError = false;
                    viewModel.IsWriteEnergyControlError = false;
                    viewModel.IsWriteErrorMaskError = false;
                    viewModel.IsWriteSeasonConfigError = false;

                    // WriteProgress counts completed writes. It starts at zero here and rises by
                    // one after each write returns, so the checks below read it as the number of
                    // steps that finished.
                    viewModel.WriteProgress.Progress = 0;
                    // The active formula is taken once, so the formula, control methods and error
                    // selection all come from the same entry, even if the selection changes during
                    // the save.
                    var formula = viewModel.ActiveFormula;

                    // ORs one bit per selected error: errors with driver bit indices 0 and 7 give
                    // 1 | 128 = 129. No selection gives 0, the seed of Aggregate.
                    var errorMask = formula.SupportedErrors
                    .Where(e => e.IsSelected)
                    .Select(e => 1U << e.DriverBitIndex)
                    .Aggregate(0U, (r, m) => r |= m);

                    // Month number is the position of the chosen name in Months plus one: the
                    // third name gives 3. A name that is not in the array gives IndexOf -1, and so
                    // 0.
                    var summerActivationMonth = (byte)(Array.IndexOf(HouseUltrasonicEnergyCalculationsEditViewModel.SeasonModeInfo.Months, viewModel.SummerSeason.ActivationMonth) + 1);
                    var winterActivationMonth = (byte)(Array.IndexOf(HouseUltrasonicEnergyCalculationsEditViewModel.SeasonModeInfo.Months, viewModel.WinterSeason.ActivationMonth) + 1);

                    // All ten writes run inside one connection task and one privileged processing
                    // block, in a fixed order. A write that throws stops the writes after it, and
                    // WriteProgress keeps the count reached so far.
                    await deviceModel.CreateConnectionTask(() =>
                    deviceModel.DriverProcessingPrivileged(() =>
                {
                    // A fresh typed driver is created inside the privileged block, and every write
                    // below goes through it.
                    var driver = deviceModel.CreateDriver();

                    viewModel.WriteStatus = "Запись формулы (1/10)";
                    Log.Message("Запись параметра формула расчета энергии устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        // The formula's driver value is converted to byte for the device. The same
                        // value, as uint, goes into Storage if this step completes.
                        driver.NetEnergyCalculationFormula = (byte)formula.DriverValue;
                    });

                    Log.Message("Успешно записан параметр формула расчета энергии", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись контроля масс (2/10)";
                    Log.Message("Запись параметра метод контроля масс устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        // Mass and energy control methods are taken from the active formula entry,
                        // not from separate view-model fields, so they follow the chosen formula.
                        driver.NetMassControlMethod = (byte)formula.ActiveMassControlMethod.DriverValue;
                    });

                    Log.Message("Успешно записан параметр метод контроля масс", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;


                    viewModel.WriteStatus = "Запись контроля энергии(3/10)";
                    Log.Message("Запись параметра метод контроля энергии устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        driver.NetEnergyControlMethod = (byte)formula.ActiveEnergyControlMethod.DriverValue;
                    });


                    Log.Message("Успешно записан параметр метод энергии масс", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись маски ошибок (4/10)";
                    Log.Message("Запись параметра маска наработки с ошибками устройства {0}", LoggerLevel.Info, deviceModel);
                    // The mask goes through the HeatMeterDriver cast, the same member that
                    // identification read it from.
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        ((HeatMeterDriver)driver).NetWorkingWithErrorsMask = errorMask;
                    });

                    Log.Message("Успешно записан параметр маска наработки с ошибками", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись летней температуры (5/10)";
                    Log.Message("Запись параметра подстановочная температура холодной воды летом устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        // The season temperatures are narrowed to float for the device, while
                        // Storage later receives the view model's value as it is.
                        driver.NetColdWaterTemperatureInSummer = (float)viewModel.SummerSeason.SubstitutionTemperature;
                    });


                    Log.Message("Успешно записан параметр подстановочная температура холодной воды летом", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись месяца активации летнего режима (6/10)";
                    Log.Message("Запись параметра переход на лето - месяц устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        // Writes the month number computed before the connection started, not a
                        // value read again from the view model.
                        driver.NetMonthSwitchToSummerMode = summerActivationMonth;
                    });


                    Log.Message("Успешно записан параметр переход на лето - месяц", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись дня активации летнего режима (7/10)";
                    Log.Message("Запись параметра переход на лето - день устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        // The activation day is converted to byte; the same day goes to Storage,
                        // unconverted, if this step completes.
                        driver.NetDaySwitchToSummerMode = (byte)viewModel.SummerSeason.ActivationDay;
                    });


                    Log.Message("Успешно записан параметр переход на лето - день", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись зимней температуры (8/10)";
                    Log.Message("Запись параметра подстановочная температура холодной воды зимой устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        driver.NetColdWaterTemperatureInWinter = (float)viewModel.WinterSeason.SubstitutionTemperature;
                    });


                    Log.Message("Успешно записан параметр подстановочная температура холодной воды зимой", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись месяца активации зимнего режима (9/10)";
                    Log.Message("Запись параметра переход на зиму - месяц устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        driver.NetMonthSwitchToWinterMode = winterActivationMonth;
                    });


                    Log.Message("Успешно записан параметр переход на зиму - месяц", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;

                    viewModel.WriteStatus = "Запись дня активации зимнего режима (10/10)";
                    Log.Message("Запись параметра переход на зиму - день устройства {0}", LoggerLevel.Info, deviceModel);
                    deviceModel.DriverProcessingPrivileged(() =>
                    {
                        driver.NetDaySwitchToWinterMode = (byte)viewModel.WinterSeason.ActivationDay;
                    });


                    Log.Message("Успешно записан параметр переход на зиму - день", LoggerLevel.Success);
                    viewModel.WriteProgress.Progress++;
                }));

                    // Only a full run of ten writes blinks the success text: three cycles of 500
                    // ms blank and 500 ms text, then 500 ms blank, about 3.5 seconds in all.
                    if (viewModel.WriteProgress.Progress == 10)
                    {
                        for (var i = 0; i < 3; i++)
                        {
                            viewModel.WriteStatus = "";
                            await Task.Delay(500);
                            viewModel.WriteStatus = "Успешно!";
                            await Task.Delay(500);
                        }
                        viewModel.WriteStatus = "";
                        await Task.Delay(500);
                    }

                    // Each check tests whether its step completed. If the run stopped with
                    // progress 3, the formula and both control methods go to Storage, while the
                    // mask and the six season steps each show an error and keep their old stored
                    // value.
                    if (viewModel.WriteProgress.Progress < 1)
                    {
                        viewModel.IsWriteFormulaError = true;
                        await Error("формулы");
                    }
                    else
                    {
                        // Saving the formula code into Storage changes what ParamSet yields and
                        // which entry consoles opened later show.
                        TypeValueStorageHelper.Set(deviceModel.Storage, energyCalculationFormulaProperty, (uint)formula.DriverValue);
                    }

                    if (viewModel.WriteProgress.Progress < 2)
                    {
                        viewModel.IsWriteMassControlError = true;
                        await Error("контроля масс");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, massControlMethodProperty, (uint)formula.ActiveMassControlMethod.DriverValue);
                    }

                    if (viewModel.WriteProgress.Progress < 3)
                    {
                        viewModel.IsWriteEnergyControlError = true;
                        await Error("контроля энергии");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, energyControlMethodProperty, (uint)formula.ActiveEnergyControlMethod.DriverValue);
                    }

                    if (viewModel.WriteProgress.Progress < 4)
                    {
                        viewModel.IsWriteErrorMaskError = true;
                        await Error("маски ошибок");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, workingWithErrorsMaskProperty, errorMask);
                    }

                    // All six season steps share one error flag, so a failure at any of them marks
                    // the whole season block.
                    if (viewModel.WriteProgress.Progress < 5)
                    {
                        viewModel.IsWriteSeasonConfigError = true;
                        await Error("температуры летом");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, coldWaterTemperatureInSummerProperty, viewModel.SummerSeason.SubstitutionTemperature);
                    }

                    if (viewModel.WriteProgress.Progress < 6)
                    {
                        viewModel.IsWriteSeasonConfigError = true;
                        await Error("месяца перехода на лето");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, monthSwitchToSummerModeProperty, (int)summerActivationMonth);
                    }

                    if (viewModel.WriteProgress.Progress < 7)
                    {
                        viewModel.IsWriteSeasonConfigError = true;
                        await Error("дня перехода на лето");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, daySwitchToSummerModeProperty, viewModel.SummerSeason.ActivationDay);
                    }
                    if (viewModel.WriteProgress.Progress < 8)
                    {
                        await Error("температуры зимой");
                        viewModel.IsWriteSeasonConfigError = true;
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, coldWaterTemperatureInWinterProperty, viewModel.WinterSeason.SubstitutionTemperature);
                    }

                    if (viewModel.WriteProgress.Progress < 9)
                    {
                        viewModel.IsWriteSeasonConfigError = true;
                        await Error("месяца перехода на зиму");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, monthSwitchToWinterModeProperty, (int)winterActivationMonth);
                    }

                    if (viewModel.WriteProgress.Progress < 10)
                    {
                        viewModel.IsWriteSeasonConfigError = true;
                        await Error("дня перехода на зиму");
                    }
                    else
                    {
                        TypeValueStorageHelper.Set(deviceModel.Storage, daySwitchToWinterModeProperty, viewModel.WinterSeason.ActivationDay);
                    }

                    // Progress goes back to zero only after every check has read it, ready for the
                    // next save.
                    viewModel.WriteProgress.Progress = 0;

                    // Shows the error text for one second, then clears it. Each failed step awaits
                    // this in turn, so seven failures take about seven seconds.
                    async Task Error(string param)
                    {
                        viewModel.WriteStatus = $"Ошибка записи {param}";
                        await Task.Delay(1000);
                        viewModel.WriteStatus = "";
                    }
                    // Puts the button text back once all checks and messages are done.
                    viewModel.WriteStatus = "Сохранить";
                    AsyncCommandHelper.AsyncFinalize(viewModel.SaveChangesCommand);
                };




                // Same season calculation as in the read-only console, with the same DateTime
                // limits on the stored month and day.
                var summerStart = new DateTime(DateTime.Now.Year, TypeValueStorageHelper.Get(deviceModel.Storage, monthSwitchToSummerModeProperty), TypeValueStorageHelper.Get(deviceModel.Storage, daySwitchToSummerModeProperty));
                var winterStart = new DateTime(DateTime.Now.Year, TypeValueStorageHelper.Get(deviceModel.Storage, monthSwitchToWinterModeProperty), TypeValueStorageHelper.Get(deviceModel.Storage, daySwitchToWinterModeProperty));

                bool isSummer;
                if (summerStart < winterStart)
                {
                    isSummer = (summerStart <= DateTime.Now.Date) && (DateTime.Now.Date < winterStart);
                }
                else
                {
                    isSummer = (winterStart <= DateTime.Now.Date) && (DateTime.Now.Date < summerStart);
                }
                // Month 1 to 12 maps to Months index 0 to 11. The save reverses this with IndexOf
                // plus one, so an unchanged month is written back as the same number.
                viewModel.SummerSeason = new HouseUltrasonicEnergyCalculationsEditViewModel.SeasonModeInfo(
                    TypeValueStorageHelper.Get(deviceModel.Storage, coldWaterTemperatureInSummerProperty),
                    HouseUltrasonicEnergyCalculationsEditViewModel.SeasonModeInfo.Months[summerStart.Month - 1],
                    summerStart.Day,
                    isSummer);

                viewModel.WinterSeason = new HouseUltrasonicEnergyCalculationsEditViewModel.SeasonModeInfo(
                    TypeValueStorageHelper.Get(deviceModel.Storage, coldWaterTemperatureInWinterProperty),
                    HouseUltrasonicEnergyCalculationsEditViewModel.SeasonModeInfo.Months[winterStart.Month - 1],
                    winterStart.Day,
                    !isSummer);

                // Lists the system errors whose key bit is set in the stored mask: a mask of 33
                // selects the entries with keys 0 and 5.
                viewModel.ActualErrors = HouseUltrasonicEnergyCalculationsEditViewModel.EnergyFormulaInfo.SystemErrorDictionary
                .Where(e => (TypeValueStorageHelper.Get(deviceModel.Storage, workingWithErrorsMaskProperty) & (1 << e.Key)) != 0)
                .Select(e => e.Value)
                .ToList();

                // After these assignments, entries 0 to 5 are selected, with their first error
                // cleared and their second selected; entry 1 also clears errors 2 to 16. For the
                // active formula, the loop at the end replaces these error choices with the stored
                // mask.
                viewModel.CalculationFormulas[0].IsSelected = true;
                viewModel.CalculationFormulas[0].SupportedErrors[0].IsSelected = true;
                viewModel.CalculationFormulas[0].SupportedErrors[0].IsSelected = false;
                viewModel.CalculationFormulas[0].SupportedErrors[1].IsSelected = true;

                viewModel.CalculationFormulas[1].IsSelected = true;
                viewModel.CalculationFormulas[1].SupportedErrors[0].IsSelected = true;
                viewModel.CalculationFormulas[1].SupportedErrors[0].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[1].IsSelected = true;
                viewModel.CalculationFormulas[1].SupportedErrors[2].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[2].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[3].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[4].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[5].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[6].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[7].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[8].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[9].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[10].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[11].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[12].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[13].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[14].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[15].IsSelected = false;
                viewModel.CalculationFormulas[1].SupportedErrors[16].IsSelected = false;

                viewModel.CalculationFormulas[2].IsSelected = true;
                viewModel.CalculationFormulas[2].SupportedErrors[0].IsSelected = true;
                viewModel.CalculationFormulas[2].SupportedErrors[0].IsSelected = false;
                viewModel.CalculationFormulas[2].SupportedErrors[1].IsSelected = true;

                viewModel.CalculationFormulas[3].IsSelected = true;
                viewModel.CalculationFormulas[3].SupportedErrors[0].IsSelected = true;
                viewModel.CalculationFormulas[3].SupportedErrors[0].IsSelected = false;
                viewModel.CalculationFormulas[3].SupportedErrors[1].IsSelected = true;

                viewModel.CalculationFormulas[4].IsSelected = true;
                viewModel.CalculationFormulas[4].SupportedErrors[0].IsSelected = true;
                viewModel.CalculationFormulas[4].SupportedErrors[0].IsSelected = false;
                viewModel.CalculationFormulas[4].SupportedErrors[1].IsSelected = true;

                viewModel.CalculationFormulas[5].IsSelected = true;
                viewModel.CalculationFormulas[5].SupportedErrors[0].IsSelected = true;
                viewModel.CalculationFormulas[5].SupportedErrors[0].IsSelected = false;
                viewModel.CalculationFormulas[5].SupportedErrors[1].IsSelected = true;

                // The removal comes after the selections above, so the indices used for entry 2
                // refer to its list before the third error is taken out; later errors shift down
                // by one.
                viewModel.CalculationFormulas[2].SupportedErrors.RemoveAt(2);


                // Codes 0, 2 and 4 map to entries 0, 1 and 2 and are read-only; codes 5 to 10 map
                // to entries 3 to 8. Any other code leaves ActiveFormula unchanged, and the block
                // below runs only when it is not null.
                switch (deviceModel.EnergyCalculationFormula)
                {
                    case 0:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[0];
                        viewModel.ActiveFormula.IsReadOnly = true;
                        viewModel.SelectedFormulaIndex = 0;
                        break;
                    case 2:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[1];
                        if (TypeValueStorageHelper.Get(deviceModel.Storage, isInstallOnReturnPipeProperty))
                        {
                            // The description depends on whether the meter is stored as installed
                            // on the return pipe.
                            viewModel.FormulaDescription = HouseUltrasonicEnergyCalculationsEditViewModel.EnergyFormulaInfo.Descriptions.Base.InstallOnReturnPipe;
                        }
                        else
                        {
                            viewModel.FormulaDescription = HouseUltrasonicEnergyCalculationsEditViewModel.EnergyFormulaInfo.Descriptions.Base.InstallOnInputPipe;
                        }
                        viewModel.ActiveFormula.IsReadOnly = true;
                        viewModel.SelectedFormulaIndex = 1;
                        break;
                    case 4:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[2];
                        // For code 4, a virtual return thermometer takes precedence; only without
                        // it does the pipe placement choose the description.
                        if (TypeValueStorageHelper.Get(deviceModel.Storage, outputThermometerIsVirtualProperty))
                        {
                            viewModel.FormulaDescription = HouseUltrasonicEnergyCalculationsEditViewModel.EnergyFormulaInfo.Descriptions.Formula5.VirutalSensor;
                        }
                        else if (TypeValueStorageHelper.Get(deviceModel.Storage, isInstallOnReturnPipeProperty))
                        {
                            viewModel.FormulaDescription = HouseUltrasonicEnergyCalculationsEditViewModel.EnergyFormulaInfo.Descriptions.Base.InstallOnReturnPipe;
                        }
                        else
                        {
                            viewModel.FormulaDescription = HouseUltrasonicEnergyCalculationsEditViewModel.EnergyFormulaInfo.Descriptions.Base.InstallOnInputPipe;
                        }
                        viewModel.ActiveFormula.IsReadOnly = true;
                        viewModel.SelectedFormulaIndex = 0;
                        break;
                    case 5:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[3];
                        break;
                    case 6:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[4];
                        break;
                    case 7:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[5];
                        break;
                    case 8:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[6];
                        break;
                    case 9:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[7];
                        break;
                    case 10:
                        viewModel.ActiveFormula = viewModel.CalculationFormulas[8];
                        break;
                }

                // The formula shown starts from the control methods and the error mask the device
                // holds, so a save keeps what the user didn't change.
                if (viewModel.ActiveFormula != null)
                {
                    var formula = viewModel.ActiveFormula;
                    var errorMask = TypeValueStorageHelper.Get(deviceModel.Storage, workingWithErrorsMaskProperty);
                    // First throws InvalidOperationException when no method in the formula's list
                    // has the stored number, so every stored control method must be offered by the
                    // active formula.
                    formula.ActiveMassControlMethod = formula.MassControlMethods.First(m => m.DriverValue == TypeValueStorageHelper.Get(deviceModel.Storage, massControlMethodProperty));
                    formula.ActiveEnergyControlMethod = formula.EnergyControlMethods.First(m => m.DriverValue == TypeValueStorageHelper.Get(deviceModel.Storage, energyControlMethodProperty));
                    // Uses the same DriverBitIndex as the save, so an unchanged selection
                    // round-trips: a stored mask of 129 selects the errors with indices 0 and 7.
                    foreach (var error in formula.SupportedErrors)
                        error.IsSelected = (errorMask & (1U << error.DriverBitIndex)) != 0;
                }

                // Built last, so the view binds to a view model that already holds the seasons,
                // errors and active formula.
                view = new HouseUltrasonicEnergyCalculationsEditView { DataContext = viewModel };

            }
        }


        #endregion
    }
}
