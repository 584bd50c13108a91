/*
 * Describes a Pulsar water meter module to the device UI. It identifies the module from its
 * version record, builds the parameter catalogue shown for it, and fills its summary dashboards.
 * The nested factory node checks the product code and splits the modification number into two
 * digits that select the connection interface and the module type. It stores both in the property
 * scope, and the model's constructor reads them back from storage. ParamSet then combines the base
 * parameters, the common ones and one interface-specific list chosen by the stored connection
 * interface.
 */
namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule;

using System;
using System.Collections.Generic;
using ParamSingleValue = Obbelix.Devices.Wpf.Param.ParamKindInfo;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeterModule;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Dashboards;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;

[PulsarDeviceSupportPassword]
[PulsarDeviceSupportDateTime]
[PulsarDeviceSupportNetAddress]
public class WaterMeterModuleModel : PulsarIotDeviceModel, IVisualParamProvider
{
    /// <summary>
    /// The provider name is whatever ToString returns for this instance.
    /// </summary>
    public override string ParamProviderName => this.ToString();
    public override ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo(2.5);
    /// <summary>
    /// Created in the constructor and refreshed every time DoSummaryInfoRequired runs.
    /// </summary>
    private readonly ErrorsInfoDashboard errorsInfoDashboard;

    /// <summary>
    /// The static constructor fills these lists once per process, so every model instance shares
    /// the same ParamSingleValue objects. ParamSingleValue is a local alias for ParamKindInfo.
    /// </summary>
    protected static class Params
    {
        /// <summary>
        /// Parameters is always returned by ParamSet, PulseInputsParameters only for the pulse
        /// output interface, and MBusParameters only for the M-bus interface.
        /// </summary>
        internal static readonly IList<ParamSingleValue> Parameters = new List<ParamSingleValue>();
        internal static readonly IList<ParamSingleValue> PulseInputsParameters = new List<ParamSingleValue>();
        internal static readonly IList<ParamSingleValue> MBusParameters = new List<ParamSingleValue>();
        static Params()
        {
            // Объём
            {
                // One data info is reused for four entries: a read-only current value and hourly,
                // daily and monthly archive values.
                var info = new ChannelParamDataInfo("807afba0-4335-4e50-9cb1-4d72ae8ecd81", "Объем", AccountValueGroup.Integral, SignedValueFormat.Default, ValueUnit.Liters, new ParamVisualInfo(1.4), WaterMeterModuleDriver.Volume);
                Parameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadOnly));
                Parameters.Add(new ParamSingleValue(info, ArchiveValueKind.Hour1));
                Parameters.Add(new ParamSingleValue(info, ArchiveValueKind.Day1));
                Parameters.Add(new ParamSingleValue(info, ArchiveValueKind.Month1));
            }

