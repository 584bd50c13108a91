/*
 * Describes a Pulsar electronic water meter for the WPF device layer. Static parameter descriptors
 * are grouped once in the static constructor and returned by ParamSet, together with the base
 * parameters and one parameter added only for an exact product and modification match. Each
 * instance adds three summary dashboards. Their refresh commands run a connection task that reads
 * battery voltage or error masks through a driver from CreateDriver, then write the dashboard item
 * texts. When SummaryInfoRequired is raised, cached values are shown, or a refresh is started for
 * any value not read yet. Subclasses supply the driver and the decoding of raw error masks.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

#endregion

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter
{
    [PulsarDeviceSupportPassword]
    [PulsarDeviceSupportDateTime]
    [PulsarDeviceSupportNetAddress]
    public abstract class ElectroWaterMeterModel : PulsarIotDeviceModel
    {
        #region Values

        #region Data

        // ReSharper disable InconsistentNaming
        public static readonly ClassDeviceInfo Info = new ClassDeviceInfo("2b56020e-8784-41cc-a89b-29e648dec8b3",
            ElectroWaterMeterV16Model.Info, ElectroWaterMeterV32Model.Info);

        /// <summary>
        /// Parent group for the volume and consumption parameters; the static constructor adds its
        /// children.
        /// </summary>
        private static readonly ParamGroupInfo mainGroup = new ParamGroupInfo("5ee4e7b6-4b4d-4f75-92af-9d3dd4d7b3bb",
            "Основное");

        /// <summary>
        /// Integral volume bound to the driver's volume channel; ParamSet exposes it as a read-only
        /// current value and as hourly, daily and monthly archives.
        /// </summary>
        private static readonly ChannelParamDataInfo volumeParam =
            new ChannelParamDataInfo("30ac503e-1d6f-47da-b8a9-86d0383264d2", "Объём", AccountValueGroup.Integral,
                RealValueFormat.Rank3, ValueUnit.CubicMeter, new ParamVisualInfo(1),
                ElectroWaterMeterDriver.VolumeChannelInfo);

        private static readonly ChannelParamDataInfo consumptionParam =
            new ChannelParamDataInfo("a56142e8-4f47-45df-b43d-aa50a6f7c5f2", "Расход", AccountValueGroup.Instant,
                RealValueFormat.Default, ValueUnit.CubicMeterPerHour, new ParamVisualInfo(1),
                ElectroWaterMeterDriver.ConsumptionChannelInfo);

        /// <summary>
        /// The same text serves as the parameter name and as the dashboard item header, so
        /// GetDashboardItemByName finds the item that InitializeUiElements added under this name.
        /// </summary>
        private const string NAME_ITEM_BATTERY_VOLTAGE = "Напряжение батареи";

        /// <summary>
        /// Bound by the property name string "NetBatteryVoltage", which must match the driver
        /// property that ReadBatteryVoltage also reads directly; unlike the other descriptors it is
        /// added to no group.
        /// </summary>
        private static readonly DriverPropertyParamDataInfo batteryVoltageParam =
            new DriverPropertyParamDataInfo("231e2f16-6012-4a02-9c4e-a2e3ab7502a1", NAME_ITEM_BATTERY_VOLTAGE,
                AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Millivolt, new ParamVisualInfo(1.7),
                "NetBatteryVoltage");

        private static readonly ParamGroupInfo errorsGroup = new ParamGroupInfo("1c4f7df2-e157-4723-9bd5-e85ad01b5a88",
            "Ошибки");

        /// <summary>
        /// Current and saved error flags are read-only and shown with the yes/no format, each from
        /// its own driver property.
        /// </summary>
        private static readonly DriverPropertyParamDataInfo errorsCurrentParam =
            new DriverPropertyParamDataInfo("434f5689-759a-4982-b758-0da78bbd07f1", "Текущие", AccountValueGroup.Instant,
                BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetCurrentErrors");

        private static readonly DriverPropertyParamDataInfo errorsSavedParam =
            new DriverPropertyParamDataInfo("842729f0-76e1-4b9b-bb1f-8ae5df9ff823", "Накопленные",
                AccountValueGroup.Instant, BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1),
                "NetSavedErrors");

        private static readonly ParamGroupInfo flowControlGroup =
            new ParamGroupInfo("3b32bc33-6b17-4860-83a3-791ea89bad78", "Порог контроля расхода");

        /// <summary>
        /// Both thresholds are read-write configuration values in cubic meters per hour under
        /// flowControlGroup.
        /// </summary>
        private static readonly DriverPropertyParamDataInfo flowControlMinThreshold =
            new DriverPropertyParamDataInfo("f708db31-5714-4fe6-9c78-76132877ed89", "Минимум",
                ConfigValueGroup.Default, RealValueFormat.Default, ValueUnit.CubicMeterPerHour, new ParamVisualInfo(1),
                "NetMinimumFlowControlThreshold");

        private static readonly DriverPropertyParamDataInfo flowControlMaxThreshold =
            new DriverPropertyParamDataInfo("0803b502-9b2d-4682-a8e4-9d3054b365c5", "Максимум",
                ConfigValueGroup.Default, RealValueFormat.Default, ValueUnit.CubicMeterPerHour, new ParamVisualInfo(1),
                "NetMaximumFlowControlThreshold");

        private static readonly ParamGroupInfo configErrorsGroup =
            new ParamGroupInfo("a3b15628-f7c1-43bf-b3d7-46edbe970b1e", "Ошибки");

        /// <summary>
        /// Reads the same driver property as errorsSavedParam, but as a read-write configuration
        /// value in its own group.
        /// </summary>
        private static readonly DriverPropertyParamDataInfo configErrorsSavedParam =
            new DriverPropertyParamDataInfo("32f3d2bc-7548-419c-b9c1-238d6adc13fc", "Накопленные ошибки",
                ConfigValueGroup.Default, BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1),
                "NetSavedErrors");

        /// <summary>
        /// Fixed parameter list built once in the static constructor; ParamSet yields it for every
        /// instance.
        /// </summary>
        private static readonly IList<ParamKindInfo> parameters;

        private const string NAME_ITEM_AVAILABLE_INTERFACES = "Интерфейс";

        private static readonly ParamGroupInfo connectionInterfacesGroup =
            new ParamGroupInfo("0f343f66-e07c-4676-8954-1760042109ce", "Интерфейсы подключения");

        /// <summary>
        /// Listed only in versionSpecificParameters, so it reaches ParamSet only for the matching
        /// product and modification.
        /// </summary>
        private static readonly DriverPropertyParamDataInfo mBusAddressParam =
            new DriverPropertyParamDataInfo("e551e08c-249e-44e9-8a74-64ebda2b1f9f", "Сетевой адрес M-Bus",
                ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Empty, new ParamVisualInfo(1),
                "NetMBusAddress");

        /// <summary>
        /// Parameters gated by an exact product and modification pair; see ParamSet.
        /// </summary>
        private static readonly IList<VersionSpecificParameter> versionSpecificParameters;
        // ReSharper restore InconsistentNaming

        static ElectroWaterMeterModel()
        {
            // Each descriptor is attached to its group before the lists below use it, so the
            // groups are complete once any instance exists.
            mainGroup.AddChilds(new ParamBaseInfo[] {volumeParam});
            mainGroup.AddChilds(new ParamBaseInfo[] {consumptionParam});
            errorsGroup.AddChilds(new ParamBaseInfo[] {errorsCurrentParam});
            errorsGroup.AddChilds(new ParamBaseInfo[] {errorsSavedParam});
            flowControlGroup.AddChilds(new ParamBaseInfo[] {flowControlMinThreshold});
            flowControlGroup.AddChilds(new ParamBaseInfo[] {flowControlMaxThreshold});
            configErrorsGroup.AddChilds(new ParamBaseInfo[] {configErrorsSavedParam});
            connectionInterfacesGroup.AddChilds(new ParamBaseInfo[] {mBusAddressParam});

            // Each entry pairs a descriptor with a value kind; one descriptor can appear several
            // times, as volume does with four kinds.
            parameters = new[]
            {
                // Основное
                new ParamKindInfo(volumeParam, CurrentValueKind.ReadOnly),
                new ParamKindInfo(volumeParam, ArchiveValueKind.Hour1),
                new ParamKindInfo(volumeParam, ArchiveValueKind.Day1),
                new ParamKindInfo(volumeParam, ArchiveValueKind.Month1),
                new ParamKindInfo(consumptionParam, CurrentValueKind.ReadOnly),

                // Состояние устройства
                new ParamKindInfo(batteryVoltageParam, CurrentValueKind.ReadOnly),

                // Ошибки
                new ParamKindInfo(errorsCurrentParam, CurrentValueKind.ReadOnly),
                new ParamKindInfo(errorsSavedParam, CurrentValueKind.ReadOnly),

                // Настройки
                // Порог контроля расхода
                new ParamKindInfo(flowControlMinThreshold, CurrentValueKind.ReadWrite),
                new ParamKindInfo(flowControlMaxThreshold, CurrentValueKind.ReadWrite),

                // Ошибки
                new ParamKindInfo(configErrorsSavedParam, CurrentValueKind.ReadWrite)
            };

            // Only product 16 with modification 2 gets the M-Bus address parameter; modification 2
            // also maps to M-Bus in UpdateAvailableInterfaces.
            versionSpecificParameters = new[]
            {
                new VersionSpecificParameter(16, 2, new ParamKindInfo(mBusAddressParam, CurrentValueKind.ReadWrite))
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the first item whose Header equals name, or null when there is none; every
        /// caller returns early on null.
        /// </summary>
        protected View.Pulsar.SummaryInfoModel.DashboardItem GetDashboardItemByName(
            View.Pulsar.SummaryInfoModel.DashboardModel dashboard, string name) =>
            dashboard.Items.FirstOrDefault(i => i.Header.Equals(name));

        /// <summary>
        /// Turns a raw uint error mask into flags; ReadErrors calls it once for the current mask
        /// and once for the saved mask.
        /// </summary>
        protected abstract ElectroWaterMeterModel.Errors EncodeErrors(uint errorMask);

        /// <summary>
        /// Called for each device read, so every read works through its own driver instance.
        /// </summary>
        public abstract ElectroWaterMeterDriver CreateDriver();

        #endregion

        #endregion

        #region Summary information

        #region Data

        /// <summary>
        /// Header texts for the error items; UpdateErrorsDashboardItems looks the items up by these
        /// exact strings.
        /// </summary>
        private const string NAME_ITEM_ERROR_RESET = "Сброс";
        private const string NAME_ITEM_ERROR_HARDWARE_MALFUNCTION = "Аппаратная неисправность";
        private const string NAME_ITEM_ERROR_LOW_BATTERY = "Разряд батареи";
        private const string NAME_ITEM_ERROR_RADIO_UNIT = "Неисправность трансивера";
        private const string NAME_ITEM_ERROR_FLOW_METER = "Неисправность расходомера";
        private const string NAME_ITEM_ERROR_HIGH_CONSUMPTION = "Расход выше порога";
        private const string NAME_ITEM_ERROR_LOW_CONSUMPTION = "Расход ниже порога";
        private const string NAME_ITEM_ERROR_REVERSE_FLOW = "Обратный поток";
        private const string NAME_ITEM_ERROR_MAGNET_DETECTOR = "Поднесение магнита";

        /// <summary>
        /// Per-instance dashboards, inserted into summaryInfo by InitializeUiElements.
        /// </summary>
        private readonly View.Pulsar.SummaryInfoModel.DashboardModel modificationDashboard =
            new View.Pulsar.SummaryInfoModel.DashboardModel {Name = "Характеристики"};

        private readonly View.Pulsar.SummaryInfoModel.DashboardModel deviceStateDashboard =
            new View.Pulsar.SummaryInfoModel.DashboardModel {Name = "Состояние"};

        private readonly View.Pulsar.SummaryInfoModel.DashboardModel errorsDashboard =
            new View.Pulsar.SummaryInfoModel.DashboardModel {Name = "Ошибки (Текущие/Накопленные)"};

        #endregion

        #region Properties

        /// <summary>
        /// Cached readings; null means not read yet, which makes UpdateSummaryInfoHandler start a
        /// refresh instead of showing the cache.
        /// </summary>
        private string AvailableInterfaces { get; set; }
        private uint? Voltage { get; set; }
        private Errors CurrentErrors { get; set; }
        private Errors SavedErrors { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Runs once from the constructor. It adds one item per header, places the dashboards,
        /// wires the refresh commands and subscribes to summary requests.
        /// </summary>
        private void InitializeUiElements()
        {
            modificationDashboard.Add(NAME_ITEM_AVAILABLE_INTERFACES);

            deviceStateDashboard.Add(NAME_ITEM_BATTERY_VOLTAGE);

            errorsDashboard.Add(NAME_ITEM_ERROR_RESET);
            errorsDashboard.Add(NAME_ITEM_ERROR_HARDWARE_MALFUNCTION);
            errorsDashboard.Add(NAME_ITEM_ERROR_LOW_BATTERY);
            errorsDashboard.Add(NAME_ITEM_ERROR_RADIO_UNIT);
            errorsDashboard.Add(NAME_ITEM_ERROR_FLOW_METER);
            errorsDashboard.Add(NAME_ITEM_ERROR_HIGH_CONSUMPTION);
            errorsDashboard.Add(NAME_ITEM_ERROR_LOW_CONSUMPTION);
            errorsDashboard.Add(NAME_ITEM_ERROR_REVERSE_FLOW);
            errorsDashboard.Add(NAME_ITEM_ERROR_MAGNET_DETECTOR);

            // Inserting at indices 1 to 3 needs at least one dashboard already in
            // summaryInfo.Dashboards; the new ones follow it in this order.
            summaryInfo.Dashboards.Insert(1, modificationDashboard);
            summaryInfo.Dashboards.Insert(2, deviceStateDashboard);
            summaryInfo.Dashboards.Insert(3, errorsDashboard);

            // The device read is awaited first, so UpdateVoltageDashboardItem runs only after
            // Voltage has been set by ReadBatteryVoltage inside the connection task.
            deviceStateDashboard.RefreshCommand = new AsyncCommand(async () =>
            {
                await CreateConnectionTask(ReadBatteryVoltage);
                deviceStateDashboard.RefreshCommand.AsyncFinalize();
                UpdateVoltageDashboardItem();
            });

            // Same pattern as the voltage refresh: read both error masks, then rewrite all error
            // items.
            errorsDashboard.RefreshCommand = new AsyncCommand(async () =>
            {
                await CreateConnectionTask(ReadErrors);
                errorsDashboard.RefreshCommand.AsyncFinalize();
                UpdateErrorsDashboardItems();
            });

            // From here on each summary request goes through UpdateSummaryInfoHandler.
            SummaryInfoRequired += UpdateSummaryInfoHandler;
        }

        private void UpdateAvailableInterfaces()
        {
            // Only the last decimal digit of the modification selects the interface: modification
            // 32 gives 32 % 10 = 2, so "M-Bus"; digits 8 and 9 fall to the default text.
            switch (Version.Modification % 10)
            {
                case 0:
                    AvailableInterfaces = "Нет";
                    break;
                case 1:
                    AvailableInterfaces = "RS-485";
                    break;
                case 2:
                    AvailableInterfaces = "M-Bus";
                    break;
                case 3:
                    AvailableInterfaces = "IoT";
                    break;
                case 4:
                    AvailableInterfaces = "LoRa WAN";
                    break;
                case 5:
                    AvailableInterfaces = "Импульсный выход";
                    break;
                case 6:
                    AvailableInterfaces = "wM-Bus";
                    break;
                case 7:
                    AvailableInterfaces = "NB-IoT";
                    break;
                default:
                    AvailableInterfaces = "Неизвестный интерфейс";
                    break;
            }

            // The interface text is stored even when the dashboard item is missing; only the
            // display is skipped.
            var item = GetDashboardItemByName(modificationDashboard, NAME_ITEM_AVAILABLE_INTERFACES);
            if (item == null) return;
            item.Content = AvailableInterfaces;
        }

        private void UpdateVoltageDashboardItem()
        {
            var item = GetDashboardItemByName(deviceStateDashboard, NAME_ITEM_BATTERY_VOLTAGE);
            if (item == null) return;
            // A Voltage of 3600 shows as "3600 мВ"; null shows the not-available placeholder.
            item.Content = Voltage.HasValue ? $"{Voltage} мВ" : "н/д";
        }

        private void UpdateErrorsDashboardItems()
        {
            // Each item shows "current / saved" and needs both sets; if either is null, every item
            // shows the placeholder. A missing item returns early and leaves the later items
            // unchanged.
            var item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_RESET);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.Reset.ToLocalizedString() + " / " + SavedErrors.Reset.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_HARDWARE_MALFUNCTION);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.HardwareMalfunction.ToLocalizedString() + " / " +
                  SavedErrors.HardwareMalfunction.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_LOW_BATTERY);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.LowBatteryVoltage.ToLocalizedString() + " / " +
                  SavedErrors.LowBatteryVoltage.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_RADIO_UNIT);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.Transceiver.ToLocalizedString() + " / " + SavedErrors.Transceiver.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_FLOW_METER);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.FlowMeter.ToLocalizedString() + " / " + SavedErrors.FlowMeter.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_HIGH_CONSUMPTION);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.ConsumptionAboveThreshold.ToLocalizedString() + " / " +
                  SavedErrors.ConsumptionAboveThreshold.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_LOW_CONSUMPTION);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.ConsumptionBelowThreshold.ToLocalizedString() + " / " +
                  SavedErrors.ConsumptionBelowThreshold.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_REVERSE_FLOW);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.ReverseFlow.ToLocalizedString() + " / " + SavedErrors.ReverseFlow.ToLocalizedString();
            item = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_MAGNET_DETECTOR);
            if (item == null) return;
            item.Content = CurrentErrors == null || SavedErrors == null
                ? "н/д"
                : CurrentErrors.MagnetDetector.ToLocalizedString() + " / " +
                  SavedErrors.MagnetDetector.ToLocalizedString();
        }

        /// <summary>
        /// Interfaces are always recomputed from Version; voltage and errors are shown from the
        /// cache when present, otherwise their refresh command is run to read them from the device.
        /// </summary>
        private void UpdateSummaryInfoHandler()
        {
            UpdateAvailableInterfaces();
            if (Voltage.HasValue)
                UpdateVoltageDashboardItem();
            else
                RelayCommandHelper.SafeExecute(deviceStateDashboard.RefreshCommand);
            // Both sets must be present, because ReadErrors fills them together and the display
            // pairs them.
            if (CurrentErrors != null && SavedErrors != null)
                UpdateErrorsDashboardItems();
            else
                RelayCommandHelper.SafeExecute(errorsDashboard.RefreshCommand);
        }

        #endregion

        #endregion

        #region Device driver type

        #region Methods

        /// <summary>
        /// Runs inside a connection task started by the voltage refresh command; it sets Voltage
        /// from the driver's NetBatteryVoltage property.
        /// </summary>
        private void ReadBatteryVoltage()
        {
            var driver = CreateDriver();
            Log.Message($"Чтение напряжения батареи устройства «{this}»...");
            Voltage = driver.NetBatteryVoltage;
            Log.Message("Напряжение батареи успешно прочитано");
        }

        /// <summary>
        /// Both masks come from one driver instance and are decoded by the subclass's EncodeErrors
        /// before being cached.
        /// </summary>
        private void ReadErrors()
        {
            var driver = CreateDriver();
            Log.Message($"Чтение информации об ошибках устройства «{this}»...");
            CurrentErrors = EncodeErrors(driver.NetCurrentErrors);
            SavedErrors = EncodeErrors(driver.NetSavedErrors);
            Log.Message("Информация об ошибках устройства успешно прочитана");
        }

        #endregion

        #region Classes

        /// <summary>
        /// One flag per error dashboard item; a subclass's EncodeErrors sets them from a device
        /// mask, and UpdateErrorsDashboardItems reads each one for the current and the saved set.
        /// </summary>
        protected class Errors
        {
            #region Properties

            public bool HardwareMalfunction { get; set; }

            public bool Reset { get; set; }

            public bool LowBatteryVoltage { get; set; }

            public bool Transceiver { get; set; }

            public bool FlowMeter { get; set; }

            public bool ConsumptionAboveThreshold { get; set; }

            public bool ConsumptionBelowThreshold { get; set; }

            public bool ReverseFlow { get; set; }

            public bool MagnetDetector { get; set; }

            #endregion
        }

        #endregion

        #endregion

        #region Device model type

        #region Methods

        /// <summary>
        /// Sets the summary icon key, then builds the dashboards, which relies on summaryInfo
        /// already holding at least one dashboard.
        /// </summary>
        internal ElectroWaterMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
            summaryInfo.IconName = "016";
            InitializeUiElements();
        }

        /// <summary>
        /// The base class's driver hook uses the same subclass factory as the voltage and error
        /// reads.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver() => CreateDriver();

        public override string FriendlyName => GetFriendlyName(DeviceGroup.WaterMeter, Manufacturer.Pulsar);

        public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.WaterMeter);

        /// <summary>
        /// Built lazily on each enumeration, so the version check uses Version at that moment.
        /// Order: base parameters, the fixed list, then matching version-specific ones.
        /// </summary>
        public override IEnumerable<ParamKindInfo> ParamSet
        {
            get
            {
                foreach (var param in base.ParamSet)
                    yield return param;
                foreach (var param in parameters)
                    yield return param;
                // Both numbers must match exactly: product 16 with modification 2 adds the M-Bus
                // address, but modification 12 does not, even though 12 % 10 = 2 shows "M-Bus" on
                // the dashboard.
                foreach (var item in versionSpecificParameters)
                    if (Version.Product == item.Product && Version.Modification == item.Modification)
                        yield return item.Parameter;
            }
        }

        public override ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo(2);

        public override string ParamProviderName => ToString();

        #endregion

        #region Nested Types

        /// <summary>
        /// Immutable record that ties one parameter to a single product and modification pair.
        /// </summary>
        private class VersionSpecificParameter
        {
            #region Constructors

            public VersionSpecificParameter(int product, int modification, ParamKindInfo parameter)
            {
                Product = product;
                Modification = modification;
                Parameter = parameter;
            }

            #endregion

            #region Properties

            public int Product { get; }

            public int Modification { get; }

            public ParamKindInfo Parameter { get; }

            #endregion
        }

        #endregion

        #endregion
    }
}
