/*
 * Describes a smart membrane gas meter on top of GasMeterModelBase. A factory info node recognizes
 * the device and builds the model, and the model gives the base class its driver, extra
 * parameters, journal events and bit masks. Identification first checks the product number in the
 * version info. It then reads the serial number, address, flow lower limit and passport version
 * through the smart driver into the property scope. Parameter descriptors live in a nested static
 * class that is built on first use from the static change-setting masks declared further down, so
 * those masks must be ready first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter
{
    public class GasMeterSmartModel : GasMeterModelBase
    {
        /// <summary>
        /// Registered descriptor for this model; its child properties are the ones filled in during
        /// identification: serial number, meter size and passport version.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
            "b119bfd5-b0dd-4abb-ab15-5bf4577c1c12",
            serialNumberProperty, meterSizeProperty, versionInPassportProperty);

        /// <summary>
        /// Factory node that both creates the model and identifies it; it identifies whole devices
        /// only, never single properties.
        /// </summary>
        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs)
                : base(name, childs)
            { }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new GasMeterSmartModel(storage);
            }

            IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // Identification needs the version property read beforehand; when it is absent,
                // the node returns a feedback naming VersionProperty as the property it still
                // needs, instead of failing.
                var version = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
                if (version == null)
                {
                    return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);
                }

                // Only product number 99 belongs to this model; any other product gets null,
                // meaning this node does not claim the device.
                if (version.Product != 99)
                {
                    return null;
                }

                var device = (PulsarDeviceModel)context;
                // The generic context is cast to PulsarDeviceModel to create the driver; a context
                // of another type throws InvalidCastException here.
                var driver = device.CreateDriver<MembraneGasMeterSmartDriver>();

                // All four reads run inside one DriverProcessing call, in the order serial number,
                // address, flow lower limit, passport version. Each value is stored in the scope
                // right after its read, so values stored before a step that ends the lambda early
                // are not undone here.
                var res = device.DriverProcessing(() => {
                    Log.Message("Чтение серийного номера устройства «{0}»...", LoggerLevel.Debug, device);
                    var serialNumber = driver.NetSerialNumber;
                    Log.Message("Успешно прочитан серийный номер «{0}»", LoggerLevel.Info, serialNumber);
                    propertyScope.Set(serialNumberProperty, serialNumber);

                    Log.Message("Чтение сетевого адреса устройства «{0}»...", LoggerLevel.Debug, device);
                    var address = driver.NetAddress;
                    Log.Message("Успешно прочитан сетевой адрес «{0}»", LoggerLevel.Info, address);
                    propertyScope.Set(PulsarDeviceModel.AddressProperty, address);

                    Log.Message(string.Format("Чтение нижнего порога контроля расхода устройства «{0}»...", this), LoggerLevel.Debug);
                    var low = driver.NetFlowControlLowerLimit;
                    Log.Message("Нижний порог контроля расхода успешно прочитан", LoggerLevel.Debug);
                    // The meter size is derived from the lower flow-control limit: "G" followed by
                    // the limit multiplied by 100, formatted by string.Format with the default
                    // format of the product's type, e.g. a product of 6 gives "G6".
                    propertyScope.Set(meterSizeProperty, string.Format("G{0}", low * 100));

                    Log.Message(string.Format("Чтение версии прошивки устройства «{0}»...", this), LoggerLevel.Debug);
                    var versionInPassport = driver.NetVersionInPassport;
                    Log.Message("Версия прошивки успешно прочитана", LoggerLevel.Debug);
                    propertyScope.Set(versionInPassportProperty, versionInPassport);
                });

                // A non-null result from DriverProcessing is treated as a failed read, and
                // identification returns null rather than a success.
                if (res != null)
                {
                    return null;
                }

                return new SuccessIdentifyDeviceFeedback(Info);
            }

            IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope,
                PropertyDeviceInfo property)
            {
                // Per-property identification is not offered by this node; every call throws, so
                // callers must go through IdentifyDevice.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Holds the descriptors for parameters that exist only on this model. Its static
        /// constructor runs on the first access to any of its fields, which in this class happens
        /// when GetVersionSpecificParams is first enumerated. It reads the outer class's static
        /// masks, so those must already be initialized by then.
        /// </summary>
        private static class SmartParams
        {
            /// <summary>
            /// Read-only mask channels for the base and the extended change-setting flags, in that
            /// order.
            /// </summary>
            internal static readonly IList<ParamKindInfo> SubstitutionChannels;

            internal static readonly ParamKindInfo MinimalConsumptionErrorDetectionTime;
            internal static readonly ParamKindInfo IsClosingValveByAlarmDevice;
            internal static readonly ParamKindInfo IsCreateNetworkSessionByAlarmDevice;
            internal static readonly ParamKindInfo IsClosingValveByAlarmDeviceFailure;
            internal static readonly ParamKindInfo IsCreateNetworkSessionByAlarmDeviceFailure;

            internal static readonly ParamKindInfo AlarmDevicesChState;
            internal static readonly ParamKindInfo AlarmDevicesCoState;

            static SmartParams()
            {
                SubstitutionChannels = new List<ParamKindInfo>();

                // Each mask key is a bit number that is turned into that bit's value, e.g. key 6
                // becomes 64 and key 32 (extension bit 0 moved up by 32) becomes 4294967296. Keys
                // of 32 and above come from the extension entries, which is why the values are
                // ulong.
                var masks = ChangedSettingsMask.ToDictionary(em => 1UL << em.Key, em => em.Value);
                var channel = new ChannelParamDataInfo(
                    "16322b0f-74d1-4bee-b181-36381eb4e4f1",
                    "Изменения настроек", AccountValueGroup.Interval,
                    new MaskValueFormat(masks, "не изменялись", ","),
                    ValueUnit.Empty, new ParamVisualInfo(4.2), MembraneGasMeterDriver.ChangedSettingsChannelInfo);
                SubstitutionChannels.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                // The second channel uses the extension mask without the shift, so its keys 0 to 5
                // become bit values 1 to 32, read from the smart driver's extended change-settings
                // channel.
                masks = ChangedSettingsExtMask.ToDictionary(em => 1UL << em.Key, em => em.Value);
                channel = new ChannelParamDataInfo(
                    "ee986f1a-bfe7-4639-bb6b-7520e3010287",
                    "Изменения настроек дополнительные", AccountValueGroup.Interval,
                    new MaskValueFormat(masks, "не изменялись", ","),
                    ValueUnit.Empty, new ParamVisualInfo(4.2), MembraneGasMeterSmartDriver.ChangedSettingsExtChannelInfo);
                SubstitutionChannels.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                var groupTimeout = new ParamGroupInfo("4c99ea2c-65ad-40ab-942c-ef18a835c02d", "Таймеры");
                // An unsigned read-write setting limited to 0 to 60 minutes and shown with the "D"
                // integer format. It binds to the driver property by name through nameof, so a
                // rename of that driver property keeps the binding in step.
                var property = new DriverPropertyParamDataInfo(
                    "d4e5f6a7-b8c9-40d1-2e3f-4a5b6c7d8e9f",
                    "Время определения ошибки минимального расхода",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(null, new ValueRange(ValueData.FromUnsigned(0UL), ValueData.FromUnsigned(60UL), null), "D"),
                    ValueUnit.Minute, new ParamVisualInfo(),
                    nameof(MembraneGasMeterSmartDriver.NetMinimalConsumptionErrorDetectionTime));
                groupTimeout.AddChilds(property);
                MinimalConsumptionErrorDetectionTime = new ParamKindInfo(property, CurrentValueKind.ReadWrite);

                // Valve-closing options; each boolean uses the yes/no format and is read and
                // written through the named driver property.
                var group = new ParamGroupInfo("ec06c013-4eaa-49d8-a1cc-d3e2d5b89703", "Управление запорным клапаном");
                property = new DriverPropertyParamDataInfo(
                    "f6a7b8c9-d0e1-42f3-4a5b-6c7d8e9f0a1b",
                    "Закрыть при фиксации сигнализатором предельной концентрации газа",
                    ConfigValueGroup.Default, BoolValueFormat.YesNo, ValueUnit.Empty,
                    new ParamVisualInfo(), nameof(MembraneGasMeterSmartDriver.NetIsClosingValveByAlarmDevice));
                group.AddChilds(property);
                IsClosingValveByAlarmDevice = new ParamKindInfo(property, CurrentValueKind.ReadWrite);

                property = new DriverPropertyParamDataInfo(
                    "9d53d7bb-9514-4d2c-9f1a-1b47f7e8a5d7",
                    "Закрыть при неисправности сигнализатора",
                    ConfigValueGroup.Default, BoolValueFormat.YesNo, ValueUnit.Empty,
                    new ParamVisualInfo(), nameof(MembraneGasMeterSmartDriver.NetIsClosingValveByAlarmDeviceFailure));
                group.AddChilds(property);
                IsClosingValveByAlarmDeviceFailure = new ParamKindInfo(property, CurrentValueKind.ReadWrite);

                // Options for an extra network session under the same two alarm-device conditions
                // as the valve options.
                group = new ParamGroupInfo("a512dfab-35be-48c9-97d5-67821e8a69b6", "Внеочередной сеанс связи");
                property = new DriverPropertyParamDataInfo(
                    "a7b8c9d0-e1f2-43a4-5b6c-7d8e9f0a1b2c",
                    "При фиксации сигнализатором предельной концентрации газа",
                    ConfigValueGroup.Default, BoolValueFormat.YesNo, ValueUnit.Empty,
                    new ParamVisualInfo(), nameof(MembraneGasMeterSmartDriver.NetIsCreateNetworkSessionByAlarmDevice));
                group.AddChilds(property);
                IsCreateNetworkSessionByAlarmDevice = new ParamKindInfo(property, CurrentValueKind.ReadWrite);

                property = new DriverPropertyParamDataInfo(
                    "355503f9-f75d-46e9-aad7-72ed91b7d1e9",
                    "При неисправности сигнализатора",
                    ConfigValueGroup.Default, BoolValueFormat.YesNo, ValueUnit.Empty,
                    new ParamVisualInfo(), nameof(MembraneGasMeterSmartDriver.NetIsCreateNetworkSessionByAlarmDeviceFailure));
                group.AddChilds(property);
                IsCreateNetworkSessionByAlarmDeviceFailure = new ParamKindInfo(property, CurrentValueKind.ReadWrite);

                // One state table, keyed 0 to 5, serves both the CH and CO alarm-device
                // parameters; a value outside that range has no entry here.
                var states = new Dictionary<int, string>
                {
                    {0, "Не подключены"},
                    {1, "Дежурное состояние"},
                    {2, "Порог I"},
                    {3, "Порог II"},
                    {4, "Неисправность"},
                    {5, "Нет связи"}
                };
                group = new ParamGroupInfo("5d66fbb3-51d8-49cc-84f7-2f80ac18a8cf", "Сигнализаторы загазованности");
                // Alarm-device states are instant account values and read-only, unlike the
                // configuration settings above.
                property = new DriverPropertyParamDataInfo(
                    "6948e1b2-4fd6-4fce-96c0-10c1b58f8c99",
                    "Сигнализаторы CH",
                    AccountValueGroup.Instant, new VariantValueFormat(states),
                    ValueUnit.Empty, new ParamVisualInfo(), nameof(MembraneGasMeterSmartDriver.NetAlarmDevicesChState));
                group.AddChilds(property);
                AlarmDevicesChState = new ParamKindInfo(property, CurrentValueKind.ReadOnly);

                property = new DriverPropertyParamDataInfo(
                    "1eb389b9-01d9-49f5-b753-52df94b3c4a7",
                    "Сигнализаторы CO",
                    AccountValueGroup.Instant, new VariantValueFormat(states),
                    ValueUnit.Empty, new ParamVisualInfo(), nameof(MembraneGasMeterSmartDriver.NetAlarmDevicesCoState));
                group.AddChilds(property);
                AlarmDevicesCoState = new ParamKindInfo(property, CurrentValueKind.ReadOnly);
            }
        }

        #region override Properties

        /// <summary>
        /// Fixed to true for this model, so the base class treats it as having a valve.
        /// </summary>
        public override bool HasValve => true;

        #endregion

        #region override Properties

        #region static Params

        /// <summary>
        /// Full change-settings mask: the base entries with bit 6 replaced, plus the extension
        /// entries moved up to bits 32 to 37.
        /// </summary>
        public static Dictionary<byte, string> ChangedSettingsMask
        {
            get { return _changedSettingsMask; }
        }

        public static Dictionary<byte, string> ChangedSettingsExtMask
        {
            get { return _changedSettingsExtMask; }
        }

        /// <summary>
        /// Keys are bit numbers within the extended change-settings word. This field must stay
        /// above _changedSettingsMask, because static initializers run in textual order and
        /// CreateChangedSettingsMask reads it; placed below, it would still be null there.
        /// </summary>
        private static readonly Dictionary<byte, string> _changedSettingsExtMask = new Dictionary<byte, string>
        {
            {0, "время определения ошибки минимального расхода"},
            {1, "закрытие клапана - фиксация сигнализатором предельной концентрации газа"},
            {2, "внеочередной сеанс связи — фиксация сигнализатором предельной концентрации газа"},
            {3, "закрытие клапана — неисправность сигнализатора"},
            {4, "внеочередной сеанс связи — неисправность сигнализатора"},
            {5, "использовать подстановочное значение максимального расхода"},
        };

        private static readonly Dictionary<byte, string> _changedSettingsMask = CreateChangedSettingsMask();

        private static Dictionary<byte, string> CreateChangedSettingsMask()
        {
            // The base mask is copied so that replacing bit 6 and adding the extension bits does not
            // change the shared static dictionary in GasMeterModelBase.
            var mask = new Dictionary<byte, string>(GasMeterModelBase.ChangedSettingsMask)
            {
                [6] = "использовать подстановочное значение минимального расхода"
            };
            // Extension bits are appended above the lower 32 bits, e.g. key 0 becomes 32 and key 5
            // becomes 37, so both words fit in one dictionary keyed by byte.
            mask.AddRange(ChangedSettingsExtMask.Select(i => new KeyValuePair<byte, string>(((byte)(i.Key + 32)), i.Value)));
            return mask;
        }

        #endregion

        /// <summary>
        /// Every version-feature flag below is fixed to true, so the base class treats this model
        /// as having all the feature sets those flags switch on.
        /// </summary>
        public override bool IsSoftwareYoungerJanuary2024 => true;

        public override bool IsSoftwareYoungerMay2024 => true;

        public override bool IsSoftwareYoungerOctober2024 => true;

        protected override bool HasSoftware8Features => true;

        protected override bool HasSoftware9Features => true;

        protected override bool HasSoftware12Features => true;

        protected override bool HasUpdatedEnergyConsumption => true;

        #endregion

        internal GasMeterSmartModel(PropertyDeviceInfoStorage storage)
            : base(storage)
        { }

        /// <summary>
        /// The radio module name is fixed here rather than read from the device.
        /// </summary>
        protected override string DetermineRadioModuleName()
        {
            return "GSM";
        }

        /// <summary>
        /// The base class gets the smart driver typed as MembraneGasMeterDriver, so base-class code
        /// works with the smart variant through the common type.
        /// </summary>
        protected override MembraneGasMeterDriver CreateBaseDriver()
        {
            return CreateDriver<MembraneGasMeterSmartDriver>();
        }

        /// <summary>
        /// Typed variant for callers that need the smart-only driver properties, which the
        /// base-typed driver does not expose.
        /// </summary>
        public MembraneGasMeterSmartDriver CreateDriver()
        {
            return CreateDriver<MembraneGasMeterSmartDriver>();
        }

        /// <summary>
        /// Yields this model's extra parameters to the base class lazily; the first enumeration
        /// triggers the SmartParams static constructor. The shared maximum-consumption substitution
        /// parameter is placed between the smart settings and the alarm-device states.
        /// </summary>
        protected override IEnumerable<ParamKindInfo> GetVersionSpecificParams()
        {
            foreach (var param in SmartParams.SubstitutionChannels)
            {
                yield return param;
            }

            yield return SmartParams.MinimalConsumptionErrorDetectionTime;
            yield return SmartParams.IsClosingValveByAlarmDevice;
            yield return SmartParams.IsCreateNetworkSessionByAlarmDevice;
            yield return SmartParams.IsClosingValveByAlarmDeviceFailure;
            yield return SmartParams.IsCreateNetworkSessionByAlarmDeviceFailure;

            yield return SharedParams.IsUseSubstitutionMaximumConsumption;

            yield return SmartParams.AlarmDevicesChState;
            yield return SmartParams.AlarmDevicesCoState;
        }

        #region Journal

        /// <summary>
        /// The model always uses the newer event-journal read path.
        /// </summary>
        protected override bool UseNewEventJournalRead => true;

        /// <summary>
        /// The parameter journal is always reported as supported; its codes are looked up with
        /// firmware version 1.0, given just below.
        /// </summary>
        protected override bool CheckParametrJournalSupported() => true;

        internal override FirmwareVersion ParameterJournalFirmwareVersion => new FirmwareVersion(1, 0);

        /// <summary>
        /// Maps an event-journal parameter code to its catalog name for firmware 1.0; an unknown
        /// code yields null through the null-conditional operator instead of throwing.
        /// </summary>
        internal override string GetEventJournalParameterName(ushort parameterCode)
        {
            return GeneratedJournalParameterCatalog.Catalog.FindByCode(parameterCode, ParameterJournalFirmwareVersion, true)?.Name;
        }

        /// <summary>
        /// Events this model adds to the base list. Parameter-change entries use low codes (254,
        /// 500, 516 to 520), the other single events use codes from 59822 up, and two entries pass
        /// null as their detail text. The last two alarm entries are created as pairs, each with
        /// two codes.
        /// </summary>
        protected override IEnumerable<EventModel> GetVersionSpecificEvents()
        {
            yield return EventModel.CreateSingle("Прибор", "Параметр изменён", 500, "Использовать подстановочное значение минимального расхода", CategoryKind.Info, "У27");
            yield return EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59822, "Сервер не успел получить все данные", CategoryKind.Info, "У46");
            yield return EventModel.CreateSingle("Прибор", "Параметр изменён", 516, "Время определения ошибки минимального расхода [мин]", CategoryKind.Info, "У49");
            yield return EventModel.CreateSingle("Клапан", "Клапан закрылся", 59826, "Сигнализатор загазованности зафиксировал предельную концентрацию газа", CategoryKind.Info, "У50");
            yield return EventModel.CreateSingle("Прибор", "Параметр изменён", 517, "Опция закрытия клапана при фиксации сигнализатором предельной концентрации газа", CategoryKind.Info, "У51");
            yield return EventModel.CreateSingle("Прибор", "Параметр изменён", 518, "Внеочередной сеанс связи при фиксации сигнализатором предельной концентрации газа", CategoryKind.Info, "У52");
            yield return EventModel.CreateSingle("Сигнализатор", "Подача внешнего питания", 59852, "Подача внешнего питания от сигнализатора загазованности", CategoryKind.Info, "У53");
            yield return EventModel.CreateSingle("Сигнализатор", "Отключение внешнего питания", 59853, "Отключение внешнего питания от сигнализатора загазованности", CategoryKind.Info, "У54");
            yield return EventModel.CreateSingle("Сигнализатор", "CO — дежурный режим", 59854, "Сигнализатор загазованности CO — переход в дежурный режим", CategoryKind.Info, "У55");
            yield return EventModel.CreateSingle("Сигнализатор", "CO — превышение I порога", 59855, "Сигнализатор загазованности CO — превышение I порога", CategoryKind.Info, "У56");
            yield return EventModel.CreateSingle("Сигнализатор", "CO — превышение II порога", 59856, "Сигнализатор загазованности CO — превышение II порога", CategoryKind.Info, "У57");
            yield return EventModel.CreateSingle("Сигнализатор", "CO — неисправен", 59857, "Сигнализатор загазованности CO — неисправен", CategoryKind.Info, "У58");
            yield return EventModel.CreateSingle("Сигнализатор", "CO — нет связи", 59858, "Сигнализатор загазованности CO — нет связи", CategoryKind.Info, "У59");
            yield return EventModel.CreateSingle("Сигнализатор", "CH — дежурный режим", 59859, "Сигнализатор загазованности CH — переход в дежурный режим", CategoryKind.Info, "У60");
            yield return EventModel.CreateSingle("Сигнализатор", "CH — превышение I порога", 59860, "Сигнализатор загазованности CH — превышение I порога", CategoryKind.Info, "У61");
            yield return EventModel.CreateSingle("Сигнализатор", "CH — превышение II порога", 59861, "Сигнализатор загазованности CH — превышение II порога", CategoryKind.Info, "У62");
            yield return EventModel.CreateSingle("Сигнализатор", "CH — неисправен", 59862, "Сигнализатор загазованности CH — неисправен", CategoryKind.Info, "У63");
            yield return EventModel.CreateSingle("Сигнализатор", "CH — нет связи", 59863, "Сигнализатор загазованности CH — нет связи", CategoryKind.Info, "У64");
            yield return EventModel.CreateSingle("Клапан", "Клапан закрылся", 59832, "Сигнализатор загазованности неисправен", CategoryKind.Info, "У65");
            yield return EventModel.CreateSingle("Клапан", "Параметр изменён", 519, "Опция закрытия клапана при неисправности сигнализатора", CategoryKind.Info, "У66");
            yield return EventModel.CreateSingle("Клапан", "Параметр изменён", 520, "Внеочередной сеанс связи при неисправности сигнализатора", CategoryKind.Info, "У67");
            yield return EventModel.CreateSingle("Прибор", "Сброс ошибок системы сигнализаторов загазованности", 59864, null, CategoryKind.Info, "У68");
            yield return EventModel.CreateSingle("Прибор", "Произведено обновление программного обеспечения", 59865, null, CategoryKind.Info, "У69");
            yield return EventModel.CreateSingle("Прибор", "Параметр изменён", 254, "Использовать подстановочное значение максимального расхода", CategoryKind.Info, "У70");
            yield return EventModel.CreatePaired(CategoryKind.Alarm, "Сигнализатор", "Превышен II порог загазованности", 63496, 64520, "Сигнализатор загазованности — превышен II порог", "А9");
            yield return EventModel.CreatePaired(CategoryKind.Alarm, "Сигнализатор", "Сигнализатор неисправен", 63519, 64543, "Сигнализатор загазованности — неисправность", "А10");
        }

        #endregion

        /// <summary>
        /// Returns the shared static dictionary itself, not a copy, so a caller that changes it
        /// changes the mask for every instance; the other two mask methods build a fresh dictionary
        /// on each call.
        /// </summary>
        public override Dictionary<byte, string> GetChangedSettingsMask()
        {
            return ChangedSettingsMask;
        }

        public override Dictionary<byte, string> GetConnectionReasonsMask()
        {
            // Copies the base connection-reason mask and adds bits 13 and 14. The initializer
            // calls Add, which throws ArgumentException if the base mask already has either key,
            // unlike the indexer used for bit 6 in CreateChangedSettingsMask.
            return new Dictionary<byte, string>(ConnectionReasonsMask)
            {
                {13, "сигнализатор загазованности — предельная концентрация"},
                {14, "сигнализатор загазованности — неисправность"}
            };
        }

        public override Dictionary<byte, string> GetErrorMask()
        {
            // Same pattern for the error mask with bits 8 and 31: a fresh copy on each call, and a
            // duplicate key in the base mask would make Add throw.
            return new Dictionary<byte, string>(ErrorMask)
            {
                {8, "сигнализатор загазованности — предельная концентрация"},
                {31, "сигнализатор загазованности — неисправность"}
            };
        }
    }
}