            // Ошибки
            {
                // The group only links the three error infos for display. Which list each info
                // joins decides when it is offered.
                var group = new ParamGroupInfo("f648f69c-dc36-41a2-b1e6-4f51c1fbb7d8", "Ошибки");
                {
                    var info = new DriverPropertyParamDataInfo("7872ca50-aee9-48c4-9fc9-89bc04f41cea", "Ошибки", AccountValueGroup.Instant, new ErrorMaskValueFormat(ErrorMask), ValueUnit.Empty, new ParamVisualInfo(2), nameof(WaterMeterModuleDriver.NetErrors));
                    group.AddChilds(info);
                    Parameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadOnly));
                }
                {
                    var info = new DriverPropertyParamDataInfo("2273ae2e-b76a-47f4-9697-625f8ea28e62", "Накопленные ошибки", AccountValueGroup.Instant, new ErrorMaskValueFormat(ErrorMask), ValueUnit.Empty, new ParamVisualInfo(2), nameof(WaterMeterModuleDriver.NetAccumulatedErrors));
                    group.AddChilds(info);
                    Parameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadOnly));
                }
                {
                    // Although it sits in the errors group, this info goes to
                    // PulseInputsParameters, so it appears only for the pulse output interface.
                    var info = new DriverPropertyParamDataInfo("ba6b2fe5-e239-4bc1-badb-ffd8c47ab59a", "Ошибки выход", AccountValueGroup.Instant, new ErrorMaskValueFormat(ErrorMask), ValueUnit.Empty, new ParamVisualInfo(2), nameof(WaterMeterModuleDriver.NetOutputErrors));
                    group.AddChilds(info);
                    PulseInputsParameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadOnly));
                }
            }

            // Статистика
            {
                {
                    // This info is attached only to SharedParamGroup and is added to none of the
                    // three lists, so ParamSet never yields it from here.
                    var info = new DriverPropertyParamDataInfo("ce78e4c1-8b9a-414e-82c6-621435deef08", "Количество сбросов MCU", AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Empty, new ParamVisualInfo(2), nameof(WaterMeterModuleDriver.NetMcuResetsCount));
                    SharedParamGroup.AddChilds(info);
                }
            }

            // Настройки
            {
                // Объём на поворот диска
                {
                    // Accepts 1 to 50000 liters per rotation. The format is signed, but its range
                    // bounds are built from unsigned values.
                    var info = new DriverPropertyParamDataInfo(
                        "9417ae27-6cef-4812-978f-15c4e4b34fe6", "Объём на поворот диска", ConfigValueGroup.Default,
                        new SignedValueFormat(null, new ValueRange(ValueData.FromUnsigned(1U), ValueData.FromUnsigned(50000U))),
                        ValueUnit.Liters, new ParamVisualInfo(1), nameof(WaterMeterModuleDriver.NetVolumePerDiskRotation));
                    SharedParamGroup.AddChilds(info);
                    Parameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadWrite));
                }
                // Делитель импульсного выхода 
                {
                    // The divider is limited to 1 to 127.
                    var info = new DriverPropertyParamDataInfo(
                        "e5eb700b-da0c-47a2-8e25-c2b74cb49031", "Делитель импульсного выхода", ConfigValueGroup.Default,
                        new UnsignedValueFormat(null, new ValueRange(ValueData.FromUnsigned(1U), ValueData.FromUnsigned(127U))),
                        ValueUnit.Empty, new ParamVisualInfo(1), nameof(WaterMeterModuleDriver.NetPulseOutputDivider));
                    SharedParamGroup.AddChilds(info);
                    PulseInputsParameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadWrite));
                }
                // Сетевой адрес M-bus
                {
                    // The M-bus address is limited to 1 to 250. It is offered only through
                    // MBusParameters.
                    var info = new DriverPropertyParamDataInfo(
                        "24cd90ff-5a33-4255-956d-1dd5326cecde", "Сетевой адрес M-bus", ConfigValueGroup.Default,
                        new UnsignedValueFormat(null, new ValueRange(ValueData.FromUnsigned(1U), ValueData.FromUnsigned(250U))),
                        ValueUnit.Empty, new ParamVisualInfo(1), nameof(WaterMeterModuleDriver.NetMBusNetworkAddress));
                    SharedParamGroup.AddChilds(info);
                    MBusParameters.Add(new ParamSingleValue(info, CurrentValueKind.ReadWrite));
                }
            }
        }
    }

    // Модель модуля
    private static readonly EnumPropertyDeviceInfo<ModuleType> moduleTypeProperty
        = new EnumPropertyDeviceInfo<ModuleType>("0d6329ae-9c7a-4a1b-98ef-31952c812c5e", ModuleType.SingleJet);

    // Интерфейс подключения
    private static readonly EnumPropertyDeviceInfo<ConnectionInterface> connectionInterfaceProperty
        = new EnumPropertyDeviceInfo<ConnectionInterface>("fc1c2fce-e950-4a76-b480-29dfc4ec1d06", ConnectionInterface.PulseOutput);

    /// <summary>
    /// The factory node carries the module type and connection interface properties. Their
    /// defaults, SingleJet and PulseOutput, are declared just above.
    /// </summary>
    public static readonly FactoryDeviceInfo Info
        = new PrivateFactoryInfoNode("04a57af3-17bc-485e-800b-3872c58aa492", moduleTypeProperty, connectionInterfaceProperty);

    /// <summary>
    /// Acts both as the factory that creates the model and as the identifier that maps a version
    /// record onto the two enum properties.
    /// </summary>
    private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
    {
        public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs) : base(name, childs)
        {
        }
        /// <summary>
        /// Builds the model from the storage that holds the identified property values.
        /// </summary>
        protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) => new WaterMeterModuleModel(storage);

        IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
        {
            // If the scope has no VersionInfo yet, it returns a feedback naming VersionProperty
            // instead of a result.
            if (propertyScope[PulsarIotDeviceModel.VersionProperty] is not VersionInfo version)
                return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

            // Any product code other than 33 gets null, so no identification is produced.
            if (version.Product != 33)
                return null;

            // The ones digit of Modification selects the interface. For example, Modification 12
            // gives 12 % 10 = 2. A digit with no matching enum member is stored as Unknown.
            var connectionInterface = version.Modification % 10;
            if (Enum.IsDefined(typeof(ConnectionInterface), connectionInterface))
                propertyScope.Set(connectionInterfaceProperty, (ConnectionInterface)connectionInterface);
            else
                propertyScope.Set(connectionInterfaceProperty, ConnectionInterface.Unknown);

            // The tens digit selects the module type. For example, Modification 123 gives (123 /
            // 10) % 10 = 2, and any higher digits are ignored. Undefined values become Unknown.
            int moduleType = (version.Modification / 10) % 10;
            if (Enum.IsDefined(typeof(ModuleType), moduleType))
                propertyScope.Set(moduleTypeProperty, (ModuleType)moduleType);
            else
                propertyScope.Set(moduleTypeProperty, ModuleType.Unknown);

            // Once the product code has passed the earlier check, this returns success feedback
            // that points to Info.
            return version.Product != 33
                ? null
                : new SuccessIdentifyDeviceFeedback(Info);
        }
        /// <summary>
        /// Identifying a single property is not handled by this node, and the call always throws.
        /// </summary>
        IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property) => throw new NotSupportedException();
    }

    /// <summary>
    /// The specificationsDashboard field initializer runs before this body, so the dashboard
    /// already exists when entries are added to it.
    /// </summary>
    internal WaterMeterModuleModel(PropertyDeviceInfoStorage storage) : base(storage)
    {
        // Sets the summary icon name to "unknown".
        this.summaryInfo.IconName = "unknown";

        // Обработка и вывод свойств в информации об устройстве
        this.Address = storage.Get(PulsarDeviceModel.AddressProperty);
        // Stored once here. ParamSet reads it to choose the interface-specific parameter list.
        this.ConnectionInterface = storage.Get(connectionInterfaceProperty);
        // Shows the interface and module type from storage as friendly names on the specifications
        // dashboard.
        this.specificationsDashboard.Add("Интерфейс", storage.Get(connectionInterfaceProperty).FriendlyName()); // Интерфейс
        this.specificationsDashboard.Add("Тип", storage.Get(moduleTypeProperty).FriendlyName()); // Тип

        // The specifications dashboard is added first and the errors dashboard second, which fixes
        // their order in the summary.
        this.summaryInfo.Dashboards.Add(this.specificationsDashboard);
        this.errorsInfoDashboard = new ErrorsInfoDashboard(this);
        this.summaryInfo.Dashboards.Add(this.errorsInfoDashboard);
    }

    private readonly DashboardModel specificationsDashboard = new DashboardModel { Name = "Характеристики" };

    /// <summary>
    /// The friendly name is built from the water meter module device group, with
    /// Manufacturer.Unknown as the manufacturer.
    /// </summary>
    public override string FriendlyName => GetFriendlyName(DeviceGroup.WaterMeterModule, Manufacturer.Unknown);
    /// <summary>
    /// The small icon key comes from the same device group.
    /// </summary>
    public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.WaterMeterModule);

    /// <summary>
    /// Отобрадает ошибки.
    /// </summary>
    public static readonly Dictionary<byte, string> ErrorMask = new Dictionary<byte, string>
{
    { 0, "сброс" },
    { 1, "разрядилась батарея питания" },
    { 2, "внешняя память" },
    { 3, "обратный поток" },
    { 4, "замкнут геркон" },
    { 5, "трансивер" },
    { 6, "часовой кварц" },
    { 8, "магнитное поле" },
    { 9, "снятие модуля с проливной части" },
    { 10, "низкий уровень сигнала датчика 1" },
    { 11, "ошибка счета датчика 1" },
    { 12, "низкий уровень сигнала датчика 2" },
    { 13, "ошибка счета датчика 2" },
};

    /// <summary>
    /// Интерфейс подключения.
    /// </summary>
    public ConnectionInterface ConnectionInterface { get; }

    /// <summary>
    /// The base class's driver request is routed to the typed CreateDriver, so both paths produce a
    /// WaterMeterModuleDriver.
    /// </summary>
    protected override PulsarDeviceDriver CreatePulsarDriver() => this.CreateDriver();
    public WaterMeterModuleDriver CreateDriver() => this.CreateDriver<WaterMeterModuleDriver>();
    /// <summary>
    /// Runs the base summary handling first, then asks the errors dashboard to refresh through its
    /// command.
    /// </summary>
    protected override void DoSummaryInfoRequired()
    {
        base.DoSummaryInfoRequired();
        this.errorsInfoDashboard.RefreshCommand.SafeExecute();
    }

    /// <summary>
    /// A lazy iterator that yields the base parameters, then the common list, then at most one
    /// interface list. For Unknown and any other interface value, only the base and common entries
    /// are returned.
    /// </summary>
    public override IEnumerable<ParamKindInfo> ParamSet
    {
        get
        {
            foreach (var info in base.ParamSet)
                yield return info;

            foreach (var info in Params.Parameters)
                yield return info;

            if (this.ConnectionInterface == ConnectionInterface.PulseOutput)
                foreach (var info in Params.PulseInputsParameters)
                    yield return info;

            else if (this.ConnectionInterface == ConnectionInterface.MBus)
                foreach (var info in Params.MBusParameters)
                    yield return info;
        }
    }
}
