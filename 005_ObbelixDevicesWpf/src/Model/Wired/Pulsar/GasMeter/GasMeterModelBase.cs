/*
 * Builds the desktop model of a Pulsar membrane gas meter. It reads the serial number, network
 * address and passport version from a property storage and fills the summary dashboards and
 * documents. From the digits of the device Version it decides which parameters, journal events and
 * dashboards apply. The parameter descriptors are built once in the static SharedParams
 * constructor and shared by every instance; ParamSet then picks lists from them per instance, by
 * software number, valve presence and radio hardware. Derived models adjust behaviour through
 * virtual hooks for the icon, documents, radio name, driver, extra parameters, extra events and
 * masks. Day and month archive reads on channels are pulled out of the task list and read here in
 * chunks before the base class handles the remaining tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter.Components;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter;

/// <summary>
/// Abstract base for the gas meter models. Its constructor is internal, so only types in the same
/// assembly (or one granted internal access) can derive from it. The three attributes are markers
/// read elsewhere; this class adds no code for them.
/// </summary>
[PulsarDeviceSupportPassword]
[PulsarDeviceSupportDateTime]
[PulsarDeviceSupportNetAddress]
public abstract class GasMeterModelBase : PulsarIotDeviceModel, IPulsarSerialResponsible, IVisualParamProvider {
    /// <summary>
    /// Set once in the constructor from serialNumberProperty. The private setter keeps code outside
    /// this class from changing it.
    /// </summary>
    public uint SerialNumber { get; private set; }
    /// <summary>
    /// Static descriptors shared by all instances. Each one is keyed by a fixed id and passed to
    /// storage.Get to pull a typed stored value: a uint here, and strings for the meter size and
    /// the passport version.
    /// </summary>
    protected static readonly UintPropertyDeviceInfo serialNumberProperty = new UintPropertyDeviceInfo("f0a5dc23-1586-480a-9813-87db66804b06");
    protected static readonly StringPropertyDeviceInfo meterSizeProperty = new StringPropertyDeviceInfo("733ABFE1-A1BA-46E7-B85D-754206B5E1E9");
    protected static readonly StringPropertyDeviceInfo versionInPassportProperty = new StringPropertyDeviceInfo("23ad8032-0c13-4467-fed9-f8312e79cd63");

    /// <summary>
    /// Per-instance dashboard titled "Характеристики". The constructor fills it with three rows and
    /// inserts it into summaryInfo.Dashboards.
    /// </summary>
    private readonly DashboardModel specificationsDashboard = new DashboardModel() { Name = "Характеристики" };

    public override string ParamProviderName => ToString();

    public override ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo(2);

    /// <summary>
    /// The base constructor runs first. This body depends on it having set up summaryInfo and
    /// Version, because HasValve and DetermineRadioModuleName read Version here.
    /// </summary>
    internal GasMeterModelBase(PropertyDeviceInfoStorage storage)
        : base(storage) {
        // GetIconName is virtual and is called from the constructor. An override therefore runs
        // before the derived constructor body and must not depend on fields that body sets. The
        // same applies to ConfigureDocuments and DetermineRadioModuleName below.
        summaryInfo.IconName = GetIconName();
        SerialNumber = storage.Get(serialNumberProperty);
        Address = storage.Get(AddressProperty);
        string friendlyVersion = storage.Get(versionInPassportProperty);
        // The lambda ignores its argument and returns the passport string captured here. The
        // version shown is this stored text, whatever version value is passed in.
        summaryInfo.VersionStringFormat = (version) => friendlyVersion;

        // Documents are added before the dashboards are touched. A derived model overrides
        // ConfigureDocuments to replace or extend the two default PDF entries.
        ConfigureDocuments();

        string radioModuleName = DetermineRadioModuleName();
        // Rows in order: meter size read from storage, valve presence as a localized yes/no from
        // HasValve, and the radio module name worked out above.
        specificationsDashboard.Add("Типоразмер", storage.Get(meterSizeProperty));
        specificationsDashboard.Add("Запорный клапан", BooleanHelper.ToLocalizedString(HasValve));
        specificationsDashboard.Add("Радиомодуль", radioModuleName);
        // Index 1 places the specifications dashboard right after the first dashboard already in
        // the list. This assumes the base class put at least one dashboard there.
        summaryInfo.Dashboards.Insert(1, specificationsDashboard);

        // The errors dashboard is appended at the end, and only for software number 6 or higher.
        if (IsSoftwareYoungerOctober2024) {
            summaryInfo.Dashboards.Add(new ErrorsInfoDashboard(this));
        }
    }

    /// <summary>
    /// Default icon key. Derived models override it to show a different icon.
    /// </summary>
    protected virtual string GetIconName() => "051";

    /// <summary>
    /// Adds the operating manual and the error-decoding PDF. An override that skips the base call
    /// drops both.
    /// </summary>
    protected virtual void ConfigureDocuments() {
        summaryInfo.Documents.Add(new DocumentInfo("Руководство по эксплуатации", "051_user_manual.pdf"));
        summaryInfo.Documents.Add(new DocumentInfo("Расшифровка ошибок", "051_errors_info.pdf"));
    }

    /// <summary>
    /// The last decimal digit of Modification picks the radio family. For family 1, the last digit
    /// of Hardware picks GSM or NBIOT. Example: Modification 31, Hardware 12 gives 1, then 2, so
    /// "NBIOT". Modification 42 gives "LORA". Modification 30 gives "нет радиомодуля". Modification
    /// 31 with Hardware 13 gives "н/д".
    /// </summary>
    protected virtual string DetermineRadioModuleName() {
        switch (Version.Modification % 10) {
            case 1:
                if (Version.Hardware % 10 == 1) {
                    return "GSM";
                }
                if (Version.Hardware % 10 == 2) {
                    return "NBIOT";
                }
                return "н/д";
            case 2:
                return "LORA";
            default:
                return "нет радиомодуля";
        }
    }

    public override string FriendlyName => GetFriendlyName(DeviceGroup.GasMeter, Manufacturer.Pulsar);

    public override string SmallIconKey => DeviceGroup.GasMeter.GetIconKey();

    /// <summary>
    /// Driver creation is a chain. The base asks CreatePulsarDriver, which delegates to
    /// CreateBaseDriver, so a derived model swaps in a MembraneGasMeterDriver subtype in one place.
    /// The public CreateDriver returns the same typed driver, and the archive reader below uses it.
    /// </summary>
    protected override PulsarDeviceDriver CreatePulsarDriver() => CreateBaseDriver();

    protected virtual MembraneGasMeterDriver CreateBaseDriver() => CreateDriver<MembraneGasMeterDriver>();

    public MembraneGasMeterDriver CreateDriver() => CreateBaseDriver();

    /// <summary>
    /// A valve is present when the software number is 12 or higher, or when the tens digit of
    /// Modification is 1. Example: Modification 113 gives 113 / 10 = 11 and 11 % 10 = 1, so true.
    /// Modification 21 on software 9 gives 2, so false.
    /// </summary>
    public virtual bool HasValve => Version.Software >= 12 || (Version.Modification / 10) % 10 == 1;
    /// <summary>
    /// These software-number thresholds (3, 5, 6, 8, 9, 12) gate the constructor, ParamSet,
    /// GetEvents and ExecuteParamTask. All are virtual, so a derived model can move a feature to
    /// other versions consistently.
    /// </summary>
    public virtual bool IsSoftwareYoungerJanuary2024 => Version.Software >= 3;
    public virtual bool IsSoftwareYoungerMay2024 => Version.Software >= 5;
    public virtual bool IsSoftwareYoungerOctober2024 => Version.Software >= 6;
    protected virtual bool HasSoftware8Features => Version.Software >= 8;
    protected virtual bool HasSoftware9Features => Version.Software >= 9;
    protected virtual bool HasSoftware12Features => Version.Software >= 12;
    /// <summary>
    /// True for software 9 at revision 10 or above, and for any software above 9. Examples: 9.9
    /// gives false, 9.10 gives true, 10.0 gives true. GetEvents uses it to choose which battery
    /// voltage thresholds the event texts state.
    /// </summary>
    protected virtual bool HasUpdatedEnergyConsumption => (Version.Software == 9 && Version.Revision >= 10) || Version.Software > 9;

    /// <summary>
    /// The explicit static constructor runs once, before any member of this class is first used.
    /// All model instances therefore share the same descriptor objects and lists, and ParamSet only
    /// chooses which of them to yield.
    /// </summary>
    protected static class SharedParams {
        /// <summary>
        /// Always yielded by ParamSet. The lists below are yielded only under conditions:
        /// ValveParameters with HasValve, GSMParameters for certain radio hardware,
        /// ArchiveControlOffsetParameters and SubstitutionChannels from software 3,
        /// SubstitutionParameters below software 3, May2024Parameters from software 5, and
        /// Software12Parameters from software 12.
        /// </summary>
        internal static readonly IList<ParamKindInfo> Parameters;
        internal static readonly IList<ParamKindInfo> ValveParameters;
        internal static readonly IList<ParamKindInfo> GSMParameters;
        /// <summary>
        /// The single descriptors are yielded on their own, because each has its own combination of
        /// version and valve conditions.
        /// </summary>
        internal static readonly ParamKindInfo IsClosingValveWhenIncreasedConsumption;
        internal static readonly IList<ParamKindInfo> ArchiveControlOffsetParameters;
        internal static readonly IList<ParamKindInfo> SubstitutionParameters;
        internal static readonly ParamKindInfo IsUseSubstitutionConsumption;
        internal static readonly ParamKindInfo IsUseSubstitutionMaximumConsumption;
        internal static readonly IList<ParamKindInfo> SubstitutionChannels;
        internal static readonly IList<ParamKindInfo> May2024Parameters;
        internal static readonly IList<ParamKindInfo> Software12Parameters;
        internal static readonly ParamKindInfo IsValveWorkingProhibited;
        internal static readonly ParamKindInfo MagneticFieldErrorDetectionTime;
        internal static readonly ParamKindInfo IsClosingValveWhenMagnetFieldDetected;

        /// <summary>
        /// Every list must exist before the blocks below add to it. Moving an Add above these
        /// assignments would hit a null list.
        /// </summary>
        static SharedParams() {
            Parameters = new List<ParamKindInfo>();
            ValveParameters = new List<ParamKindInfo>();
            GSMParameters = new List<ParamKindInfo>();
            ArchiveControlOffsetParameters = new List<ParamKindInfo>();
            SubstitutionParameters = new List<ParamKindInfo>();
            SubstitutionChannels = new List<ParamKindInfo>();
            May2024Parameters = new List<ParamKindInfo>();
            Software12Parameters = new List<ParamKindInfo>();

            {
                // The shared Pulsar group. Items attached with group.AddChilds sit directly under
                // it; the later blocks build their own subgroups.
                ParamGroupInfo group = PulsarDeviceModel.SharedParamGroup;

                {
                    // A driver-property parameter names a driver property by string, here
                    // "NetSerialNumber". The channel parameters below instead hold a channel
                    // object from MembraneGasMeterDriver.
                    BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("9c5fbe7e-268f-4804-865f-9373cf0b965b", "Заводской номер", AccountValueGroup.Instant,
                        UnsignedValueFormat.Rank8, ValueUnit.Empty, new ParamVisualInfo(1.2), "NetSerialNumber");
                    group.AddChilds(info);
                    Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                }

                {
                    // Read-only valve state with three values: 0 open, 1 closed, 2 switching. It
                    // goes into ValveParameters, so it shows only when HasValve is true.
                    Dictionary<int, string> valveConditionVariantsDictionary = new Dictionary<int, string> { [0] = "Открыт", [1] = "Закрыт", [2] = "Переключается" };
                    BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("7740a971-5fa8-47ce-a888-2c0a778c492f", "Состояние клапана", AccountValueGroup.Instant,
                        new VariantValueFormat(valveConditionVariantsDictionary), ValueUnit.Empty, new ParamVisualInfo(1.3), "NetValveCondition");
                    group.AddChilds(info);
                    ValveParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                }

                {
                    // The error channel is formatted as a bit mask through the static ErrorMask
                    // table. An override of GetErrorMask in a derived model does not change how
                    // this channel is displayed. The current value is read-only and comes with
                    // hourly, daily and monthly archives.
                    ChannelParamDataInfo info = new ChannelParamDataInfo("0c4baf93-0bfe-4fcf-a166-2f69e8151788", "Ошибки", AccountValueGroup.Interval,
                        new ErrorMaskValueFormat(ErrorMask), ValueUnit.Empty, new ParamVisualInfo(4.2), MembraneGasMeterDriver.ErrorsChannelInfo);
                    Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    Parameters.AddRange(GetArchiveKinds(info));
                }

                {
                    // Gas temperature is the only channel here whose current value is ReadWrite.
                    // Like the error channel, it adds three archive kinds.
                    ChannelParamDataInfo info = new ChannelParamDataInfo("913fa660-9207-447d-8d63-4d58395c07ea", "Температура газа", AccountValueGroup.Instant,
                        RealValueFormat.Rank2, ValueUnit.Celsius, new ParamVisualInfo(1.4), MembraneGasMeterDriver.GasTemperatureChannelInfo);
                    Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    Parameters.AddRange(GetArchiveKinds(info));
                }

                {
                    // Standard volume (3 decimals) and working volume (4 decimals), both integral
                    // channels. Each contributes four entries: the current value plus the hourly,
                    // daily and monthly archives.
                    ParamGroupInfo subgroup = new ParamGroupInfo("5575a7fe-b276-4bf7-af40-0a3d7d5eb82d", "Объёмы");

                    {
                        ChannelParamDataInfo info = new ChannelParamDataInfo("1505aca7-cd57-4730-acde-64467e900491", "Объем стандартный", AccountValueGroup.Integral,
                            RealValueFormat.Rank3, ValueUnit.CubicMeter, new ParamVisualInfo(1.3), MembraneGasMeterDriver.VolumeChannelInfo);
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                        Parameters.AddRange(GetArchiveKinds(info));
                    }

                    {
                        ChannelParamDataInfo info = new ChannelParamDataInfo("33b4e50b-de7b-4d17-bfdf-4cc55d0d2269", "Объем рабочий", AccountValueGroup.Integral,
                            RealValueFormat.Rank4, ValueUnit.CubicMeter, new ParamVisualInfo(1.9), MembraneGasMeterDriver.VolumeWithoutCorrectionChannelInfo);
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                        Parameters.AddRange(GetArchiveKinds(info));
                    }
                }

                {
                    // Flow rates come from driver properties, not channels, so no archive kinds
                    // are added for them.
                    ParamGroupInfo subgroup = new ParamGroupInfo("85e34dd6-bff8-4907-9a83-4583f80c5e82", "Расходы");

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("705e9fb2-533d-4e46-ba59-9b4486daea50", "Расход стандартный", AccountValueGroup.Integral,
                            RealValueFormat.Rank3, ValueUnit.CubicMeterPerHour, new ParamVisualInfo(1.3), "NetConsumption");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("713681fc-6791-47d5-a9a8-ae8d24dfda25", "Расход рабочий", AccountValueGroup.Integral,
                            RealValueFormat.Rank3, ValueUnit.CubicMeterPerHour, new ParamVisualInfo(2), "NetConsumptionWithoutCorrection");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }
                }

                {
                    // Battery and supercapacitor voltages, read-only and in millivolts.
                    ParamGroupInfo subgroup = new ParamGroupInfo("0d71eabb-9317-4b8b-a712-7e14ba224bbf", "Напряжения");

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("fe897b0a-8272-49c6-b554-3181fe923d21", "Напряжение батареи", AccountValueGroup.Instant,
                            UnsignedValueFormat.Default, ValueUnit.Millivolt, new ParamVisualInfo(1.65), "NetBatteryVoltage");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("47367890-85bb-4352-af1a-c8914d5345ed", "Напряжение суперконденсатора", AccountValueGroup.Instant,
                            UnsignedValueFormat.Default, ValueUnit.Millivolt, new ParamVisualInfo(2), "NetSupercapacitorVoltage");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }
                }

                {
                    // Hour counters. Only normal operation time is a channel; the time with errors
                    // is limited to the range 0 to 999999 hours.
                    ParamGroupInfo subgroup = new ParamGroupInfo("117a1e7a-55e0-4d34-ac79-bdac5d4c694a", "Счетчики часов");

                    {
                        ChannelParamDataInfo info = new ChannelParamDataInfo("11bec143-47b0-4588-86c3-9a378f087074", "Время нормальной работы", AccountValueGroup.Integral,
                            UnsignedValueFormat.Default, ValueUnit.Hour, new ParamVisualInfo(2), MembraneGasMeterDriver.NormalOperationDurationChannelInfo);
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }

                    {
                        // This display range of 0 to 999999 applies to this counter only; the
                        // other counters use UnsignedValueFormat.Default.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("23b9cdfc-4f5e-4e34-8b8f-eda8c7c8d7f4", "Время работы с ошибками", AccountValueGroup.Integral,
                            new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(0), ValueData.FromUnsigned(999999)), format: "D"), ValueUnit.Hour, new ParamVisualInfo(2), "NetWorkingDurationWithErrors");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("f6a7b139-8e13-4931-bbe1-2f4a9a75216c", "Наработка", AccountValueGroup.Integral,
                            UnsignedValueFormat.Default, ValueUnit.Hour, new ParamVisualInfo(1.5), "NetWorkingDuration");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }
                }

                {
                    // The only entry of GSMParameters. ParamSet shows it for the radio hardware
                    // selected by its Hardware/Modification check.
                    ParamGroupInfo subgroup = new ParamGroupInfo("b8d926b4-601a-40dc-aaa4-60de0a4c13ff", "2G/NbIot модуль");

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("e63cef46-fd34-4418-8b4b-fe0c46285257", "Общее время работы", AccountValueGroup.Integral,
                            UnsignedValueFormat.Default, ValueUnit.Second, new ParamVisualInfo(1.8), "NetGSMTotalWorkingTime");
                        subgroup.AddChilds(info);
                        GSMParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadOnly));
                    }
                }

                {
                    // Configurable timers with their own ranges. Optical port shutdown takes 20 to
                    // 120 s and goes into Parameters. Increased-consumption detection takes 1 to
                    // 5270400 min and goes into the software-5 list. Magnetic-field detection
                    // takes 0 to 604800 s and is kept as a single descriptor for software 9.
                    ParamGroupInfo subgroup = new ParamGroupInfo("4c99ea2c-65ad-40ab-942c-ef18a835c02d", "Таймеры");

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("5e20c86d-4458-41a4-849f-1380d5ebf430", "Время отключения оптопорта", ConfigValueGroup.Default,
                            new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(20), ValueData.FromUnsigned(120)), format: "D"), ValueUnit.Second, new ParamVisualInfo(1), "NetOpticalPortShutdownTime");
                        subgroup.AddChilds(info);
                        Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("658123c4-d4cd-4b1c-b897-1be79fe9ea4c", "Время определения ошибки предельного расхода", ConfigValueGroup.Default,
                            new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(1), ValueData.FromUnsigned(5270400)), format: "D"), ValueUnit.Minute, new ParamVisualInfo(1), "NetDetectIncreasedConsumptionErrorTime");
                        subgroup.AddChilds(info);
                        May2024Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("2b6c7b30-4633-4e4a-a819-4258d20b7e37", "Время определения ошибки магнитного поля", ConfigValueGroup.Default,
                            new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(0), ValueData.FromUnsigned(604800)), format: "D"), ValueUnit.Second, new ParamVisualInfo(1), "NetMagneticFieldErrorDetectionTime");
                        subgroup.AddChilds(info);
                        MagneticFieldErrorDetectionTime = new ParamKindInfo(info, CurrentValueKind.ReadWrite);
                    }
                }


                {
                    // This group holds two forms of the same three substitution values. The driver
                    // properties form SubstitutionParameters, used below software 3. The channels
                    // with archives form SubstitutionChannels, used from software 3. Both forms
                    // share the ranges: temperature −25 to 55 °C, pressure 70 to 120 kPa,
                    // compressibility 0.1 to 1.
                    ParamGroupInfo subgroup = new ParamGroupInfo("dd2fbd42-6dc3-46f9-95f8-4beb9490d801", "Подстановочные параметры");

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("2082bd9f-d312-4b29-ba57-14e2499cf13c", "Температура газа", ConfigValueGroup.Default,
                            new RealValueFormat(2, new ValueRange(ValueData.FromReal(-25), ValueData.FromReal(55))), ValueUnit.Celsius, new ParamVisualInfo(1), "NetSubstitutionGasTemperature");
                        subgroup.AddChilds(info);
                        SubstitutionParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("5aa0cf6d-eb15-43f8-b792-9e54c1ea2fd0", "Давление газа", ConfigValueGroup.Default,
                            new RealValueFormat(3, new ValueRange(ValueData.FromReal(70), ValueData.FromReal(120))), new ValueUnit("кПа"), new ParamVisualInfo(1), "NetSubstitutionGasPressure");
                        subgroup.AddChilds(info);
                        SubstitutionParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("71a1e284-3582-4a4f-bb34-c92e1ccf29f8", "Коэффициент сжимаемости газа", ConfigValueGroup.Default,
                            new RealValueFormat(3, new ValueRange(ValueData.FromReal(0.1), ValueData.FromReal(1))), ValueUnit.Empty, new ParamVisualInfo(1), "NetSubstitutionGasCompressibilityFactor");
                        subgroup.AddChilds(info);
                        SubstitutionParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        // Channel form of the substitution temperature, in SharedValueGroup. It
                        // brings its three archive kinds along, so each substitution channel adds
                        // four entries.
                        ChannelParamDataInfo info = new ChannelParamDataInfo("0262893a-79d6-4c6f-a1d0-cd2e427c80d2", "Температура газа", SharedValueGroup.Default,
                            new RealValueFormat(2, new ValueRange(ValueData.FromReal(-25), ValueData.FromReal(55))), ValueUnit.Celsius, new ParamVisualInfo(2), MembraneGasMeterDriver.SubstitutionGasTemperatureChannelInfo);
                        subgroup.AddChilds(info);
                        SubstitutionChannels.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                        SubstitutionChannels.AddRange(GetArchiveKinds(info));
                    }

                    {
                        ChannelParamDataInfo info = new ChannelParamDataInfo("3d1212b6-4385-42a9-ba22-28dd62448769", "Давление газа", SharedValueGroup.Default,
                            new RealValueFormat(3, new ValueRange(ValueData.FromReal(70), ValueData.FromReal(120))), new ValueUnit("кПа"), new ParamVisualInfo(2), MembraneGasMeterDriver.SubstitutionGasPressureChannelInfo);
                        subgroup.AddChilds(info);
                        SubstitutionChannels.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                        SubstitutionChannels.AddRange(GetArchiveKinds(info));
                    }

                    {
                        ChannelParamDataInfo info = new ChannelParamDataInfo("98618aa6-3d48-4b3e-baac-1e18a84ad8b5", "Коэффициент сжимаемости газа", SharedValueGroup.Default,
                            new RealValueFormat(3, new ValueRange(ValueData.FromReal(0.1), ValueData.FromReal(1))), ValueUnit.Empty, new ParamVisualInfo(2.5), MembraneGasMeterDriver.SubstitutionGasCompressibilityFactorChannelInfo);
                        subgroup.AddChilds(info);
                        SubstitutionChannels.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                        SubstitutionChannels.AddRange(GetArchiveKinds(info));
                    }

                    {
                        // Yes/no flag for the Qmin substitution. ParamSet yields it for every
                        // version.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("f28ff1ba-f383-4fba-8e49-19d391f71719", "Использовать подстановочное\nзначение расхода (Qmin)", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsUseSubstitutionConsumption");
                        subgroup.AddChilds(info);
                        IsUseSubstitutionConsumption = new ParamKindInfo(info, CurrentValueKind.ReadWrite);
                    }

                    {
                        // Real value from 0 to 100 m3/h. Its SubstitutionValueVisualInfo carries
                        // separate captions for the enable option and for the value.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("b569dbb3-41a0-4768-b539-78eaf1d189e1", "Использовать подстановочное значение расхода (Qmax)", ConfigValueGroup.Default,
                            new RealValueFormat(3, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(100))), new ValueUnit("м3/ч"), new ParamVisualInfo(1, new SubstitutionValueVisualInfo(true, "Использовать подстановочное значение расхода (Qmax)", "Подстановочное значение расхода (Qmax)")), "NetSubstitutionMaximumConsumption");
                        subgroup.AddChilds(info);
                        IsUseSubstitutionMaximumConsumption = new ParamKindInfo(info, CurrentValueKind.ReadWrite);
                    }
                }

                {
                    ParamGroupInfo subgroup = new ParamGroupInfo("ec06c013-4eaa-49d8-a1cc-d3e2d5b89703", "Управление запорным клапаном");

                    {
                        Dictionary<int, string> valveCommandsVariantsDictionary = new Dictionary<int, string> { [0] = "Открыт", [1] = "Закрыт" };
                        // Same driver property "NetValveCondition" as the read-only state above,
                        // but write-only and limited to 0 and 1, so "switching" cannot be sent as
                        // a command. Both descriptors land in ValveParameters and appear together.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("4CED7D74-6013-46D3-AAEE-4FCAB92B773E", "Сменить состояние клапана на", ConfigValueGroup.Default,
                            new VariantValueFormat(valveCommandsVariantsDictionary), ValueUnit.Empty, new ParamVisualInfo(1), "NetValveCondition");
                        subgroup.AddChilds(info);
                        ValveParameters.Add(new ParamKindInfo(info, CurrentValueKind.WriteOnly));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("311dce90-7dc8-4dca-bd6c-16c1f516d883", "Закрыть при разряде батареи", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsClosingValveWhenBatteryDischarged");
                        subgroup.AddChilds(info);
                        ValveParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("3a9a17af-1f1f-4265-89d5-477665f75820", "Закрыть при вскрытии батарейного отсека", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsClosingValveWhenBatteryModuleOpen");
                        subgroup.AddChilds(info);
                        ValveParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        // Kept as a single descriptor because ParamSet shows it only when a valve
                        // is present and the software number is 3 or higher.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("efeeb071-84a2-44ac-b2f2-4f76a4059475", "Закрыть при предельном расходе", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsClosingValveWhenIncreasedConsumption");
                        subgroup.AddChilds(info);
                        IsClosingValveWhenIncreasedConsumption = new ParamKindInfo(info, CurrentValueKind.ReadWrite);
                    }

                    {
                        // Yielded only for software 6 or higher with a valve.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("2370d742-8d41-44e8-9ddf-34dd10e910df", "Запретить работу клапана", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsValveWorkingProhibited");
                        subgroup.AddChilds(info);
                        IsValveWorkingProhibited = new ParamKindInfo(info, CurrentValueKind.ReadWrite);
                    }

                    {
                        // Yielded only for software 9 or higher with a valve.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("122c78a3-f962-418d-aaba-fcc1680ad33f", "Закрыть при обнаружении\nмагнитного поля", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsClosingValveWhenMagnetFieldDetected");
                        subgroup.AddChilds(info);
                        IsClosingValveWhenMagnetFieldDetected = new ParamKindInfo(info, CurrentValueKind.ReadWrite);
                    }

                    {
                        // Goes into Software12Parameters, which has no valve check of its own.
                        // Software 12 already makes HasValve true in this class.
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("bd70e0ef-51b8-4772-b34b-eb8bc120c16d", "Закрыть при вскрытии корпуса", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsClosingValveWhenCaseOpened");
                        subgroup.AddChilds(info);
                        Software12Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }
                }

                {
                    ParamGroupInfo subgroup = new ParamGroupInfo("bcc16e45-c21d-484f-8f3a-61e17f922d28", "Формирование архивов");

                    {
                        // The loop stops before 29, so the offered days are 1 to 28. Each key
                        // equals its label.
                        Dictionary<int, string> dayVariantsDictionary = new Dictionary<int, string>();
                        for (int i = 1; i < 29; ++i) {
                            dayVariantsDictionary.Add(i, i.ToString());
                        }
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("26b6a131-7fcd-4286-88e1-f43f26ec8451", "День формирования месячной записи", ConfigValueGroup.Default,
                            new VariantValueFormat(dayVariantsDictionary), ValueUnit.Empty, new ParamVisualInfo(1), "NetDayArchiveControlOffset");
                        subgroup.AddChilds(info);
                        ArchiveControlOffsetParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        // Hours 0 to 23, labelled by string.Format. For example, key 7 shows as
                        // "7:00".
                        Dictionary<int, string> hourVariantsDictionary = new Dictionary<int, string>();
                        for (int i = 0; i < 24; ++i) {
                            hourVariantsDictionary.Add(i, string.Format("{0}:00", i));
                        }
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("ad394f6f-58ac-4506-b7c3-e2d8310f1a6b", "Час формирования суточной записи\n(контрактный час)", ConfigValueGroup.Default,
                            new VariantValueFormat(hourVariantsDictionary), ValueUnit.Empty, new ParamVisualInfo(1), "NetHourArchiveControlOffset");
                        subgroup.AddChilds(info);
                        ArchiveControlOffsetParameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }
                }

                {
                    // Extra-session triggers. The first four go into the software-5 list; the
                    // case-opened trigger goes into the software-12 list.
                    ParamGroupInfo subgroup = new ParamGroupInfo("a512dfab-35be-48c9-97d5-67821e8a69b6", "Внеочередной сеанс связи");

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("41ddec05-5ad6-43db-a18a-d3c02381dfce", "При предельном расходе", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsCreateNetworkSessionWhenIncreasedConsumption");
                        subgroup.AddChilds(info);
                        May2024Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("ad51092c-39e3-4c29-b200-c5dfbfa4a70f", "При вскрытии батарейного отсека", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsCreateNetworkSessionWhenBatteryModuleOpen");
                        subgroup.AddChilds(info);
                        May2024Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("30a5c3b3-8661-4c2b-b48a-9c72b64edaff", "При температуре газа ниже рабочего диапазона", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsCreateNetworkSessionWhenLowGasTemperature");
                        subgroup.AddChilds(info);
                        May2024Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("d29fbaa0-5217-4522-aa30-8f853b63010e", "При температуре газа выше рабочего диапазона", ConfigValueGroup.Default,
                            BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsCreateNetworkSessionWhenHighGasTemperature");
                        subgroup.AddChilds(info);
                        May2024Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }

                    {
                        BaseDeviceModel.DriverPropertyParamDataInfo info = new BaseDeviceModel.DriverPropertyParamDataInfo("0a2ad90e-36ba-4a81-bc56-dd1def852082", "При вскрытии корпуса", ConfigValueGroup.Default,
                             BoolValueFormat.YesNo, ValueUnit.Empty, new ParamVisualInfo(1), "NetIsCreateNetworkSessionWhenCaseOpened");
                        subgroup.AddChilds(info);
                        Software12Parameters.Add(new ParamKindInfo(info, CurrentValueKind.ReadWrite));
                    }
                }
            }
        }

        /// <summary>
        /// Expands one parameter into its hourly, daily and monthly archive kinds. Together with
        /// the current-value kind added by the caller, each channel parameter yields four
        /// ParamKindInfo entries.
        /// </summary>
        private static ParamKindInfo[] GetArchiveKinds(ParamDataInfo parameter) => new ParamKindInfo[]
        {
            new ParamKindInfo(parameter, ArchiveValueKind.Hour1),
            new ParamKindInfo(parameter, ArchiveValueKind.Day1),
            new ParamKindInfo(parameter, ArchiveValueKind.Month1)
        };
    }

    /// <summary>
    /// An iterator, so the conditions are re-evaluated against Version on every enumeration. The
    /// order is: base entries, shared entries, version- and valve-dependent groups, and finally the
    /// derived hook.
    /// </summary>
    public override IEnumerable<ParamKindInfo> ParamSet {
        get {
            foreach (ParamKindInfo item in base.ParamSet) {
                yield return item;
            }

            foreach (ParamKindInfo item in SharedParams.Parameters) {
                yield return item;
            }

            // Valve entries need HasValve. The close-on-increased-consumption option also needs
            // software 3 or higher.
            if (HasValve) {
                foreach (ParamKindInfo item in SharedParams.ValveParameters) {
                    yield return item;
                }

                if (IsSoftwareYoungerJanuary2024) {
                    yield return SharedParams.IsClosingValveWhenIncreasedConsumption;
                }
            }

            // GSM entries show when the last digit of Hardware is 2, or when the last digits of
            // both Hardware and Modification are 1. Examples: Hardware 21 with Modification 11
            // gives yes; Hardware 21 with Modification 12 gives no; Hardware 22 gives yes for any
            // Modification.
            if (Version.Hardware % 10 == 2 || (Version.Hardware % 10 == 1 && Version.Modification % 10 == 1)) {
                foreach (ParamKindInfo item in SharedParams.GSMParameters) {
                    yield return item;
                }
            }

            // Exactly one substitution form is yielded. From software 3 it is the channels with
            // archives plus the archive day/hour options; below 3 it is the plain driver
            // properties.
            if (IsSoftwareYoungerJanuary2024) {
                foreach (ParamKindInfo item in SharedParams.SubstitutionChannels) {
                    yield return item;
                }

                foreach (ParamKindInfo item in SharedParams.ArchiveControlOffsetParameters) {
                    yield return item;
                }
            } else {
                foreach (ParamKindInfo item in SharedParams.SubstitutionParameters) {
                    yield return item;
                }
            }

            // Yielded unconditionally, outside the version branches above.
            yield return SharedParams.IsUseSubstitutionConsumption;

            if (IsSoftwareYoungerMay2024) {
                foreach (ParamKindInfo item in SharedParams.May2024Parameters) {
                    yield return item;
                }
            }

            // Both conditions are required. Software 6 without a valve gets no prohibition option.
            if (IsSoftwareYoungerOctober2024 && HasValve) {
                yield return SharedParams.IsValveWorkingProhibited;
            }

            // Software 9 adds the magnetic-field detection time for every meter; closing on a
            // magnetic field also needs a valve.
            if (HasSoftware9Features) {
                yield return SharedParams.MagneticFieldErrorDetectionTime;

                if (HasValve) {
                    yield return SharedParams.IsClosingValveWhenMagnetFieldDetected;
                }
            }

            if (HasSoftware12Features) {
                foreach (ParamKindInfo item in SharedParams.Software12Parameters) {
                    yield return item;
                }
            }

            // Derived entries come last, after everything this class yields.
            foreach (ParamKindInfo item in GetVersionSpecificParams()) {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Empty by default. Overrides append model-specific parameters to the end of ParamSet.
    /// </summary>
    protected virtual IEnumerable<ParamKindInfo> GetVersionSpecificParams() {
        yield break;
    }

    protected override bool CheckEventJournalSupported() => true;

    /// <summary>
    /// Builds a new event list on every call. The common events come first. The battery events are
    /// added in exactly one of two variants. Version-gated events follow in ascending software
    /// order, and the derived hook comes last.
    /// </summary>
    protected override List<EventModel> GetEvents() {
        // CreateSingle takes a group, name, code, description, category and short label.
        // CreatePaired takes a category, group, name, two codes, description and short label. The
        // label prefixes follow the category: У for Info, П for Warning, А for Alarm.
        List<EventModel> items = new List<EventModel>() {
            EventModel.CreateSingle("Радиоканал", "Успешный сеанс связи", 59776, "Данные переданы", CategoryKind.Info, "У0"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59777, "Радиосвязь запрещена, ошибка системы питания электронного модуля", CategoryKind.Info, "У1"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59778, "Отсутствует связь с радиомодулем", CategoryKind.Info, "У2"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59779, "SIM-карта отсутствует", CategoryKind.Info, "У3"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59780, "PIN-код SIM-карты не введён", CategoryKind.Info, "У4"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59781, "PIN-код SIM-карты введён некорректно", CategoryKind.Info, "У5"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59782, "Не удалось зарегистрироваться в сети", CategoryKind.Info, "У6"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59783, "Не удалось подключиться к сервису пакетной передачи", CategoryKind.Info, "У7"),
            EventModel.CreateSingle("Радиоканал", "Неудачный сеанс связи", 59784, "Не удалось подключиться к серверу", CategoryKind.Info, "У8"),
            EventModel.CreateSingle("Клапан", "Клапан открылся", 59787, "Команда с оптического интерфейса", CategoryKind.Info, "У11"),
            EventModel.CreateSingle("Клапан", "Клапан открылся", 59788, "Команда от сервера", CategoryKind.Info, "У12"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59789, "Команда с оптического интерфейса", CategoryKind.Info, "У13"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59790, "Команда от сервера", CategoryKind.Info, "У14"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59791, "Снятие крышки корпуса", CategoryKind.Info, "У15"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59792, "Снятие крышки батарейного отсека", CategoryKind.Info, "У16"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59793, "Обнаружение магнитного поля", CategoryKind.Info, "У17"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59794, "Превышение максимально допустимого расхода (более 1,2Qmax)", CategoryKind.Info, "У18"),
            EventModel.CreateSingle("Клапан", "Клапан закрылся", 59795, "Обнаружена утечка газа", CategoryKind.Info, "У19"),
            EventModel.CreateSingle("Прибор", "Запись даты и времени", 59653, null, CategoryKind.Info, "У21"),
            EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Низкая температура", 63506, 64530, "Температура газа ниже рабочей границы", "П0"),
            EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Высокая температура", 63507, 64531, "Температура газа выше рабочей границы", "П1"),
            EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Вскрытие батарейного отсека", 63512, 64536, null, "П2"),
            EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Радиомодуль разряжен", 63517, 64541, "Напряжение элемента питания радиомодуля находится за рабочими границами (менее 3,0 В  или более 3,95 В), радиосвязь запрещена", "П5"),
            EventModel.CreatePaired(CategoryKind.Warning, "Расходомер", "Низкий расход", 63497, 64521, "Зафиксирован расход ниже рабочей границы измерений", "П6"),
            EventModel.CreatePaired(CategoryKind.Warning, "Расходомер", "Высокий расход", 63498, 64522, "Зафиксирован расход выше рабочей границы измерений", "П7"),
            EventModel.CreatePaired(CategoryKind.Warning, "Расходомер", "Предельный расход", 63516, 64540, "Превышение максимально допустимого расхода", "П8"),
            EventModel.CreatePaired(CategoryKind.Warning, "Расходомер", "Утечка газа", 63514, 64538, "Обнаружена утечка газа", "П9"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Радиоканал", "Радиомодуль не отвечает", 63493, 64517, null, "А0"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Датчики", "Датчик температуры неисправен", 63504, 64528, null, "А1"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Датчики", "Вскрытие корпуса прибора", 63513, 64537, null, "А2"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Датчики", "Магнит", 63494, 64518, "Прибор попал под воздействие внешнего магнитного поля", "А3"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Клапан", "Клапан неисправен", 63515, 64539, "Наличие расхода газа при закрытом клапане", "А4"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Прибор", "Сброс контроллера", 59904, 64512, null, "А5"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Прибор", "Ошибка чтений/записи внутренней ПЗУ", 63489, 64513, null, "А6"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Прибор", "Ошибка чтений/записи внешней ПЗУ", 63490, 64514, null, "А7"),
            EventModel.CreatePaired(CategoryKind.Alarm, "Прибор", "Неисправность часового кварцевого резонатора", 63492, 64516, null, "А8"),
            EventModel.CreatePaired(CategoryKind.Info, "Оптопорт", "Активация оптопорта", 59785, 59786, null, "У9/10"),
        };

        // Both branches add the same codes and differ only in the voltages stated in the text: 3.1
        // and 3.2 V against 3.3 and 3.4 V. Each code therefore appears exactly once.
        if (HasUpdatedEnergyConsumption) {
            items.Add(EventModel.CreateSingle("Клапан", "Клапан закрылся", 59796, "Полный разряд батареи (менее 3,1 В)", CategoryKind.Info, "У20"));
            items.Add(EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Низкий заряд батареи", 63491, 64515, "(менее 3,2 В)", "П3"));
            items.Add(EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Полный разряд батареи", 63518, 64542, "(менее 3,1 В), радиосвязь запрещена", "П4"));
        } else {
            items.Add(EventModel.CreateSingle("Клапан", "Клапан закрылся", 59796, "Полный разряд батареи (менее 3,3 В)", CategoryKind.Info, "У20"));
            items.Add(EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Низкий заряд батареи", 63491, 64515, "(менее 3,4 В)", "П3"));
            items.Add(EventModel.CreatePaired(CategoryKind.Warning, "Датчики", "Полный разряд батареи", 63518, 64542, "(менее 3,3 В), радиосвязь запрещена", "П4"));
        }

        // Parameter-change and reset events are recorded only from software 3.
        if (IsSoftwareYoungerJanuary2024) {
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 1, "Cетевой адрес", CategoryKind.Info, "У22"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 57344, "Пароль", CategoryKind.Info, "У23"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 131, "День формирования месячного архива", CategoryKind.Info, "У24"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 132, "Час формирования суточного архива", CategoryKind.Info, "У25"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 241, "Время отключения оптического порта", CategoryKind.Info, "У26"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 59536, "Подстановочная температура газа", CategoryKind.Info, "У28"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 59535, "Подстановочное давление газа", CategoryKind.Info, "У29"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 59534, "Подстановочный коэффициент сжимаемости газа", CategoryKind.Info, "У30"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 497, "Опция закрытия клапана при полном разряде батареи", CategoryKind.Info, "У31"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 498, "Опция закрытия клапана при вскрытии батарейного отсека", CategoryKind.Info, "У32"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 501, "Опция закрытия клапана при превышение максимально допустимого расхода Qmax в течение установленного времени", CategoryKind.Info, "У33"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 59810, "Настройки радиомодуля", CategoryKind.Info, "У34"));
            items.Add(EventModel.CreateSingle("Прибор", "Сброс", 13, "Уведомлений об ошибках и изменении настроек", CategoryKind.Info, "У35"));
        }

        // Software 5 adds change events for the increased-consumption detection time and the
        // extra-session triggers.
        if (IsSoftwareYoungerMay2024) {
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 502, "Время определения ошибки предельного расхода", CategoryKind.Info, "У36"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 503, "Внеочередной сеанс связи при предельном расходе", CategoryKind.Info, "У37"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 504, "Внеочередной сеанс связи при вскрытии батарейного отсека", CategoryKind.Info, "У38"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 505, "Внеочередной сеанс связи при падении температура газа ниже рабочего диапазона", CategoryKind.Info, "У39"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 506, "Внеочередной сеанс связи при повышении температура газа выше рабочего диапазона", CategoryKind.Info, "У40"));
        }

        // Software 6 adds the valve prohibition change and the reset of the accumulated connection
        // reasons.
        if (IsSoftwareYoungerOctober2024) {
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 507, "Запрет работы клапана", CategoryKind.Info, "У41"));
            items.Add(EventModel.CreateSingle("Прибор", "Сброс", 508, "Накопленные причины вызова радиосвязи", CategoryKind.Info, "У42"));
        }

        // "Opened by user" needs software 8 or higher and a valve.
        if (HasSoftware8Features && HasValve) {
            items.Add(EventModel.CreateSingle("Клапан", "Клапан открылся", 59819, "Команда от пользователя", CategoryKind.Info, "У43"));
        }

        // From software 9 the magnetic-field detection time change is always logged; the magnetic
        // valve-closing option also needs a valve.
        if (HasSoftware9Features) {
            if (HasValve) {
                items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 511, "Опция закрытия клапана при внешнем магнитном поле", CategoryKind.Info, "У44"));
            }
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 512, "Время определения ошибки магнитного поля", CategoryKind.Info, "У45"));
        }

        // Software 12 adds the case-opened triggers for the extra session and for valve closing.
        if (HasSoftware12Features) {
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 514, "Внеочередной сеанс связи при вскрытии корпуса", CategoryKind.Info, "У47"));
            items.Add(EventModel.CreateSingle("Прибор", "Параметр изменён", 515, "Опция закрытия клапана при вскрытии корпуса", CategoryKind.Info, "У48"));
        }

        // Derived events are appended after every built-in entry.
        items.AddRange(GetVersionSpecificEvents());

        return items;
    }

    /// <summary>
    /// No extra events by default; overrides add model-specific ones.
    /// </summary>
    protected virtual IEnumerable<EventModel> GetVersionSpecificEvents() {
        yield break;
    }

    /// <summary>
    /// From software 3, day and month archive reads on channels are executed here first and removed
    /// from source. The base then handles only what remains, including hourly archives. Calling the
    /// base first would read those archives through the base path instead.
    /// </summary>
    protected override void ExecuteParamTask(IList<ParamTaskInfo> source) {
        if (IsSoftwareYoungerJanuary2024) {
            ReadArchiveControlDayHour(source);
        }
        base.ExecuteParamTask(source);
    }

    /// <summary>
    /// Selects read-archive tasks whose parameter is a channel and whose kind is daily or monthly,
    /// and reads each over the time range with repeated driver requests.
    /// </summary>
    private void ReadArchiveControlDayHour(IList<ParamTaskInfo> source) {
        ReadArchiveParamTaskInfo[] tasks = source.OfType<ReadArchiveParamTaskInfo>()
            .Where(t => t.ParamKind.Parent is ChannelParamDataInfo)
            .Where(c => c.ValueKind == ArchiveValueKind.Day1 || c.ValueKind == ArchiveValueKind.Month1)
            .ToArray();
        // With nothing matched, source is left untouched.
        if (tasks.Length == 0) {
            return;
        }

        // The matched tasks are removed before reading, so the base call never sees them, whether
        // these reads succeed or fail.
        source.RemoveRange(tasks);

        // One driver is created and reused for every task in this batch.
        MembraneGasMeterDriver driver = CreateDriver();

        foreach (ReadArchiveParamTaskInfo task in tasks) {
            ParamKindInfo paramKind = task.ParamKind;
            // The archive type is taken from each task, so a batch may mix day and month tasks.
            ArchiveType archiveType = ((ArchiveValueKind)paramKind.ValueKind).Type;
            // The cast holds because the filter kept only tasks whose parent is a
            // ChannelParamDataInfo.
            PulsarDeviceDriver.ChannelInfo channel = ((ChannelParamDataInfo)paramKind.Parent).ChannelInfo;

            Log.Message("Чтение архива «{0}» по каналу «{1}» из устройства «{2}»...", LoggerLevel.Trace, ArchiveTypeHelper.GetDescription(archiveType), task.ParamKind.Parent.FullName, this);

            // The end time is read once and stays fixed for every chunk of this task.
            DateTime endTime = task.EndDateTime;

            // The lambda runs inside ParamTaskInfoHelper.Execute. A return inside it ends only the
            // current task; the foreach then goes on to the next task.
            ParamTaskInfoHelper.Execute(task, this, () => {
                // Chunked reading. Each request asks for the range from startTime to endTime.
                // startTime is moved past the data received, and the loop ends once it passes
                // endTime.
                for (DateTime startTime = task.StartDateTime; startTime <= endTime;) {
                    Log.Message("Запрос с «{0}» по «{1}»...", LoggerLevel.Trace, startTime.ToString("dd.MM.yy HH:mm:ss"), endTime.ToString("dd.MM.yy HH:mm:ss"));
                    IList<Tuple<DateTime, object>> values = null;
                    // The driver read is wrapped in DriverProcessingPrivileged and
                    // DriverProcessing. A failure comes back as a DeviceException, and values then
                    // stays null.
                    DeviceException ex = DriverProcessing(() => DriverProcessingPrivileged(() => values = driver.NetReadArchive(channel, startTime, endTime, archiveType)));
                    // On error, the task receives the exception and its reading stops. Chunks
                    // delivered earlier have already gone to the task.
                    if (ex != null) {
                        task.ResultReceive(this, ex);
                        return;
                    }

                    Log.Message("Успешно прочитано «{0}» показаний", LoggerLevel.Debug, values.Count);

                    List<ParamTaskValue> results = new List<ParamTaskValue>();
                    // startTime follows the record times, so after the loop it holds the time of
                    // the last record. With an empty reply it keeps its previous value.
                    foreach (Tuple<DateTime, object> value in values) {
                        startTime = value.Item1;
                        ValueData? data = ValueData.FromValue(paramKind.Parent.Format, value.Item2);
                        results.Add(new ParamTaskValue(value: data, packDateTime: startTime));
                    }

                    // The next start is the last record time rounded by Celling to the archive
                    // period, then moved on by one period, so the next request does not repeat
                    // that record. With an empty reply the same step is applied to the previous
                    // start, which still moves the loop towards endTime.
                    startTime = ArchiveTypeHelper.Celling(archiveType, startTime);
                    startTime = ArchiveTypeHelper.Increment(archiveType, startTime);

                    // Each chunk is delivered on its own, so one task may receive several
                    // ResultReceive calls before it finishes.
                    task.ResultReceive(this, results);
                }
            });
        }
    }


    /// <summary>
    /// Maps bit index to label for the changed-settings mask. The instance method is virtual so a
    /// derived model can return an extended table; the static property always returns this base
    /// table. Bits 0 to 31 all have labels.
    /// </summary>
    public virtual Dictionary<byte, string> GetChangedSettingsMask() => _changedSettingsMaskBase;

    public static Dictionary<byte, string> ChangedSettingsMask => _changedSettingsMaskBase;

    private static readonly Dictionary<byte, string> _changedSettingsMaskBase = new Dictionary<byte, string>() {
        [0] = "дата и время",
        [1] = "сетевой адрес",
        [2] = "пароль",
        [3] = "день формирования месячного архива",
        [4] = "час формирования суточного архива",
        [5] = "время отключения оптического порта",
        [6] = "использовать подстановочное значение расхода",
        [7] = "подстановочная температура газа",
        [8] = "подстановочное давление газа",
        [9] = "подстановочный коэффициент сжимаемости газа",
        [10] = "настройки радиомодуля",
        [11] = "закрытие клапана - полный разряд батареи",
        [12] = "закрытие клапана - вскрытие батарейного отсека",
        [13] = "закрытие клапана - предельный расход",
        [14] = "состояние клапана - открыт через оптический интерфейс",
        [15] = "состояние клапана - открыт сервером",
        [16] = "состояние клапана - закрыт через оптический интерфейс",
        [17] = "состояние клапана - закрыт сервером",
        [18] = "сброс уведомлений об ошибках и настройках",
        [19] = "заводские настройки",
        [20] = "время определения ошибки предельного расхода [мин]",
        [21] = "внеочередной сеанс связи - предельный расход",
        [22] = "внеочередной сеанс связи - вскрытие батарейного отсека",
        [23] = "внеочередной сеанс связи - температура газа ниже рабочего диапазона",
        [24] = "внеочередной сеанс связи - температура газа выше рабочего диапазона",
        [25] = "запрет работы клапана",
        [26] = "сброс накопленных причин вызова радиосвязи",
        [27] = "состояние клапана - открыт по запросу пользователя",
        [28] = "закрытие клапана - обнаружено внешнее магнитное поле",
        [29] = "время определения ошибки магнитного поля",
        [30] = "внеочередной сеанс связи - вскрытие корпуса",
        [31] = "закрытие клапана - вскрытие корпуса",
    };


    /// <summary>
    /// Connection-reason bits 0 to 12. The virtual getter and the static property follow the same
    /// pattern as the changed-settings mask.
    /// </summary>
    public virtual Dictionary<byte, string> GetConnectionReasonsMask() => _connectionReasonsMaskBase;

    public static Dictionary<byte, string> ConnectionReasonsMask => _connectionReasonsMaskBase;

    private static readonly Dictionary<byte, string> _connectionReasonsMaskBase = new Dictionary<byte, string>() {
        [0] = "расписание",
        [1] = "запрос пользователя",
        [2] = "открытие клапана",
        [3] = "закрытие клапана",
        [4] = "неисправность клапана",
        [5] = "сброс контроллера",
        [6] = "магнитное поле",
        [7] = "вскрытие корпуса прибора",
        [8] = "вскрытие батарейного отсека",
        [9] = "предельный расход",
        [10] = "температура газа ниже диапазона измерений",
        [11] = "температура газа выше диапазона измерений",
        [12] = "датчик температуры неисправен",
    };


    /// <summary>
    /// Error bits with gaps: 7, 8, 11 to 15, 17, 20 to 23 and 31 have no entry. The static
    /// ErrorMask is what the error channel format in SharedParams uses, not this virtual getter.
    /// </summary>
    public virtual Dictionary<byte, string> GetErrorMask() => _errorMaskBase;

    public static Dictionary<byte, string> ErrorMask => _errorMaskBase;

    private static readonly Dictionary<byte, string> _errorMaskBase = new Dictionary<byte, string>() {
        [0] = "сброс",
        [1] = "внутренняя память",
        [2] = "внешняя память",
        [3] = "низкий заряд батареи",
        [4] = "часовой кварц",
        [5] = "трансивер",
        [6] = "магнитное поле",
        [9] = "низкий расход",
        [10] = "высокий расход",
        [16] = "датчик температуры",
        [18] = "низкая температура",
        [19] = "высокая температура",
        [24] = "батарейный отсек",
        [25] = "корпус прибора",
        [26] = "утечка газа",
        [27] = "клапан неисправен",
        [28] = "предельный расход",
        [29] = "питание радиомодуля",
        [30] = "батарея разряжена",
    };
}
