/*
 * Models one family of Pulsar heat meters for the WPF device tool. A static step reads factory
 * data from the device into a property scope once, and the constructor later rebuilds everything
 * from that stored data without any device traffic. From those stored values and three abstract
 * whitelists supplied by the variants (error bits, channel indexes and driver property paths), the
 * class derives the error mask, the parameter list, the archive channels and the event journal.
 * Shared parameter definitions live in the nested static Params class and are built once per
 * process; each instance only filters them. Battery voltage is the only value read live, through
 * the State panel's refresh command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using DashboardModel = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base
{
    /// <summary>
    /// Base model for the current heat meter family (HTM_42 ... HTM_60), built like the current
    /// water meter base: subclasses list which error indexes, channel indexes and driver property
    /// paths a given variant supports, and this class filters every list against them.
    /// </summary>
    [
        PulsarDeviceSupportDateTime,
        PulsarDeviceSupportNetAddress,
        PulsarDeviceSupportPassword
    ]
    public abstract class GenericHeatMeterModel
        : PulsarIotDeviceModel,
            IPulsarSerialResponsible
    {

        #region Constructors

        /// <summary>
        /// Each static property below is a storage key paired with the default returned when
        /// nothing was stored. For the counts, the mask and the depth that default is 0, which in
        /// turn hides pulse-input channels, archive channels or the event journal.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo serialNumberProperty =
            new UintPropertyDeviceInfo(
                "2c6a1e0b-7f3d-4b8a-9c51-e04d8f2a6b17",
                0);

        /// <summary>
        /// GetArchiveChannels reads the bits of this mask. The default 0 yields no archive
        /// channels.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo archiveChannelsMaskProperty =
            new UintPropertyDeviceInfo(
                "9b3e5f71-0c2d-4a6e-8f14-7d2b9c0e5a38",
                0);

        /// <summary>
        /// GetCurrentChannels uses this to cap how many of the four pulse-input channels it offers.
        /// Values above 4 are clamped.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo pulseInputsCountProperty =
            new UintPropertyDeviceInfo(
                "f6d0a4c2-3e1b-4d97-a5c8-1b7e2f9d0c46",
                0);

        protected static readonly UintPropertyDeviceInfo pulseOutputsCountProperty =
            new UintPropertyDeviceInfo(
                "0e8c2b4a-6d1f-4e35-9a7b-3c5d8e1f2a09",
                0);

        /// <summary>
        /// Only the E1_2400 value unlocks the M-Bus address parameter in GetParameters. Unknown,
        /// which stays stored when the read is skipped, never does.
        /// </summary>
        protected static readonly EnumPropertyDeviceInfo<GenericHeatMeterDriver.UartConfigurations> uartConfigProperty =
            new EnumPropertyDeviceInfo<GenericHeatMeterDriver.UartConfigurations>(
                "7a1c9e3b-5f2d-4c08-b6e4-2d9f0a7c1e53",
                GenericHeatMeterDriver.UartConfigurations.Unknown);

        /// <summary>
        /// These three flow values are shown only on the About panel, each with a
        /// cubic-metres-per-hour suffix.
        /// </summary>
        protected static readonly RealPropertyDeviceInfo minimumConsumptionProperty =
            new RealPropertyDeviceInfo(
                "4d2f6b8a-1c3e-4a57-9d0b-8e6c2a4f1d75",
                0);

        protected static readonly RealPropertyDeviceInfo maximumConsumptionProperty =
            new RealPropertyDeviceInfo(
                "8f4b0d2c-3a5e-4c79-b1d3-0a8e4c6b3f91",
                0);

        protected static readonly RealPropertyDeviceInfo flowSensitivityProperty =
            new RealPropertyDeviceInfo(
                "1b7d3f5e-9c0a-4e2b-8d46-5f1a7c9e2b04",
                0);

        /// <summary>
        /// Only its comparison with zero is used in this class.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo eventJournalArchiveDepthProperty =
            new UintPropertyDeviceInfo(
                "5e9a1c7d-2b4f-4d06-a8e3-9c3b5d7f1a62",
                0);

        /// <summary>
        /// Registers the family together with its concrete variants, the house base and every
        /// static property read by ReadStaticDeviceInformation.
        /// </summary>
        public static readonly new ClassDeviceInfo Info =
            new ClassDeviceInfo(
                "3a8e0c6f-4d2b-4f91-b7a5-6e0c2d8f4b13",
                Actual_HTM_Projects.HTM_42_FlatUltrasonicHeatMeterModel.Info,
                Actual_HTM_Projects.HTM_44_FlatMechanicalHeatMeterModel.Info,
                Actual_HTM_Projects.HTM_45_FlatMechanicalHeatMeterModel.Info,
                Actual_HTM_Projects.HTM_45_FlatUltrasonicHeatMeterModel.Info,
                Actual_HTM_Projects.HTM_52_FlatMechanicalHeatMeterModel.Info,
                Actual_HTM_Projects.HTM_60_FlatUltrasonicHeatMeterModel.Info,
                GenericHouseHeatMeterModel.Info,
                serialNumberProperty,
                archiveChannelsMaskProperty,
                pulseInputsCountProperty,
                pulseOutputsCountProperty,
                uartConfigProperty,
                minimumConsumptionProperty,
                maximumConsumptionProperty,
                flowSensitivityProperty,
                eventJournalArchiveDepthProperty
            );

        /// <summary>
        /// Reads the factory data once per device and writes it into the property scope. The
        /// constructor later reads it back from storage instead of querying the device. Optional
        /// values go through MayThrow, so one unsupported request skips only that value.
        /// </summary>
        protected internal static void ReadStaticDeviceInformation(
            BaseDeviceModel context,
            PropertyDeviceInfoScope propertyScope)
        {
            // The cast assumes the context is a Pulsar device model. Any other BaseDeviceModel
            // makes it throw InvalidCastException before any device traffic.
            var device = (PulsarDeviceModel)context;

            // One driver instance serves every read below, all of them inside the single
            // DriverProcessing call.
            var driver = device.CreateDriver<GenericHeatMeterDriver>();

            device.DriverProcessing(
                () =>
                {
                    Log.Message(
                        "Чтение заводского номера устройства «{0}»...",
                        LoggerLevel.Main,
                        device);
                    // The serial number, the address and the three flow values are read outside
                    // MayThrow. A failure in any of them ends the lambda at that point: values
                    // stored before it stay, and later ones are never read.
                    var serialNumber = driver.NetSerialNumber;
                    Log.Message(
                        "Успешно прочитан заводской номер «{0}»",
                        LoggerLevel.Steps,
                        serialNumber);
                    // A serial number of zero is taken as "not set", so the bus address is stored
                    // in its place.
                    if (serialNumber == 0)
                        serialNumber = driver.Address;

                    // Example: a device that reports serial 0 at bus address 17 gets 17 stored as
                    // its serial, and the constructor then shows it as 00000017.
                    propertyScope.Set(
                        serialNumberProperty,
                        serialNumber);
                    // Stored under the base class's AddressProperty so that the constructor's
                    // Address assignment reads it back.
                    propertyScope.Set(
                        AddressProperty,
                        driver.NetAddress);

                    // The exception that MayThrow returns is discarded here. A failed read
                    // therefore leaves the key at its default 0, and only the log shows the
                    // attempt.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение маски архивируемых каналов устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            propertyScope.Set(
                                archiveChannelsMaskProperty,
                                driver.NetArchiveChannelsMask);
                        });

                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение количества импульсных входов и выходов устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            // NetPusleCablesParameters is accessed twice. If the second access
                            // throws, the inputs count is already stored while the outputs count
                            // stays 0.
                            propertyScope.Set(
                                pulseInputsCountProperty,
                                (uint)driver.NetPusleCablesParameters.InputsCount);
                            propertyScope.Set(
                                pulseOutputsCountProperty,
                                (uint)driver.NetPusleCablesParameters.OutputsCount);
                        });

                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение конфигурации UART устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            // When this read fails the stored value stays Unknown, which keeps the
                            // M-Bus address parameter hidden.
                            propertyScope.Set(
                                uartConfigProperty,
                                driver.NetUartConfig);
                        });

                    Log.Message(
                        "Чтение параметров расхода устройства «{0}»...",
                        LoggerLevel.Main,
                        device);
                    // The casts to double match the Real property type these three keys were
                    // declared with.
                    propertyScope.Set(
                        minimumConsumptionProperty,
                        (double)driver.NetMinimumConsumption);
                    propertyScope.Set(
                        maximumConsumptionProperty,
                        (double)driver.NetMaximumConsumption);
                    propertyScope.Set(
                        flowSensitivityProperty,
                        (double)driver.NetFlowSensitivity);
                    Log.Message(
                        "Параметры расхода успешно прочитаны",
                        LoggerLevel.Steps);

                    // If this read fails, the depth stays 0, and CheckEventJournalSupported then
                    // reports that there is no event journal.
                    MayThrow(
                        () =>
                        {
                            propertyScope.Set(
                                eventJournalArchiveDepthProperty,
                                (uint)driver.NetArchivingDepthInfo.EventLogDepth);
                        });
                });
        }

        /// <summary>
        /// Builds the "About" and "State" panels from stored factory data only, so creating the
        /// model never talks to the device.
        /// </summary>
        protected internal GenericHeatMeterModel(
            PropertyDeviceInfoStorage storage)
                : base(storage)
        {
            summaryInfo.IconName = "042";

            // Nothing here reads the device. Every value comes from what
            // ReadStaticDeviceInformation stored, or from the declared defaults when it stored
            // nothing.
            SerialNumber = storage.Get(serialNumberProperty);
            Address = storage.Get(AddressProperty);
            // CreateErrorMask and AvailableErrorIndexes are called from this base constructor, so
            // a variant's overrides run before the variant's own constructor body and must not
            // rely on its instance fields. Example: with indexes {0, 3, 16}, Errors keeps only the
            // entries for bits 0, 3 and 16, and a listed index the mask lacks, such as 14, is
            // silently dropped.
            Errors = CreateErrorMask()
                .Where(p => AvailableErrorIndexes.Contains(p.Key))
                .ToDictionary(p => p.Key, p => p.Value);

            aboutDashboard = new DashboardModel()
            {
                Name = "Об устройстве"
            };
            // Inserting at position 0 puts About ahead of any dashboards the base class already
            // added, while State is appended after them.
            summaryInfo.Dashboards.Insert(0, aboutDashboard);

            // The D8 format pads to eight digits, so 1234 shows as 00001234.
            aboutDashboard.Add(
                "Заводской номер",
                SerialNumber.ToString("D8"));

            // GetConsumptionMeterType reads Version, so Version must already be available once the
            // base constructor has run.
            aboutDashboard.Add(
                "Тип расходомера",
                GetConsumptionMeterType().FriendlyName());

            aboutDashboard.Add(
                "Минимальный расход",
                $"{storage.Get(minimumConsumptionProperty)} м3/ч");

            aboutDashboard.Add(
                "Максимальный расход",
                $"{storage.Get(maximumConsumptionProperty)} м3/ч");

            aboutDashboard.Add(
                "Чувствительность расхода",
                $"{storage.Get(flowSensitivityProperty)} м3/ч");

            stateDashboard = new DashboardModel()
            {
                Name = "Состояние"
            };
            summaryInfo.Dashboards.Add(stateDashboard);

            // Items[0] is overwritten by position in RefreshStateDashboard.
            stateDashboard.Add("Напряжение батареи", "Не прочитано");
            // RefreshStateDashboard runs only when this command fires. Until then the placeholder
            // text stays in the row.
            stateDashboard.RefreshCommand = new AsyncCommand(RefreshStateDashboard);
        }

        /// <summary>
        /// Both panels are protected, so variants can reach them. RefreshStateDashboard writes to
        /// the first row of stateDashboard, so rows a variant adds must come after the battery row.
        /// </summary>
        protected readonly DashboardModel aboutDashboard;
        protected readonly DashboardModel stateDashboard;

        #endregion


        #region Properties

        public override string SmallIconKey =>
            DeviceGroupHelper.GetIconKey(DeviceGroup.HeatMeter);

        public override string FriendlyName =>
            GetFriendlyName(
                DeviceGroup.HeatMeter,
                Manufacturer.Pulsar);

        /// <summary>
        /// Set once in the constructor from storage, and used to answer serial-number reads without
        /// device traffic.
        /// </summary>
        public uint SerialNumber { get; private set; }

        /// <summary>
        /// Order of the list: serial number first, then the base parameters, then current channels,
        /// archive channels and driver parameters, each filtered against what the variant supports.
        /// </summary>
        public override IEnumerable<ParamKindInfo> ParamSet
        {
            // The iterator is lazy. Every enumeration re-runs the filters and re-reads Storage,
            // except for the cached error channel.
            get
            {
                // The serial number bypasses every whitelist, so every variant lists it.
                yield return Params.SerialNumberParameter;

                foreach (var paramSetItem in base.ParamSet)
                    yield return paramSetItem;

                // The error channel is built per instance, because its labels come from this
                // instance's error mask.
                errorChannel ??= new ParamKindInfo(
                    new ChannelParamDataInfo(
                        "c1e7a3d5-8b2f-4e60-9a4c-d3f5b7e9a1c8",
                        "Ошибки",
                        AccountValueGroup.Interval,
                        new MaskValueFormat(
                            Errors.ToDictionary(p => 1UL << (int)p.Key, p => p.Value),
                            "ошибок нет",
                            ","),
                        ValueUnit.Empty,
                        new ParamVisualInfo(4.2),
                        GenericHeatMeterDriver.Channels.ErrorFlagsChannelInfo),
                    CurrentValueKind.ReadOnly);
                // The mask format keys each label by its bit value, 1UL shifted by the index:
                // index 3 becomes 8 and index 16 becomes 65536. This channel is yielded without
                // CheckChannelSupported, so it appears whatever AvailableChannelIndexes holds.
                yield return errorChannel;

                // Current and archive entries pass the same channel-index check. Archive entries
                // carry the same ChannelParamDataInfo parent, so a listed channel index brings its
                // archives too.
                foreach (var channel in GetCurrentChannels())
                {
                    if (CheckChannelSupported(channel))
                        yield return channel;
                }

                foreach (var channel in GetArchiveChannels())
                {
                    if (CheckChannelSupported(channel))
                        yield return channel;
                }

                // MBusParameter also goes through this check. To be shown it needs both the
                // E1_2400 UART setting and a listed NetMBusNetworkAddress path.
                foreach (var parameter in GetParameters())
                {
                    if (CheckParameterSupported(parameter))
                        yield return parameter;
                }
            }
        }

        #endregion


        #region Internal methods

        /// <summary>
        /// Wherever the base asks for a Pulsar driver, this override hands back the typed
        /// heat-meter driver.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            return CreateDriver();
        }

        public GenericHeatMeterDriver CreateDriver()
        {
            return CreateDriver<GenericHeatMeterDriver>();
        }

        /// <summary>
        /// A serial-number read is answered from the cached SerialNumber and removed from the list
        /// before the base call.
        /// </summary>
        protected override void ExecuteParamTask(
            IList<ParamTaskInfo> source)
        {
            // Only the first matching current-value read is intercepted. Any further duplicates,
            // and any other task kinds for the serial number, go on to the base.
            var task = source
                .OfType<ReadCurrentParamTaskInfo>()
                .FirstOrDefault(t => Equals(t.ParamKind, Params.SerialNumberParameter));

            if (task != null)
            {
                // Removing the task changes the caller's list, so the base call never sees this
                // task and never sends it to the device.
                source.Remove(task);

                // The result is built from SerialNumber. After a zero serial, that field holds the
                // bus address that was stored in its place.
                task.Execute(
                    this,
                    () => task.ResultReceive(
                        this,
                        new ParamTaskValue(ValueData.FromUnsigned(SerialNumber))
                        )
                    );
            }

            // Called in every case, including when the removal left the list empty.
            base.ExecuteParamTask(source);
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Maps bit positions in the error-flag word to labels. Bits 13 to 15 are left to the
        /// variants, which add their own meanings for them.
        /// </summary>
        protected virtual IDictionary<ulong, string> CreateErrorMask()
        {
            // Keys are bit positions, not bit values; the constructor and ParamSet turn them into
            // filters and bit values. Overrides may add or replace entries, but the constructor
            // keeps only keys found in AvailableErrorIndexes.
            return new Dictionary<ulong, string>()
            {
                { 0, "Сброс" },
                { 1, "Внутренняя память" },
                { 2, "Внешняя память" },
                { 3, "Батарея питания" },
                { 4, "Часовой кварц" },
                { 5, "Трансивер" },
                { 6, "Магнитное поле" },
                { 7, "Реверсивный поток воды" },
                { 8, "Нет воды" },
                { 9, "Низкий расход" },
                { 10, "Высокий расход" },
                { 11, "Измерительный фронтенд" },
                { 12, "Измерительный контроллер" },
                { 16, "Термометр подачи" },
                { 17, "Термометр обратки" },
                { 18, "Перепад температур" },
                { 19, "Договорной перепад температур" }
            };
        }

        /// <summary>
        /// Current channels; pulse-input channels are taken by position up to the stored count.
        /// </summary>
        protected virtual IEnumerable<ParamKindInfo> GetCurrentChannels()
        {
            // The fixed channels always come first. ParamSet filters them later with
            // CheckChannelSupported.
            foreach (var channel in Params.Channels)
                yield return channel;

            // Example: a stored count of 2 yields Input1 and Input2. A count of 6 is clamped to
            // the 4 defined channels, and the default 0 yields none.
            var pulseInputsCount = Math.Min(Storage.Get(pulseInputsCountProperty), (uint)Params.PulseInputsChannels.Count);
            for (int i = 0; i < pulseInputsCount; i++)
                yield return Params.PulseInputsChannels[i];
        }

        /// <summary>
        /// Bit i of the archive mask selects the current channel whose index is i; each match
        /// yields month, day and hour archives.
        /// </summary>
        IEnumerable<ParamKindInfo> GetArchiveChannels()
        {
            // Example: mask 0b1001 selects indexes 0 and 3 and yields six parameters, as long as
            // both indexes exist among the current channels.
            var data = Bitmask.Parse32(Storage.Get(archiveChannelsMaskProperty));

            for (var i = 0; i < data.Length; i++)
            {
                if (!data[i])
                    continue;

                // The cast assumes every current channel has a ChannelParamDataInfo parent, which
                // holds for everything AddChannel creates; an override that yields another kind
                // would throw here. GetCurrentChannels is enumerated again for every set bit.
                var channelParameter = GetCurrentChannels()
                    .FirstOrDefault(p => ((ChannelParamDataInfo)p.Parent).ChannelInfo.Index == i);

                // A set bit with no matching channel yields nothing, for example a pulse input
                // beyond the stored inputs count.
                if (channelParameter != null)
                {
                    // New ParamKindInfo objects are created on every enumeration, and they share
                    // their parent with the current-value entry.
                    yield return new ParamKindInfo(channelParameter.Parent, ArchiveValueKind.Month1);
                    yield return new ParamKindInfo(channelParameter.Parent, ArchiveValueKind.Day1);
                    yield return new ParamKindInfo(channelParameter.Parent, ArchiveValueKind.Hour1);
                }
            }
        }

        /// <summary>
        /// Driver-property parameters; the variant's AvailablePropertyNames decides which are shown.
        /// The M-Bus address is offered only with the M-Bus UART configuration.
        /// </summary>
        protected virtual IEnumerable<ParamKindInfo> GetParameters()
        {
            // Every shared parameter is yielded here. CheckParameterSupported later drops any
            // whose path the variant does not list.
            foreach (var parameter in Params.Parameters)
                yield return parameter;

            // MBusParameter was registered with a null list and so is not in Params.Parameters.
            // This condition is the only way it enters.
            if (Storage.Get(uartConfigProperty) == GenericHeatMeterDriver.UartConfigurations.E1_2400)
                yield return Params.MBusParameter;
        }

        /// <summary>
        /// Any modification below 10 is mechanical, and 10 or above is ultrasonic.
        /// </summary>
        protected virtual ConsumptionMeterTypes GetConsumptionMeterType()
        {
            // Example: modification 7 gives 7 / 10 = 0, so mechanical; modification 12 gives 1, so
            // ultrasonic. The method is virtual, so a variant can return a fixed type instead.
            if (Version.Modification / 10 == 0)
                return ConsumptionMeterTypes.Mechanical;

            return ConsumptionMeterTypes.Ultrasonic;
        }

        /// <summary>
        /// The About panel shows these values through FriendlyName.
        /// </summary>
        public enum ConsumptionMeterTypes
        {
            [System.ComponentModel.Description("Механический")]
            Mechanical = 0,

            [System.ComponentModel.Description("Ультразвуковой")]
            Ultrasonic = 1
        }

        /// <summary>
        /// Because the method is async void, the command is finalized by hand through AsyncFinalize
        /// rather than by awaiting it.
        /// </summary>
        private async void RefreshStateDashboard()
        {
            // If the lambda never reaches the assignment, the value stays null and the row shows
            // the not-available text.
            ushort? batteryVoltage = null;
            // A fresh driver is created for each refresh.
            var driver = CreateDriver();
            await CreateConnectionTask(
                () =>
                {
                    Log.Message(
                        "Чтение напряжения батареи устройства «{0}»...",
                        LoggerLevel.Main,
                        this);
                    batteryVoltage = driver.NetBatteryVoltage;
                    Log.Message(
                        "Успешно прочитано напряжение батареи устройства «{0}»",
                        LoggerLevel.Steps,
                        this);
                });

            // The command is finalized before the row is updated.
            AsyncCommandHelper.AsyncFinalize(stateDashboard.RefreshCommand);

            // Updates Items[0] by position, so it relies on the battery row staying first in
            // stateDashboard. Example: a reading of 3600 gives 3600 followed by the millivolt
            // suffix.
            stateDashboard.Items[0].Content = batteryVoltage.HasValue
                ? $"{batteryVoltage} мВ"
                : "н/д";
        }

        /// <summary>
        /// The journal exists only when the stored depth is non-zero.
        /// </summary>
        protected override bool CheckEventJournalSupported()
        {
            return Storage.Get(eventJournalArchiveDepthProperty) > 0;
        }

        /// <summary>
        /// Fixed device events are always listed; error events only for the variant's error indexes.
        /// </summary>
        protected override List<EventModel> GetEvents()
        {
            // These six fixed events are added for every variant, whatever AvailableErrorIndexes
            // holds.
            List<EventModel> result = new List<EventModel>()
            {
                EventModel.CreateSingle("Прибор",
                    "Запись даты и времени", 0xE905, null,
                    CategoryKind.Info),

                EventModel.CreateSingle("Прибор",
                    "Сброс микроконтроллера", 0xEA00, null,
                    CategoryKind.Info),

                EventModel.CreateSingle("Прибор",
                    "Восстановление данных в ОЗУ", 0xEA01, null,
                    CategoryKind.Info),

                EventModel.CreateSingle("Прибор",
                    "Обнуление данных в ОЗУ", 0xEA02, null,
                    CategoryKind.Info),

                EventModel.CreatePaired(CategoryKind.Info,
                    "Прибор", "Запись данных разрешена аппаратно",
                    0xFB00, 0xFF00),

                EventModel.CreatePaired(CategoryKind.Info,
                    "Прибор", "Запись данных разрешена программно",
                    0xFB01, 0xFF01)
            };

            // Example: a start code of 0xF803 gives index 3, and the event is kept only if the
            // variant lists bit 3.
            foreach (var item in GetErrorEvents())
            {
                // The start code minus 0xF800 is the error bit.
                if (AvailableErrorIndexes.Contains((ulong)(item.StartCode - 0xF800)))
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Error events follow the same bits as CreateErrorMask.
        /// </summary>
        protected virtual List<EventModel> GetErrorEvents()
        {
            // The bit numbers here must stay aligned with CreateErrorMask and
            // AvailableErrorIndexes, because GetEvents filters these events by the same index set.
            return new List<EventModel>()
            {
                EventModel.CreateError("Прибор", "Сброс", 0, CategoryKind.Alarm),
                EventModel.CreateError("Прибор", "Внутренняя память", 1, CategoryKind.Alarm),
                EventModel.CreateError("Прибор", "Внешняя память", 2, CategoryKind.Alarm),
                EventModel.CreateError("Прибор", "Батарея питания разрядилась", 3, CategoryKind.Alarm),
                EventModel.CreateError("Прибор", "Неисправность часового кварца", 4, CategoryKind.Alarm),
                EventModel.CreateError("Радиоканал", "Неисправность RF трансивера", 5, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Магнит", 6, CategoryKind.Alarm),
                EventModel.CreateError("Расходомер", "Реверсивный поток воды", 7, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Нет воды", 8, CategoryKind.Warning),
                EventModel.CreateError("Расходомер", "Низкий расход", 9, CategoryKind.Warning),
                EventModel.CreateError("Расходомер", "Высокий расход", 10, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Измерительный фронтенд", 11, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Измерительный контроллер", 12, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Подающий термометр", 16, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Обратный термометр", 17, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Перепад температур", 18, CategoryKind.Warning, "Температура подачи меньше температуры обратки"),
                EventModel.CreateError("Датчики", "Договорной перепад температур", 19, CategoryKind.Warning)
            };
        }

        /// <summary>
        /// Bit positions of the error-flag word that the variant reports. They filter both Errors
        /// and the error events.
        /// </summary>
        protected abstract ulong[] AvailableErrorIndexes { get; }

        /// <summary>
        /// Driver channel indexes, matched against ChannelInfo.Index for both current and archive
        /// channels.
        /// </summary>
        protected abstract ulong[] AvailableChannelIndexes { get; }

        /// <summary>
        /// Each inner array is one full property path, compared element by element and in order,
        /// for example { "NetPusleCablesParameters", "Output1", "Mode" }.
        /// </summary>
        protected abstract string[][] AvailablePropertyNames { get; }

        /// <summary>
        /// Built on the first ParamSet enumeration and reused after that.
        /// </summary>
        private ParamKindInfo errorChannel;

        /// <summary>
        /// Filtered error labels keyed by bit position. They are fixed after construction.
        /// </summary>
        readonly IDictionary<ulong, string> Errors;

        #region Параметры которые всегда доступны

        /// <summary>
        /// Parameter definitions shared by every instance and built once in the static constructor.
        /// </summary>
        protected static class Params
        {
            /// <summary>
            /// These lists and groups are static, so every instance of every variant shares the
            /// same definitions and filters them only at read time. They must never be changed per
            /// instance.
            /// </summary>
            public static readonly List<ParamKindInfo> Parameters = new List<ParamKindInfo>();

            public static readonly List<ParamKindInfo> Channels = new List<ParamKindInfo>();

            public static readonly List<ParamKindInfo> PulseInputsChannels = new List<ParamKindInfo>();

            /// <summary>
            /// Not placed in any list. ParamSet yields it directly, and ExecuteParamTask answers
            /// its reads.
            /// </summary>
            public static readonly ParamKindInfo SerialNumberParameter;

            public static readonly ParamKindInfo MBusParameter;

            /// <summary>
            /// The definitions registered by AddChannel and AddProperty are collected into these
            /// groups through AddChilds.
            /// </summary>
            public static readonly ParamGroupInfo VolumesGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b31", "Объёмы");

            public static readonly ParamGroupInfo EnergyGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b32", "Энергия");

            public static readonly ParamGroupInfo TemperaturesGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b33", "Температуры");

            public static readonly ParamGroupInfo PulseInputsGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b34", "Импульсные входы");

            public static readonly ParamGroupInfo PulseOutputsGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b35", "Импульсные выходы");

            public static readonly ParamGroupInfo TimersGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b36", "Счётчики часов");

            public static readonly ParamGroupInfo DeviceInfoGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b37", "Прибор");

            public static readonly ParamGroupInfo ConnectionGroup = new ParamGroupInfo("6f2b8d4e-0a1c-4e73-9b5d-2c8e4a6f0b38", "Подключение");

            /// <summary>
            /// Adds a current channel to a group and to the given list.
            /// </summary>
            internal static ParamKindInfo AddChannel(ParamGroupInfo group, List<ParamKindInfo> list, string id, string name, ValueGroup valueGroup, ValueFormat format, ValueUnit unit, PulsarDeviceDriver.ChannelInfo channelInfo)
            {
                // All channels share ParamVisualInfo(2) and the read-only current kind.
                var channel = new ChannelParamDataInfo(id, name, valueGroup, format, unit, new ParamVisualInfo(2), channelInfo);
                group.AddChilds(channel);
                var kind = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);
                // A null list registers the definition only in its group. MBusParameter is built
                // this way.
                list?.Add(kind);
                return kind;
            }

            /// <summary>
            /// Adds a driver-property parameter; the property path is what the variants list.
            /// </summary>
            internal static ParamKindInfo AddProperty(ParamGroupInfo group, List<ParamKindInfo> list, string id, string name, ValueGroup valueGroup, ValueFormat format, ValueUnit unit, ValueKind valueKind, params string[] path)
            {
                // path is the sequence of driver property names that CheckParameterSupported
                // compares against the variant's list.
                var property = new DriverPropertyParamDataInfo(id, name, valueGroup, format, unit, new ParamVisualInfo(2), path);
                group.AddChilds(property);
                var kind = new ParamKindInfo(property, valueKind);
                list?.Add(kind);
                return kind;
            }

            static Params()
            {
                // The static field initializers above run before this body, so the groups and
                // lists already exist when the additions below use them.
                var volume = new RealValueFormat(3, (0, 99999.999));
                var energy = new RealValueFormat(6, (0, 9999.999999));

                #region Channels

                // The order of these calls is the order in which ParamSet yields the channels.
                AddChannel(VolumesGroup, Channels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c01", "Объём подачи", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHeatMeterDriver.Channels.InputPipeVolumeChannelInfo);
                AddChannel(TemperaturesGroup, Channels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c02", "Температура подачи", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, GenericHeatMeterDriver.Channels.InputTemperatureChannelInfo);
                AddChannel(TemperaturesGroup, Channels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c03", "Температура обратки", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, GenericHeatMeterDriver.Channels.OutputTemperatureChannelInfo);
                AddChannel(EnergyGroup, Channels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c04", "Энергия тепла", AccountValueGroup.Integral, energy, ValueUnit.Gigacalorie, GenericHeatMeterDriver.Channels.EnergyHeatChannelInfo);
                AddChannel(EnergyGroup, Channels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c05", "Энергия холода", AccountValueGroup.Integral, energy, ValueUnit.Gigacalorie, GenericHeatMeterDriver.Channels.EnergyColdChannelInfo);
                AddChannel(TimersGroup, Channels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c06", "Время нормальной работы", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Hour, GenericHeatMeterDriver.Channels.DurationNormalOperationChannelInfo);

                // GetCurrentChannels counts positions in PulseInputsChannels against the stored
                // inputs count, so Input1 must stay first.
                AddChannel(PulseInputsGroup, PulseInputsChannels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c08", "Объём 1", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHeatMeterDriver.Channels.PulseInputs.Input1);
                AddChannel(PulseInputsGroup, PulseInputsChannels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c09", "Объём 2", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHeatMeterDriver.Channels.PulseInputs.Input2);
                AddChannel(PulseInputsGroup, PulseInputsChannels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c10", "Объём 3", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHeatMeterDriver.Channels.PulseInputs.Input3);
                AddChannel(PulseInputsGroup, PulseInputsChannels, "b0c4e8a2-6d1f-4b35-9e7c-1a3d5f7b9c11", "Объём 4", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHeatMeterDriver.Channels.PulseInputs.Input4);

                #endregion

                #region Parameters

                // Built without AddProperty because its reads are answered from the cached serial
                // number, not from a driver property.
                SerialNumberParameter = new ParamKindInfo(
                    new ParamDataInfo("e3a5c7b9-1d2f-4e60-8a4c-6b8d0f2a4c17", "Заводской номер", InfoValueGroup.Default,
                        UnsignedValueFormat.Rank8, ValueUnit.Empty, new ParamVisualInfo(1.1, null)),
                    CurrentValueKind.ReadOnly);
                // Registered in DeviceInfoGroup by hand because it bypasses both AddChannel and
                // AddProperty.
                DeviceInfoGroup.AddChilds(SerialNumberParameter.Parent);

                // Each path here is a single driver property name, so a variant lists it as a
                // one-element array.
                AddProperty(TimersGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a401", "Время работы с ошибками", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Hour, CurrentValueKind.ReadOnly, "NetWorkingWithErrorsDuration");
                AddProperty(TimersGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a402", "Время работы", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Hour, CurrentValueKind.ReadOnly, "NetWorkingDuration");
                AddProperty(DeviceInfoGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a403", "Напряжение батареи", AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Millivolt, CurrentValueKind.ReadOnly, "NetBatteryVoltage");
                AddProperty(DeviceInfoGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a404", "Температура прибора", AccountValueGroup.Instant, SignedValueFormat.Default, ValueUnit.Celsius, CurrentValueKind.ReadOnly, "NetMicrocontrollerTemperature");
                AddProperty(VolumesGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a405", "Расход", AccountValueGroup.Instant, RealValueFormat.Rank4, ValueUnit.CubicMeterPerHour, CurrentValueKind.ReadOnly, "NetConsumption");
                AddProperty(TemperaturesGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a406", "Перепад температур", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, CurrentValueKind.ReadOnly, "NetTemperatureDifference");
                AddProperty(EnergyGroup, Parameters, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a407", "Мощность", AccountValueGroup.Instant, RealValueFormat.Rank4, ValueUnit.KWatt, CurrentValueKind.ReadOnly, "NetPower");

                // For output 1 the ids end in 511 to 514, and for output 2 in 521 to 524, which
                // keeps them distinct. Paths such as NetPusleCablesParameters, Output1, Mode must
                // appear verbatim in a variant's AvailablePropertyNames.
                for (int output = 1; output <= 2; output++)
                {
                    var name = $"Output{output}";
                    // The variant value map uses each enum member's integer value as the key and
                    // its friendly name as the label.
                    AddProperty(PulseOutputsGroup, Parameters, $"f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a5{output}1", $"Выход {output}, режим", ConfigValueGroup.Default,
                        new VariantValueFormat(EnumHelper<GenericHeatMeterDriver.PulseCablesParameters.PulseOutput.OutputMode>.Values.ToDictionary(v => (int)v, v => v.FriendlyName())),
                        ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetPusleCablesParameters", name, "Mode");
                    AddProperty(PulseOutputsGroup, Parameters, $"f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a5{output}2", $"Выход {output}, вес импульса", ConfigValueGroup.Default, RealValueFormat.Rank4, ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetPusleCablesParameters", name, "Weight");
                    AddProperty(PulseOutputsGroup, Parameters, $"f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a5{output}3", $"Выход {output}, длительность импульса", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Millisecond, CurrentValueKind.ReadWrite, "NetPusleCablesParameters", name, "Duration");
                    AddProperty(PulseOutputsGroup, Parameters, $"f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a5{output}4", $"Выход {output}, направление потока", ConfigValueGroup.Default,
                        new VariantValueFormat(EnumHelper<GenericHeatMeterDriver.PulseCablesParameters.PulseOutput.FlowDirection>.Values.ToDictionary(v => (int)v, v => v.FriendlyName())),
                        ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetPusleCablesParameters", name, "Direction");
                }

                // Inputs 1 to 4 get ids ending in 611 and 612 through 641 and 642.
                for (int input = 1; input <= 4; input++)
                {
                    var name = $"Input{input}";
                    AddProperty(PulseInputsGroup, Parameters, $"f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a6{input}1", $"Вход {input}, вес импульса", ConfigValueGroup.Default, RealValueFormat.Rank4, ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetPusleCablesParameters", name, "Weight");
                    AddProperty(PulseInputsGroup, Parameters, $"f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a6{input}2", $"Вход {input}, минимальный импульс", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Millisecond, CurrentValueKind.ReadWrite, "NetPusleCablesParameters", name, "MinimalPulse");
                }

                // Passing null keeps this parameter out of Parameters, and GetParameters adds it
                // on its own condition.
                MBusParameter = AddProperty(ConnectionGroup, null, "f1a3c5e7-9b2d-4f60-a8c4-e6b8d0f2a701", "Сетевой адрес M-Bus", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetMBusNetworkAddress");

                #endregion
            }
        }

        #endregion

        /// <summary>
        /// Runs an optional device read and hands back any exception instead of throwing it.
        /// </summary>
        internal static Exception MayThrow(Action action)
        {
            // Every exception type is caught, so MayThrow never throws itself. It returns null on
            // success.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                return ex;
            }

            return null;
        }

        #endregion

        #region PasseChannel Check

        /// <summary>
        /// Only driver-property parameters with a path the variant lists can pass.
        /// </summary>
        bool CheckParameterSupported(ParamKindInfo paramKindInfo)
        {
            // Channels and the serial number never pass this check. GetParameters yields only
            // property parameters, so nothing is lost there.
            if (paramKindInfo.Parent is DriverPropertyParamDataInfo property)
            {
                return AvailablePropertyNames.Any(p => property.PropertyNames.SequenceEqual(p));
            }

            return false;
        }

        /// <summary>
        /// Only channel parameters can pass, matched by the driver channel index.
        /// </summary>
        bool CheckChannelSupported(ParamKindInfo paramKindInfo)
        {
            if (paramKindInfo.Parent is ChannelParamDataInfo channel)
            {
                // The index is widened to ulong for the comparison. The error channel and the
                // serial parameter never go through this check.
                return AvailableChannelIndexes.Contains((ulong)channel.ChannelInfo.Index);
            }

            return false;
        }

        #endregion
    }
}
