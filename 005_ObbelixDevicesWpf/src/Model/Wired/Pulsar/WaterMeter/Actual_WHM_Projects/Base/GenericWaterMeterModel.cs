/*
 * Provides the shared model for a family of water meters. The static device-info properties are
 * filled once by ReadStaticDeviceInformation, which reads the device through
 * GenericWaterMeterDriver inside DriverProcessing and stores the results in a property scope. The
 * constructor later reads those stored values to build an "about" dashboard and a battery "state"
 * dashboard. ParamSet then uses the same stored values to decide which shared parameter
 * definitions from the static Params class to expose. Subclasses narrow that set through the three
 * abstract Available* lists, which filter channels by index, driver properties by name path and
 * journal error events by index.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base
{
    /// <summary>
    /// Concrete subclasses must supply AvailableErrorIndexes, AvailableChannelIndexes and
    /// AvailablePropertyNames. Everything this base yields is checked against those lists, so an
    /// empty list hides the matching group entirely.
    /// </summary>
    [
        PulsarDeviceSupportDateTime,
        PulsarDeviceSupportNetAddress,
        PulsarDeviceSupportPassword
    ]
    public abstract class GenericWaterMeterModel
        : PulsarIotDeviceModel,
            IPulsarSerialResponsible
    {

        #region Constructors

        /// <summary>
        /// Holds the factory number read from the device. When the device reports 0,
        /// ReadStaticDeviceInformation stores the driver address in its place, so this value is
        /// non-zero whenever the address is.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo serialNumberProperty =
            new UintPropertyDeviceInfo(
                "edbcfa8f-b480-4ae6-8935-fcf3e91447ab",
                0);

        /// <summary>
        /// Each bit i set in this 32-bit mask asks GetArchiveChannels to emit month, day and hour
        /// archive entries for the current channel whose driver channel index equals i.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo archiveChannelsMaskProperty =
            new UintPropertyDeviceInfo(
                "2baae272-3cf1-4ad7-9dc2-2107aa1d1a7e",
                0);

        /// <summary>
        /// GetCurrentChannels compares this against EepromSize._64. The reverse-flow volume channel
        /// is offered only on that size or larger, and only when isReverseFlowEnabledProperty is
        /// also true. The default is _16.
        /// </summary>
        protected static readonly EnumPropertyDeviceInfo<EepromSize> eepromSizeProperty =
            new EnumPropertyDeviceInfo<EepromSize>(
                "44fcde99-f9d9-4e62-816c-b75f2bd58a7c",
                EepromSize._16);

        /// <summary>
        /// Controls how many entries GetCurrentChannels takes from Params.PulseInputsChannels and
        /// how many pairs GetParameters takes from Params.PulseInputsParameters. Params defines
        /// four inputs, so only values 0 through 4 index into those lists.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo pulseInputsCountProperty =
            new UintPropertyDeviceInfo(
                "1f1c962b-ec43-4170-8bb6-42b1ecab68c4",
                0);

        /// <summary>
        /// Read together with eepromSizeProperty in GetCurrentChannels. Setting this to true alone
        /// does not expose the reverse-flow channel.
        /// </summary>
        protected static readonly BoolPropertyDeviceInfo isReverseFlowEnabledProperty =
            new BoolPropertyDeviceInfo(
                "4fdcf9e0-de95-4692-a5f9-101e803e1382",
                false);

        /// <summary>
        /// GetParameters takes two entries from Params.PulseOutputsParameters per output. Params
        /// defines a single output (two entries), so only 0 and 1 index into that list.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo pulseOutputsCountProperty =
            new UintPropertyDeviceInfo(
                "d8f593e8-415f-4b6e-9402-720610fcf3b4",
                0);

        /// <summary>
        /// When this equals UartConfigurations.MBus_2400_8E1, GetParameters adds
        /// Params.MBusParameter. Any other value leaves the M-Bus network address hidden.
        /// </summary>
        protected static readonly EnumPropertyDeviceInfo<UartConfigurations> uartConfigProperty =
            new EnumPropertyDeviceInfo<UartConfigurations>(
                "ab9d2ebd-89ed-4633-8046-2943a8c0119e",
                UartConfigurations._38400_8N1);

        /// <summary>
        /// The minimum, maximum and sensitivity flow values below are shown on the about dashboard.
        /// All three are also passed together to GetStringDU, where they must match one table row.
        /// </summary>
        protected static readonly RealPropertyDeviceInfo minimumConsumptionProperty =
            new RealPropertyDeviceInfo(
                "59cb6924-2906-4227-ef54-b1cf98151797",
                3);

        /// <summary>
        /// Stored as a double by ReadStaticDeviceInformation after casting the driver value, and
        /// read back in the constructor.
        /// </summary>
        protected static readonly RealPropertyDeviceInfo maximumConsumptionProperty =
            new RealPropertyDeviceInfo(
                "e8c5184b-2c30-4d5a-cb9a-39b9c832eed9",
                3);

        /// <summary>
        /// Third key of the GetStringDU lookup. A mismatch in any one of the three values makes
        /// that lookup return the unknown text.
        /// </summary>
        protected static readonly RealPropertyDeviceInfo flowSensitivityProperty =
            new RealPropertyDeviceInfo(
                "16b96781-3d7f-420d-9366-60001c27750d",
                3);

        /// <summary>
        /// CheckEventJournalSupported treats any value above zero as "the event journal exists".
        /// The default of 0 therefore disables the journal until a positive depth has been read.
        /// </summary>
        protected static readonly UintPropertyDeviceInfo eventJournalArchiveDepthProperty
            = new UintPropertyDeviceInfo(
                "b037cdea-a12b-4a4e-e79f-884dac6fb61f",
                0);

        /// <summary>
        /// The new modifier hides the base Info. This one references the Info of the three concrete
        /// models plus the eleven property infos declared above. A property added to the model must
        /// also be listed here alongside them.
        /// </summary>
        public static readonly new ClassDeviceInfo Info =
            new ClassDeviceInfo(
                "f305d26a-a034-486d-9546-1522ba5aa6bc",
                WHM_48_WaterMeterModel.Info,
                WHM_72_56_WaterMeterModel.Info,
                WHM_89_WaterMeterModel.Info,
                serialNumberProperty,
                archiveChannelsMaskProperty,
                eepromSizeProperty,
                pulseInputsCountProperty,
                isReverseFlowEnabledProperty,
                pulseOutputsCountProperty,
                uartConfigProperty,
                minimumConsumptionProperty,
                maximumConsumptionProperty,
                flowSensitivityProperty,
                eventJournalArchiveDepthProperty
            );

        /// <summary>
        /// Runs every read inside one DriverProcessing call on a single driver instance. Serial
        /// number, address and the three flow values are read unguarded, so a failure in any of
        /// them ends the whole lambda. The other reads are wrapped in MayThrow, so each of those
        /// can fail on its own while the rest still run.
        /// </summary>
        protected static void ReadStaticDeviceInformation(
            BaseDeviceModel context,
            PropertyDeviceInfoScope propertyScope)
        {
            // The cast throws InvalidCastException if the context is not a PulsarDeviceModel.
            // Callers must pass a Pulsar model.
            var device = (PulsarDeviceModel)context;

            var driver = device.CreateDriver<GenericWaterMeterDriver>();

            device.DriverProcessing(
                () =>
                {
                    Log.Message(
                        "Чтение заводского номера устройства «{0}»...",
                        LoggerLevel.Main,
                        device);
                    var serialNumber = driver.NetSerialNumber;
                    Log.Message(
                        "Успешно прочитан заводского номер «{0}»",
                        LoggerLevel.Steps,
                        serialNumber);
                    // Example: NetSerialNumber returns 0 and the driver address is 17, so 17 is
                    // stored as the serial number and later shown as "00000017".
                    if (serialNumber == 0)
                        serialNumber = driver.Address;

                    propertyScope.Set(
                        serialNumberProperty,
                        serialNumber);
                    propertyScope.Set(
                        AddressProperty,
                        driver.NetAddress);

                    // MayThrow catches the exception and returns it. Its result is not examined
                    // here, so a failed read simply leaves archiveChannelsMaskProperty unset in
                    // the scope, and the next read still runs.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение маски архивируемых каналов устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            var archiveChannelsMask = driver.NetArchiveChannelsMask;
                            Log.Message(
                                "Маска архивируемых каналов успешно прочитана",
                                LoggerLevel.Main);

                            propertyScope.Set(
                                archiveChannelsMaskProperty,
                                archiveChannelsMask);
                        });

                    // Same guarded pattern. If this fails, eepromSizeProperty is not set by this
                    // read, which affects whether the reverse-flow channel can appear.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение размера EEPROM устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            var eepromSize = driver.NetEepromSize;
                            Log.Message(
                                "Размер EEPROM успешно прочитан",
                                LoggerLevel.Main);

                            propertyScope.Set(
                                eepromSizeProperty,
                                eepromSize);
                        });

                    // The driver reports the count as a different type, so it is cast to uint to
                    // fit pulseInputsCountProperty.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение количества импульсных входов устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            var pulseInputsCount = driver.NetPusleCablesParameters.InputsCount;
                            Log.Message(
                                "Количество импульсных входов успешно прочитано",
                                LoggerLevel.Steps);

                            propertyScope.Set(
                                pulseInputsCountProperty,
                                (uint) pulseInputsCount);
                        });

                    // Guarded read of the reverse-flow flag, consumed only together with the
                    // EEPROM size in GetCurrentChannels.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение параметра учет обратного потока устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            var isReverseFlowEnabled = driver.NetIsReverseFlowEnabled;
                            Log.Message(
                                "Параметр учет обратного потока успешно прочитан",
                                LoggerLevel.Steps);

                            propertyScope.Set(
                                isReverseFlowEnabledProperty,
                                isReverseFlowEnabled);
                        });

                    // Reads the outputs half of the same pulse-cable parameters object that
                    // supplied the input count above.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение количества импульсных выходов устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            var pulseOutputsCount = driver.NetPusleCablesParameters.OutputsCount;
                            Log.Message(
                                "Количество импульсных выходов успешно прочитано",
                                LoggerLevel.Steps);

                            propertyScope.Set(
                                pulseOutputsCountProperty,
                                (uint) pulseOutputsCount);
                        });

                    // Unlike the other guarded reads, this one writes the driver value straight
                    // into the scope with no success log after it.
                    MayThrow(
                        () =>
                        {
                            Log.Message(
                                "Чтение конфигурации UART устройства «{0}»...",
                                LoggerLevel.Main,
                                device);
                            propertyScope.Set(
                                uartConfigProperty,
                                driver.NetUartConfig);
                        });

                    // This read and the two after it are outside MayThrow. If any of them throws,
                    // the event-journal depth below is never read in this pass.
                    Log.Message(
                        "Чтение параметра минимальный расход устройства «{0}»...",
                        LoggerLevel.Main,
                        device);
                    var minimumConsumption = driver.NetMinimumConsumption;
                    Log.Message(
                        "Успешно прочитан минимальный расход",
                        LoggerLevel.Steps);

                    propertyScope.Set(
                        minimumConsumptionProperty,
                        (double) minimumConsumption);

                    Log.Message(
                        "Чтение параметра максимальный расход устройства «{0}»...",
                        LoggerLevel.Main,
                        device);
                    var maximumConsumption = driver.NetMaximumConsumption;
                    Log.Message(
                        "Успешно прочитан максимальный расход",
                        LoggerLevel.Steps);

                    propertyScope.Set(
                        maximumConsumptionProperty,
                        (double) maximumConsumption);

                    Log.Message(
                        "Чтение параметра чувствительность расхода устройства «{0}»...",
                        LoggerLevel.Main,
                        device);
                    var flowSensitivity = driver.NetFlowSensitivity;
                    Log.Message(
                        "Успешно прочитан чувствительность расхода",
                        LoggerLevel.Steps);

                    propertyScope.Set(
                        flowSensitivityProperty,
                        (double) flowSensitivity);

                    // Failure here only leaves the depth unset, which keeps
                    // CheckEventJournalSupported false unless a positive depth was already stored.
                    MayThrow(() =>
                    {
                        Log.Message(
                            "Чтение параметра глубины  «{0}»...",
                            LoggerLevel.Main,
                            device);
                        // EventLogDepth is cast to uint so it fits
                        // eventJournalArchiveDepthProperty.
                        var eventLogDepth = driver.NetArchivingDepthInfo.EventLogDepth;
                        Log.Message(
                            "Успешно прочитан параметр глубины архивирования журнала событий",
                            LoggerLevel.Steps);

                        propertyScope.Set(
                            eventJournalArchiveDepthProperty,
                            (uint) eventLogDepth);
                    });
                });
        }

        /// <summary>
        /// Builds the UI from values already held in storage and does not contact the device. The
        /// stored values should therefore be read by ReadStaticDeviceInformation beforehand, or the
        /// dashboard shows the property defaults.
        /// </summary>
        protected internal GenericWaterMeterModel(
            PropertyDeviceInfoStorage storage)
                : base(storage)
        {
            summaryInfo.IconName = "016";

            EepromSize = storage.Get(eepromSizeProperty);
            SerialNumber = storage.Get(serialNumberProperty);
            Address = storage.Get(AddressProperty);
            // CreateErrorMask is virtual and is called here, so an override runs before any
            // subclass constructor body. An override must not depend on fields that the subclass
            // sets in its own constructor.
            Errors = CreateErrorMask();

            aboutDashboard = new DashboardModel()
            {
                Name = "Об устройстве"
            };
            // Inserting at index 0 puts "about" ahead of any dashboards the base constructor
            // already added.
            summaryInfo.Dashboards.Insert(0, aboutDashboard);

            // The "D8" format zero-pads to eight digits. For example, 1234 becomes "00001234",
            // while a number with more digits prints in full.
            aboutDashboard.Add(
                "Заводской номер",
                SerialNumber.ToString("D8"));

            // The meter type comes from the tens digit of Version.Modification (see
            // GetConsumptionMeterType).
            aboutDashboard.Add(
                "Тип расходомера",
                GetConsumptionMeterType().FriendlyName());

            // The stored double is interpolated with the current culture's formatting, followed by
            // the unit text.
            var minimumConsumption = storage.Get(minimumConsumptionProperty);
            aboutDashboard.Add(
                "Минимальный расход",
                $"{minimumConsumption} м3/ч");

            var maximumConsumption = storage.Get(maximumConsumptionProperty);
            aboutDashboard.Add(
                "Максимальный расход",
                $"{maximumConsumption} м3/ч");

            var flowSensitivity = storage.Get(flowSensitivityProperty);
            aboutDashboard.Add(
                "Чувствительность расхода",
                $"{flowSensitivity} м3/ч");

            var interfaceType = GetConnectionInterface();

            // The pulse-input count row is added only for the RS485 and Pulse interfaces.
            // PulsarIot, LoRa, WMBus and unknown interfaces do not show it.
            if (interfaceType == ConnectionInterfaceTypes.RS485
                || interfaceType == ConnectionInterfaceTypes.Pulse)
            {
                aboutDashboard.Add(
                    "Кол-во импульсных входов",
                    Storage
                        .Get(pulseInputsCountProperty)
                        .ToString());
            }

            // Shows the first element of the table row matching all three flow values, or the
            // unknown text when no row matches.
            aboutDashboard.Add(
                "ДУ",
                GetStringDU(
                    minimumConsumption,
                    maximumConsumption,
                    flowSensitivity)
            );

            aboutDashboard.Add(
                "Интерфейс подключения",
                interfaceType.FriendlyName());

            stateDashboard = new DashboardModel()
            {
                Name = "Состояние"
            };
            // The state dashboard is appended last. Its first item is the battery row, which
            // RefrashStateDashboard overwrites by position.
            summaryInfo.Dashboards.Add(stateDashboard);

            stateDashboard.Add("Напряжение батареи", "Не прочитано");
            // The refresh command triggers a live device read of battery voltage. Nothing is read
            // from the device until the user invokes it.
            stateDashboard.RefreshCommand = new AsyncCommand(RefrashStateDashboard);
        }

        /// <summary>
        /// aboutDashboard is filled once in the constructor. Subclasses may add further rows to it.
        /// </summary>
        protected readonly DashboardModel aboutDashboard;
        /// <summary>
        /// stateDashboard's item 0 must stay the battery row, because the refresh handler writes to
        /// Items[0] directly.
        /// </summary>
        protected readonly DashboardModel stateDashboard;

        #endregion


        #region Properties

        public override string SmallIconKey =>
            DeviceGroupHelper.GetIconKey(DeviceGroup.WaterMeter);

        public override string FriendlyName =>
            GetFriendlyName(
                DeviceGroup.WaterMeter,
                Manufacturer.Pulsar);

        /// <summary>
        /// Captured once from storage at construction. A later change to the stored EEPROM size
        /// does not affect this instance.
        /// </summary>
        protected EepromSize EepromSize { get; }

        /// <summary>
        /// Copied from storage at construction. ExecuteParamTask answers serial-number reads from
        /// this value instead of querying the device.
        /// </summary>
        public uint SerialNumber { get; private set; }

        public override string ParamProviderName => ToString();

        public override ParamVisualInfo ParamProviderVisualInfo =>
            new ParamVisualInfo(2.2);

        /// <summary>
        /// The set is built lazily in a fixed order: serial number, base entries, current channels,
        /// archive channels, then driver-property parameters. Each enumeration recomputes the set
        /// from storage and the subclass lists, so results follow the currently stored static
        /// information.
        /// </summary>
        public override IEnumerable<ParamKindInfo> ParamSet
        {
            get
            {
                // Yielded without any support check, so every variant exposes the serial number.
                yield return Params.SerialNumberParameter;

                foreach (var paramSetItem in base.ParamSet)
                    yield return paramSetItem;

                // The error channel is created on the first enumeration of each instance. Its mask
                // keys are bit values, not bit positions: index 3 becomes 2^3 = 8, and index 12
                // becomes 4096. The empty-mask text and the "," separator come from the
                // MaskValueFormat arguments.
                if (ErrorChannel == null)
                {
                    ErrorChannel = new ChannelParamDataInfo(
                        "5e03606f-f222-4f95-d2a3-cae6655d1c19",
                        "Ошибки",
                        AccountValueGroup.Interval,
                        new MaskValueFormat(
                            Errors.ToDictionary(p => (ulong)Math.Pow(2, p.Key), p => p.Value),
                            "ошибок нет",
                            ","),
                        ValueUnit.Empty,
                        new ParamVisualInfo(4.2),
                        GenericWaterMeterDriver.Channels.ErrorFlagsChannelInfo);

                    // Params.Channels is static and shared by every instance. The name check stops
                    // repeated additions, so the entry added by the first instance is the one that
                    // all later instances yield through Params.Channels.
                    if (!Params.Channels.Any(c => c.Parent.Name == ErrorChannel.Name))
                        Params.Channels.Add(new ParamKindInfo(ErrorChannel, CurrentValueKind.ReadOnly));
                }

                // Keeps only channels whose driver channel index is in AvailableChannelIndexes.
                // Non-channel entries are dropped.
                foreach (var channel in GetCurrentChannels())
                {
                    if(CheckCurrentCahnnelSupported(channel))
                        yield return channel;
                }

                // Archive entries are built from unfiltered current channels, so they are filtered
                // here with the same index check.
                foreach (var channel in GetArchiveChannels())
                {
                    if (CheckCurrentCahnnelSupported(channel))
                        yield return channel;
                }

                // Only DriverPropertyParamDataInfo entries whose name path appears in
                // AvailablePropertyNames pass this check.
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
        /// Routes the base class's driver creation to the water-meter driver type, so shared Pulsar
        /// code talks to GenericWaterMeterDriver.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            return CreateDriver();
        }

        public GenericWaterMeterDriver CreateDriver()
        {
            return CreateDriver<GenericWaterMeterDriver>();
        }

        /// <summary>
        /// Takes the first serial-number read task out of the list and answers it from the cached
        /// SerialNumber. Removing it first means base.ExecuteParamTask never sends that read to the
        /// device. Any further identical tasks in the same list go to the base unchanged.
        /// </summary>
        protected override void ExecuteParamTask(
            IList<ParamTaskInfo> source)
        {
            var task = source
                .OfType<ReadCurrentParamTaskInfo>()
                .FirstOrDefault(t => Equals(t.ParamKind, Params.SerialNumberParameter));

            if (task != null)
            {
                source.Remove(task);

                task.Execute(
                    this,
                    () => task.ResultReceive(
                        this,
                        new ParamTaskValue(ValueData.FromUnsigned(SerialNumber))
                        )
                    );
            }

            base.ExecuteParamTask(source);
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Keys are bit positions 0 to 12, matching the indexes used in GetErrorEvents. ParamSet
        /// converts each key to its bit value before building the mask format. An override may add
        /// or replace entries, but must keep keys below 64 so the conversion fits a ulong.
        /// </summary>
        protected virtual IDictionary<ulong, string> CreateErrorMask()
        {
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
                { 12, "Измерительный контроллер" }
            };
        }

        /// <summary>
        /// Order: shared Params.Channels, then the first N pulse-input channels where N is the
        /// stored input count, then the reverse-flow channel if allowed. The EEPROM check relies on
        /// the underlying values of EepromSize being ordered by size.
        /// </summary>
        protected virtual IEnumerable<ParamKindInfo> GetCurrentChannels()
        {
            foreach (var channel in Params.Channels)
                yield return channel;

            var pulseInputsCount = Storage.Get(pulseInputsCountProperty);
            // Example: a stored count of 2 yields the "Объём 1" and "Объём 2" channels. A count
            // above 4 would index past the four defined inputs.
            for (int i = 0; i < pulseInputsCount; i++)
                yield return Params.PulseInputsChannels[i];

            if (EepromSize >= EepromSize._64 && Storage.Get(isReverseFlowEnabledProperty))
                yield return Params.ReverseFlowVolumeChannel;
        }

        /// <summary>
        /// Expands each set mask bit into three archive entries (month, day, hour) for the matching
        /// current channel. For example, a mask of 0b101 checks channel indexes 0 and 2 and yields
        /// six entries if both exist. Bits with no matching current channel yield nothing.
        /// </summary>
        IEnumerable<ParamKindInfo> GetArchiveChannels()
        {
            var data = Bitmask.Parse32(Storage.Get(archiveChannelsMaskProperty));

            for (var i = 0; i < data.Length; i++)
            {
                if (data[i])
                {
                    // GetCurrentChannels is re-enumerated for each set bit. The cast requires
                    // every current channel's Parent to be a ChannelParamDataInfo, which holds for
                    // the entries Params creates.
                    var channelParameter = GetCurrentChannels()
                        .FirstOrDefault(p =>
                            ((ChannelParamDataInfo)
                                p.Parent).ChannelInfo.Index ==
                            i);

                    if (channelParameter != null)
                    {
                        yield return new ParamKindInfo(
                            channelParameter.Parent,
                            ArchiveValueKind.Month1);

                        yield return new ParamKindInfo(
                            channelParameter.Parent,
                            ArchiveValueKind.Day1);

                        yield return new ParamKindInfo(
                            channelParameter.Parent,
                            ArchiveValueKind.Hour1);
                    }
                }
            }
        }

        /// <summary>
        /// Order: shared Params.Parameters, an optional M-Bus address, pulse-input pairs, then
        /// pulse-output pairs. The pair loops depend on Params storing each input's and output's
        /// Weight and MinimalPulse/Duration entries next to each other.
        /// </summary>
        protected virtual IEnumerable<ParamKindInfo> GetParameters()
        {
            foreach (var parameter in Params.Parameters)
                yield return parameter;

            if (Storage.Get(uartConfigProperty) ==
                UartConfigurations.MBus_2400_8E1)
                yield return Params.MBusParameter;

            var pulseInputsCount = Storage.Get(pulseInputsCountProperty);
            var i = 0;
            // Example: an input count of 2 makes the bound 4. The loop yields indexes 0 to 3,
            // which are Weight and MinimalPulse for Input1, then the same pair for Input2.
            while (i < pulseInputsCount * 2)
            {
                yield return Params.PulseInputsParameters[i];
                yield return Params.PulseInputsParameters[i + 1];
                i = i + 2;
            }

            var pulseOutputsCount = Storage.Get(pulseOutputsCountProperty);
            i = 0;
            // Same pairing for outputs. A count of 1 yields index 0 (Weight) and index 1
            // (Duration) of Output1.
            while (i < pulseOutputsCount * 2)
            {
                yield return Params.PulseOutputsParameters[i];
                yield return Params.PulseOutputsParameters[i + 1];
                i = i + 2;
            }
        }

        /// <summary>
        /// Uses the last decimal digit of the modification. For example, 12 % 10 = 2 gives
        /// PulsarIot, while 7 % 10 = 7 matches no case and gives Unknown. Subclasses may override
        /// the mapping.
        /// </summary>
        protected virtual ConnectionInterfaceTypes GetConnectionInterface()
        {
            switch (Version.Modification % 10)
            {
                case 0:
                    return ConnectionInterfaceTypes.Pulse;
                case 1:
                    return ConnectionInterfaceTypes.RS485;
                case 2:
                    return ConnectionInterfaceTypes.PulsarIot;
                case 3:
                    return ConnectionInterfaceTypes.Lora;
                case 4:
                    return ConnectionInterfaceTypes.WMBus;
            }

            return ConnectionInterfaceTypes.Unknown;
        }

        /// <summary>
        /// Any modification whose integer division by 10 is zero (0 to 9) is Mechanical, and every
        /// other value is Ultrasonic. For example, 12 / 10 = 1 gives Ultrasonic, as does 25.
        /// </summary>
        protected virtual ConsumptionMeterTypes GetConsumptionMeterType()
        {
            if (Version.Modification / 10 == 0)
                return ConsumptionMeterTypes.Mechanical;

            return ConsumptionMeterTypes.Ultrasonic;
        }

        /// <summary>
        /// The Description attributes hold the display text that the constructor shows through
        /// FriendlyName(). The numeric values match the digits returned by GetConnectionInterface.
        /// </summary>
        public enum ConnectionInterfaceTypes
        {
            [System.ComponentModel.Description("Импульсный выход")]
            Pulse = 0,

            [System.ComponentModel.Description("RS485")]
            RS485 = 1,

            [System.ComponentModel.Description("Пульсар Iot")]
            PulsarIot = 2,

            [System.ComponentModel.Description("LoRa WAN")]
            Lora = 3,

            [System.ComponentModel.Description("WMBus")]
            WMBus = 4,

            [System.ComponentModel.Description("Неизвестно")]
            Unknown = 5
        }

        /// <summary>
        /// Values line up with the two outcomes of GetConsumptionMeterType.
        /// </summary>
        public enum ConsumptionMeterTypes
        {
            [System.ComponentModel.Description("Механический")]
            Mechanical = 0,

            [System.ComponentModel.Description("Ультразвуковой")]
            Ultrasonic = 1
        }

        /// <summary>
        /// Each row holds an int result followed by minimum, maximum and sensitivity as floats.
        /// FirstOrDefault returns the first row whose three floats are each within 0.0001 of the
        /// doubles passed in. The tolerance absorbs float-to-double widening, such as 0.06f
        /// becoming 0.0599999986. Where several rows share the same three values, the earliest one
        /// wins.
        /// </summary>
        protected string GetStringDU(
            double minimumConsumption,
            double maximumConsumption,
            double flowSensitivity)
        {
            var result = new List<Tuple<int, float, float, float>>
                {
                    new Tuple<int, float, float, float>(15, 0.06f, 3, 0.003f),
                    new Tuple<int, float, float, float>(15, 0.04f, 2, 0.002f),
                    new Tuple<int, float, float, float>(15, 0.03f, 3, 0.015f),
                    new Tuple<int, float, float, float>(15, 0.02f, 3, 0.01f),
                    new Tuple<int, float, float, float>(15, 0.015f, 3, 0.01f),
                    new Tuple<int, float, float, float>(20, 0.01f, 5, 0.05f),
                    new Tuple<int, float, float, float>(20, 0.005f, 5, 0.025f),
                    new Tuple<int, float, float, float>(15, 0.015f, 3, 0.003f),
                    new Tuple<int, float, float, float>(20, 0.025f, 5, 0.005f),
                    new Tuple<int, float, float, float>(25, 0.035f, 7, 0.007f),
                    new Tuple<int, float, float, float>(32, 0.06f, 12, 0.012f),
                    new Tuple<int, float, float, float>(40, 0.1f, 20, 0.02f),
                    new Tuple<int, float, float, float>(50, 0.09f, 60, 0.018f),
                    new Tuple<int, float, float, float>(50, 0.27f, 60, 0.054f),
                    new Tuple<int, float, float, float>(50, 0.45f, 60, 0.09f),
                    new Tuple<int, float, float, float>(65, 0.12f, 90, 0.024f),
                    new Tuple<int, float, float, float>(65, 0.36f, 90, 0.072f),
                    new Tuple<int, float, float, float>(65, 0.6f, 90, 0.12f),
                    new Tuple<int, float, float, float>(80, 0.18f, 240, 0.036f),
                    new Tuple<int, float, float, float>(80, 0.6f, 240, 0.126f),
                    new Tuple<int, float, float, float>(80, 0.9f, 240, 0.18f),
                    new Tuple<int, float, float, float>(100, 0.3f, 300, 0.06f),
                    new Tuple<int, float, float, float>(100, 0.9f, 300, 0.18f),
                    new Tuple<int, float, float, float>(100, 1.5f, 300, 0.3f),
                    new Tuple<int, float, float, float>(125, 0.45f, 500, 0.09f),
                    new Tuple<int, float, float, float>(125, 1.35f, 500, 0.27f),
                    new Tuple<int, float, float, float>(125, 2.25f, 500, 0.45f),
                    new Tuple<int, float, float, float>(150, 0.6f, 500, 0.12f),
                    new Tuple<int, float, float, float>(150, 1.8f, 500, 0.36f),
                    new Tuple<int, float, float, float>(150, 3, 500, 0.6f),
                    new Tuple<int, float, float, float>(200, 1.5f, 1000, 0.3f),
                    new Tuple<int, float, float, float>(200, 4, 1000, 0.9f),
                    new Tuple<int, float, float, float>(200, 7.5f, 1000, 1.5f),
                    new Tuple<int, float, float, float>(100, 1, 200, 0.333f),
                    new Tuple<int, float, float, float>(100, 0.8f, 200, 0.267f),
                    new Tuple<int, float, float, float>(100, 0.64f, 200, 0.213f),
                    new Tuple<int, float, float, float>(100, 0.4f, 200, 0.133f),
                    new Tuple<int, float, float, float>(100, 0.32f, 200, 0.107f),
                    new Tuple<int, float, float, float>(100, 0.2f, 200, 0.067f),
                    new Tuple<int, float, float, float>(100, 1.563f, 312.5f, 0.521f),
                    new Tuple<int, float, float, float>(100, 1.25f, 312.5f, 0.417f),
                    new Tuple<int, float, float, float>(100, 1, 312.5f, 0.333f),
                    new Tuple<int, float, float, float>(100, 0.625f, 312.5f, 0.208f),
                    new Tuple<int, float, float, float>(100, 0.5f, 312.5f, 0.167f),
                    new Tuple<int, float, float, float>(100, 0.313f, 312.5f, 0.104f),
                    new Tuple<int, float, float, float>(125, 1.563f, 312.5f, 0.521f),
                    new Tuple<int, float, float, float>(125, 1.25f, 312.5f, 0.417f),
                    new Tuple<int, float, float, float>(125, 1, 312.5f, 0.333f),
                    new Tuple<int, float, float, float>(125, 0.625f, 312.5f, 0.208f),
                    new Tuple<int, float, float, float>(125, 0.5f, 312.5f, 0.167f),
                    new Tuple<int, float, float, float>(125, 0.313f, 312.5f, 0.104f),
                    new Tuple<int, float, float, float>(125, 2.5f, 500, 0.833f),
                    new Tuple<int, float, float, float>(125, 2, 500, 0.667f),
                    new Tuple<int, float, float, float>(125, 1.6f, 500, 0.533f),
                    new Tuple<int, float, float, float>(125, 1, 500, 0.333f),
                    new Tuple<int, float, float, float>(125, 0.8f, 500, 0.267f),
                    new Tuple<int, float, float, float>(125, 0.5f, 500, 0.167f),
                    new Tuple<int, float, float, float>(150, 2.5f, 500, 0.833f),
                    new Tuple<int, float, float, float>(150, 2, 500, 0.667f),
                    new Tuple<int, float, float, float>(150, 1.6f, 500, 0.533f),
                    new Tuple<int, float, float, float>(150, 1, 500, 0.333f),
                    new Tuple<int, float, float, float>(150, 0.8f, 500, 0.267f),
                    new Tuple<int, float, float, float>(150, 0.5f, 500, 0.167f),
                    new Tuple<int, float, float, float>(150, 3.938f, 787.5f, 1.313f),
                    new Tuple<int, float, float, float>(150, 3.15f, 787.5f, 1.05f),
                    new Tuple<int, float, float, float>(150, 2.52f, 787.5f, 0.84f),
                    new Tuple<int, float, float, float>(150, 1.575f, 787.5f, 0.525f),
                    new Tuple<int, float, float, float>(150, 1.26f, 787.5f, 0.42f),
                    new Tuple<int, float, float, float>(150, 0.788f, 787.5f, 0.263f),
                    new Tuple<int, float, float, float>(200, 3.938f, 787.5f, 1.313f),
                    new Tuple<int, float, float, float>(200, 3.15f, 787.5f, 1.05f),
                    new Tuple<int, float, float, float>(200, 2.52f, 787.5f, 0.84f),
                    new Tuple<int, float, float, float>(200, 1.575f, 787.5f, 0.525f),
                    new Tuple<int, float, float, float>(200, 1.26f, 787.5f, 0.42f),
                    new Tuple<int, float, float, float>(200, 0.788f, 787.5f, 0.263f),
                    new Tuple<int, float, float, float>(200, 6.25f, 1250, 2.08f),
                    new Tuple<int, float, float, float>(200, 5, 1250, 1.667f),
                    new Tuple<int, float, float, float>(200, 4, 1250, 1.333f),
                    new Tuple<int, float, float, float>(200, 2.5f, 1250, 0.833f),
                    new Tuple<int, float, float, float>(200, 2, 1250, 0.667f),
                    new Tuple<int, float, float, float>(200, 1.25f, 1250, 0.417f)
            }.FirstOrDefault(p =>
                    Math.Abs(p.Item2 - minimumConsumption) <= 0.0001 &&
                    Math.Abs(p.Item3 - maximumConsumption) <= 0.0001 &&
                    Math.Abs(p.Item4 - flowSensitivity) <= 0.0001
            );

            // Example: minimum 0.06, maximum 3 and sensitivity 0.003 match the first row, so the
            // method returns "15". Changing any one value by more than 0.0001 falls through to the
            // unknown text.
            if (result != null)
                return result.Item1.ToString();

            return "Неизвестно";
        }


        /// <summary>
        /// async void, so exceptions escaping the awaited task are not observed by a caller. The
        /// method first waits for the connection task, then finalizes the command, then writes the
        /// result into the battery row.
        /// </summary>
        async void RefrashStateDashboard()
        {
            // Stays null unless the connection lambda reaches the assignment, which makes the row
            // show the "not available" text.
            ushort? batteryVoltage = null;
            await CreateConnectionTask(
                () =>
                {
                    var device = CreateDriver();

                    Log.Message(
                        "Чтение напряжения батареи устройства «{0}»...",
                        LoggerLevel.Main,
                        this);
                    batteryVoltage = device.NetBatteryVoltage;
                    Log.Message(
                        "Успешно прочитано напряжение батареи устройства «{0}»",
                        LoggerLevel.Steps);
                });

            // AsyncFinalize runs before the content update. It finishes the command's async state
            // whether or not a voltage was read.
            AsyncCommandHelper.AsyncFinalize(stateDashboard.RefreshCommand);

            // Example: a reading of 3600 is shown as "3600 мВ". Items[0] is the battery row the
            // constructor added first.
            stateDashboard.Items[0].Content = batteryVoltage.HasValue
                ? $"{batteryVoltage} мВ"
                : "н/д";
        }

        /// <summary>
        /// A depth of 0, or no stored depth, reports the journal as unsupported, so the base class
        /// can skip journal handling.
        /// </summary>
        protected override bool CheckEventJournalSupported()
        {
            return Storage.Get(eventJournalArchiveDepthProperty) > 0;
        }

        /// <summary>
        /// Fixed device events are always listed. Error events are kept only when their index is
        /// among the variant's available error indexes.
        /// </summary>
        protected override List<EventModel> GetEvents()
        {
            // The device events listed first are included for every variant. The paired entries
            // pair a start code with an end code, such as 0xFB00 with 0xFF00.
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

            // Subtracting 0xF800 from StartCode gives the value compared with
            // AvailableErrorIndexes. For example, a StartCode of 0xF803 becomes 3. Error events
            // whose index a variant does not list are dropped.
            foreach (var item in GetErrorEvents())
            {
                if(AvailableErrorIndexes.Contains(
                    (ulong)(item.StartCode - 0xF800)))
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Indexes 0 to 12 mirror the keys of CreateErrorMask. Indexes 0 to 6 are Alarm and 7 to 12
        /// are Warning. An override that adds events must use indexes that subclasses can list in
        /// AvailableErrorIndexes.
        /// </summary>
        protected virtual List<EventModel> GetErrorEvents()
        {
            return new List<EventModel>()
            {
                EventModel.CreateError("Прибор",
                    "Сброс", 0,
                    CategoryKind.Alarm),
                EventModel.CreateError("Прибор",
                    "Внутренняя память", 1,
                    CategoryKind.Alarm),
                EventModel.CreateError("Прибор",
                    "Внешняя память", 2,
                    CategoryKind.Alarm),
                EventModel.CreateError("Прибор",
                    "Батарея питания разрядилась", 3,
                    CategoryKind.Alarm),
                EventModel.CreateError("Прибор",
                    "Неисправность часового кварца", 4,
                    CategoryKind.Alarm),
                EventModel.CreateError("Радиоканал",
                    "Неисправность RF трансивера", 5,
                    CategoryKind.Alarm),
                EventModel.CreateError("Датчики",
                    "Магнит", 6,
                    CategoryKind.Alarm),
                EventModel.CreateError("Расходомер",
                    "Реверсивный поток воды", 7,
                    CategoryKind.Warning),
                EventModel.CreateError("Датчики",
                    "Нет воды", 8,
                    CategoryKind.Warning),
                EventModel.CreateError("Расходомер",
                    "Низкий расход", 9,
                    CategoryKind.Warning),
                EventModel.CreateError("Расходомер",
                    "Высокий расход", 10,
                    CategoryKind.Warning),
                EventModel.CreateError("Датчики",
                    "Измерительный фронтенд", 11,
                    CategoryKind.Warning),
                EventModel.CreateError("Датчики",
                    "Измерительный контроллер", 12,
                    CategoryKind.Warning)
            };
        }

        /// <summary>
        /// Error indexes the variant supports. GetEvents keeps only error events whose index
        /// appears here.
        /// </summary>
        protected abstract List<ulong> AvailableErrorIndexes { get; }
        /// <summary>
        /// Created lazily by the ParamSet getter and then reused by this instance for later
        /// enumerations.
        /// </summary>
        private ChannelParamDataInfo ErrorChannel;
        /// <summary>
        /// Driver channel indexes the variant supports. Both current and archive channels must have
        /// their index listed here to be exposed.
        /// </summary>
        protected abstract List<ulong> AvailableChannelIndexes { get; }

        /// <summary>
        /// Bit position to name map built once in the constructor and used only to build
        /// ErrorChannel's mask format.
        /// </summary>
        readonly IDictionary<ulong, string> Errors;

        #region Параметры которые всегда доступны


        /// <summary>
        /// Shared by all instances and subclasses. The static constructor fills every list and
        /// field once, in an order the consumers depend on. Parameters and Channels are mutable,
        /// and ParamSet appends the error channel to Channels at run time.
        /// </summary>
        protected static class Params
        {
            /// <summary>
            /// Driver-property parameters offered to every variant before the support check. They
            /// are filled in the DeviceInfo region of the static constructor.
            /// </summary>
            public static List<ParamKindInfo>
                Parameters =
                    new List<ParamKindInfo>();

            /// <summary>
            /// Always-offered channels: forward volume, normal-operation time, and later the error
            /// channel.
            /// </summary>
            public static List<ParamKindInfo>
                Channels =
                    new List<ParamKindInfo>();

            /// <summary>
            /// Index i holds the channel for Input(i+1). GetCurrentChannels reads it by position.
            /// </summary>
            public static readonly List<ParamKindInfo>
                PulseInputsChannels =
                    new List<ParamKindInfo>();

            /// <summary>
            /// Two entries per input: index 2i is Weight and 2i+1 is MinimalPulse for Input(i+1).
            /// GetParameters relies on this interleaving.
            /// </summary>
            public static readonly List<ParamKindInfo>
                PulseInputsParameters =
                    new List<ParamKindInfo>();

            /// <summary>
            /// Two entries per output: Weight, then Duration. Only Output1 is defined.
            /// </summary>
            public static readonly List<ParamKindInfo>
                PulseOutputsParameters =
                    new List<ParamKindInfo>();

            /// <summary>
            /// Kept out of Channels so GetCurrentChannels can add it conditionally.
            /// </summary>
            public static readonly ParamKindInfo
                ReverseFlowVolumeChannel;
            
            /// <summary>
            /// Yielded first by ParamSet and answered from the cached serial number in
            /// ExecuteParamTask.
            /// </summary>
            public static readonly ParamKindInfo
                SerialNumberParameter;

            /// <summary>
            /// Yielded by GetParameters only when the UART configuration is MBus_2400_8E1.
            /// </summary>
            public static readonly ParamKindInfo
                MBusParameter;

            /// <summary>
            /// These groups organize entries for display. Adding an entry to a group does not
            /// expose it; only the lists above feed ParamSet.
            /// </summary>
            public static readonly ParamGroupInfo
                VolumesGroup =
                    new ParamGroupInfo(
                        "f4cb1ddc-8ca2-49e9-857a-d891eb2f2c30",
                        "Объёмы");

            public static readonly ParamGroupInfo
                PulseInputsGroup =
                    new ParamGroupInfo(
                        "c92d2387-85db-4396-8b5a-25316a023f84",
                        "Импульсные входы");

            public static readonly ParamGroupInfo
                TimersGroup =
                    new ParamGroupInfo(
                        "477a8047-1cf8-406f-deee-d588dfbae416",
                        "Счётчики часов");

            public static readonly ParamGroupInfo
                DeviceInfoGroup =
                    new ParamGroupInfo(
                        "7061060a-f298-4727-e44c-d69fe04295e6",
                        "Прибор");

            public static readonly ParamGroupInfo
                ConnectionGroup =
                    new ParamGroupInfo(
                        "dc4d2d39-698d-495d-b677-8fde889ac710",
                        "Подключение");

            /// <summary>
            /// Every channel and property is created once here. Channel entries carry a driver
            /// channel descriptor whose Index is checked against AvailableChannelIndexes. Property
            /// entries carry a name path that is compared with AvailablePropertyNames.
            /// </summary>
            static Params()
            {
                #region Volumes

                var channel = new ChannelParamDataInfo(
                    "91a79052-57fe-434f-bf1f-b27329508eff",
                    "Объём подачи, прямой",
                    AccountValueGroup.Integral,
                    new RealValueFormat(
                        3,
                        new ValueRange(
                            ValueData.FromReal(0),
                            ValueData.FromReal(99999.999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.InputPipeVolumeChannelInfo);
                // The forward volume goes into both its group and Channels, so every variant
                // offers it, subject to the index check.
                VolumesGroup.AddChilds(channel);
                Channels.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                channel = new ChannelParamDataInfo(
                    "de88d017-03d6-4dc8-b307-06b1f24ab9b0",
                    "Объём подачи, реверсный",
                    AccountValueGroup.Integral,
                    new RealValueFormat(
                        3,
                        new ValueRange(
                            ValueData.FromReal(0),
                            ValueData.FromReal(99999.999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.InputPipeReverseVolumeChannelInfo);
                // The reverse volume gets a group entry but not a Channels entry.
                // GetCurrentChannels adds it only when the EEPROM and reverse-flow conditions
                // hold.
                VolumesGroup.AddChilds(channel);
                ReverseFlowVolumeChannel = new ParamKindInfo(channel, CurrentValueKind.ReadOnly);

                #endregion


                #region PulseInputs

                // The four pulse-input volume channels are added in order Input1 to Input4. That
                // order gives the positions GetCurrentChannels takes for a given input count.
                channel = new ChannelParamDataInfo(
                    "3c30ae87-6584-45a8-bc21-ca1a0604c685",
                    "Объём 1",
                    AccountValueGroup.Integral,
                    new RealValueFormat(
                        3,
                        new ValueRange(
                            ValueData.FromReal(0),
                            ValueData.FromReal(99999.999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.PulseInputs.Input1);
                PulseInputsGroup.AddChilds(channel);
                PulseInputsChannels.Add(
                    new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                channel = new ChannelParamDataInfo(
                    "539b01b9-add6-4457-824a-c446677579cf",
                    "Объём 2",
                    AccountValueGroup.Integral,
                    new RealValueFormat(
                        3,
                        new ValueRange(
                            ValueData.FromReal(0),
                            ValueData.FromReal(99999.999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.PulseInputs.Input2);
                PulseInputsGroup.AddChilds(channel);
                PulseInputsChannels.Add(
                    new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                channel = new ChannelParamDataInfo(
                    "4951b73c-f37d-4189-99c8-06d02984b91d",
                    "Объём 3",
                    AccountValueGroup.Integral,
                    new RealValueFormat(
                        3,
                        new ValueRange(
                            ValueData.FromReal(0),
                            ValueData.FromReal(99999.999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.PulseInputs.Input3);
                PulseInputsGroup.AddChilds(channel);
                PulseInputsChannels.Add(
                    new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                channel = new ChannelParamDataInfo(
                    "aa47e4d6-6681-4aa4-90cb-f8e11360e8ca",
                    "Объём 4",
                    AccountValueGroup.Integral,
                    new RealValueFormat(
                        3,
                        new ValueRange(
                            ValueData.FromReal(0),
                            ValueData.FromReal(99999.999))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.PulseInputs.Input4);
                PulseInputsGroup.AddChilds(channel);
                PulseInputsChannels.Add(
                    new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                #endregion

                #region Timers

                // The normal-operation timer is added to Channels directly and always passes
                // through GetCurrentChannels, subject to the index check.
                channel = new ChannelParamDataInfo(
                    "5b589df6-904e-4a7f-a0b4-79bcea7a7445",
                    "Время нормальной работы",
                    AccountValueGroup.Integral,
                    UnsignedValueFormat.Default,
                    ValueUnit.Hour,
                    new ParamVisualInfo(2),
                    GenericWaterMeterDriver.Channels.DurationNormalOperationChannelInfo);
                Channels.Add(new ParamKindInfo(channel, CurrentValueKind.ReadOnly));

                #endregion

                #region DeviceInfo

                // A plain ParamDataInfo, not a driver property, so it would fail
                // CheckParameterSupported. That is why ParamSet yields it directly.
                var paramKind = new ParamDataInfo(
                        "913c39cb-667e-4acb-9edf-4ea6d82c2e8b",
                        "Заводской номер",
                        InfoValueGroup.Default,
                        UnsignedValueFormat.Rank8,
                        ValueUnit.Empty,
                        new ParamVisualInfo(1.2)
                    );
                // Added to the shared Pulsar group rather than one of this class's groups.
                PulsarDeviceModel.SharedParamGroup.AddChilds(paramKind);
                SerialNumberParameter = new ParamKindInfo(paramKind, CurrentValueKind.ReadOnly);

                // The last argument names the driver property to read. CheckParameterSupported
                // compares this property's PropertyNames with each AvailablePropertyNames entry
                // element by element.
                var property = new DriverPropertyParamDataInfo(
                    "b7b5b767-ed48-47b7-9067-2a67891da073",
                    "Расход",
                    AccountValueGroup.Instant,
                    RealValueFormat.Rank5,
                    ValueUnit.CubicMeterPerHour,
                    new ParamVisualInfo(1.3),
                    nameof(GenericWaterMeterDriver.NetConsumption));
                // Offered to every variant whose AvailablePropertyNames includes its name path.
                Parameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadOnly));

                property = new DriverPropertyParamDataInfo(
                    "ae92460f-00a4-481b-a33b-398feae249e6",
                    "Температура прибора",
                    AccountValueGroup.Instant,
                    SignedValueFormat.Default,
                    ValueUnit.Celsius,
                    new ParamVisualInfo(1.7),
                    nameof(GenericWaterMeterDriver.NetMicrocontrollerTemperature));
                PulsarDeviceModel.SharedParamGroup.AddChilds(property);
                Parameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadOnly));

                property = new DriverPropertyParamDataInfo(
                    "e1b201b9-a83d-4d33-ae77-0d5d24f3c51b",
                    "Напряжение батареи",
                    AccountValueGroup.Instant,
                    UnsignedValueFormat.Default,
                    ValueUnit.Millivolt,
                    new ParamVisualInfo(1.7),
                    nameof(GenericWaterMeterDriver.NetBatteryVoltage));
                DeviceInfoGroup.AddChilds(property);
                Parameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadOnly));

                // The format limits displayed or entered values to 0 to 999999 hours.
                property = new DriverPropertyParamDataInfo(
                    "f4b34311-892a-45ec-8674-0d7ed1e7d097",
                    "Общее время работы",
                    AccountValueGroup.Integral,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(0),
                        ValueData.FromUnsigned(999999))),
                    ValueUnit.Hour,
                    new ParamVisualInfo(1.7),
                    nameof(GenericWaterMeterDriver.NetWorkingDuration));
                TimersGroup.AddChilds(property);
                Parameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadOnly));

                property = new DriverPropertyParamDataInfo(
                    "9b7024cf-67a0-4a56-d419-148618df6c59",
                    "Время работы с ошибками",
                    AccountValueGroup.Integral,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(0),
                        ValueData.FromUnsigned(999999))),
                    ValueUnit.Hour,
                    new ParamVisualInfo(2),
                    nameof(GenericWaterMeterDriver.NetWorkingWithErrorsDuration));
                TimersGroup.AddChilds(property);
                Parameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadOnly));

                #endregion



                #region PulseOutputs

                // A local group per output or input. Its entries go only into the lists filled
                // below.
                var group =
                    new ParamGroupInfo(
                        "1b3554fa-980e-4dfd-f0a3-ac425deaca56",
                        "Импульсный выход 1");

                // The three name arguments form a path into the driver's pulse-cable parameters:
                // output 1, then its weight. A variant must list the same sequence to expose it.
                // The accepted range is 0.000001 to 1000000.
                property = new DriverPropertyParamDataInfo(
                    "f98a899e-d76e-4b0f-dc81-9b6b0af61c52",
                    "Вес импульса",
                    ConfigValueGroup.Default,
                    new RealValueFormat(
                        6,
                        new ValueRange(
                            ValueData.FromReal(0.000001),
                            ValueData.FromReal(1000000))),
                    new ValueUnit("л/имп."),
                    new ParamVisualInfo(2),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Output1",
                    "Weight");
                group.AddChilds(property);
                PulseOutputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                // Read-write with a range of 14 to 1000. It is stored right after Weight so it
                // forms the second element of the output pair.
                property = new DriverPropertyParamDataInfo(
                    "a919c04b-ca08-411c-cc94-463500f6adc0",
                    "Длительность импульса и паузы",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(14),
                        ValueData.FromUnsigned(1000))),
                    new ValueUnit("мС"),
                    new ParamVisualInfo(2),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Output1",
                    "Duration");
                group.AddChilds(property);
                PulseOutputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                #endregion


                #region PulseInputs

                group =
                    new ParamGroupInfo(
                        "a40deae7-63c0-4ad7-8acb-bc7314426a86",
                        "Импульсный вход 1");

                // Input weights use cubic meters, unlike the output weight's custom unit. The
                // input index in the name path must agree with this entry's position in
                // PulseInputsParameters.
                property = new DriverPropertyParamDataInfo(
                    "fa17b6a9-9894-43a3-acce-85558609462a",
                    "Вес импульса",
                    ConfigValueGroup.Default,
                    new RealValueFormat(
                        6,
                        new ValueRange(
                            ValueData.FromReal(0.000001),
                            ValueData.FromReal(1000000))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input1",
                    "Weight");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                // MinimalPulse accepts 1 to 2000. It follows the matching Weight so the pair stays
                // together in the list.
                property = new DriverPropertyParamDataInfo(
                    "ab1ca9d1-3fc0-41eb-fa42-5bd2fcb87add",
                    "Минимальный импульс",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(1),
                        ValueData.FromUnsigned(2000))),
                    new ValueUnit("мс"),
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input1",
                    "MinimalPulse");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                group =
                    new ParamGroupInfo(
                        "9cd60073-3bf5-42dc-d0ee-40492418a51f",
                        "Импульсный вход 2");

                property = new DriverPropertyParamDataInfo(
                    "c2e7a5be-61e6-4da7-936f-d764a75d17a4",
                    "Вес импульса",
                    ConfigValueGroup.Default,
                    new RealValueFormat(
                        6,
                        new ValueRange(
                            ValueData.FromReal(0.000001),
                            ValueData.FromReal(1000000))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input2",
                    "Weight");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                property = new DriverPropertyParamDataInfo(
                    "5264be14-c501-466f-9ab5-ee495e26bd87",
                    "Минимальный импульс",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(1),
                        ValueData.FromUnsigned(2000))),
                    new ValueUnit("мс"),
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input2",
                    "MinimalPulse");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                group =
                    new ParamGroupInfo(
                        "ad65def1-568b-4db5-8c69-8881f327419d",
                        "Импульсный вход 3");

                property = new DriverPropertyParamDataInfo(
                    "62c92b29-1240-45ba-8e59-31939f4d2c72",
                    "Вес импульса",
                    ConfigValueGroup.Default,
                    new RealValueFormat(
                        6,
                        new ValueRange(
                            ValueData.FromReal(0.000001),
                            ValueData.FromReal(1000000))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input3",
                    "Weight");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                property = new DriverPropertyParamDataInfo(
                    "d67a3944-d4b8-4f2e-8c1e-0a97e2c37c79",
                    "Минимальный импульс",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(1),
                        ValueData.FromUnsigned(2000))),
                    new ValueUnit("мс"),
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input3",
                    "MinimalPulse");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                group =
                    new ParamGroupInfo(
                        "04df1d7f-d499-42f7-bf06-82ee847abf82",
                        "Импульсный вход 4");

                property = new DriverPropertyParamDataInfo(
                    "6022ca0f-34ff-4cf3-c3d6-deb40c5eb86a",
                    "Вес импульса",
                    ConfigValueGroup.Default,
                    new RealValueFormat(
                        6,
                        new ValueRange(
                            ValueData.FromReal(0.000001),
                            ValueData.FromReal(1000000))),
                    ValueUnit.CubicMeter,
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input4",
                    "Weight");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                property = new DriverPropertyParamDataInfo(
                    "402e7485-81aa-4fe5-c272-82679ad04755",
                    "Минимальный импульс",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(1),
                        ValueData.FromUnsigned(2000))),
                    new ValueUnit("мс"),
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetPusleCablesParameters),
                    "Input4",
                    "MinimalPulse");
                group.AddChilds(property);
                PulseInputsParameters.Add(new ParamKindInfo(property, CurrentValueKind.ReadWrite));

                #endregion


                #region Connection

                // Read-write network address limited to 1 to 250. It is kept out of Parameters so
                // GetParameters can add it conditionally.
                property = new DriverPropertyParamDataInfo(
                    "3e9441f4-c48f-4ad4-f4ba-f5fbb64ca32b",
                    "Сетевой адрес M-bus",
                    ConfigValueGroup.Default,
                    new UnsignedValueFormat(range: new ValueRange(ValueData.FromUnsigned(1),
                        ValueData.FromUnsigned(250))),
                    ValueUnit.Empty,
                    new ParamVisualInfo(1.6),
                    nameof(GenericWaterMeterDriver.NetMBusNetworkAddress));
                ConnectionGroup.AddChilds(property);
                MBusParameter = new ParamKindInfo(property, CurrentValueKind.ReadWrite);

                #endregion
            }
        }

        #endregion

        /// <summary>
        /// Runs the action and returns any exception it throws, or null on success. Every exception
        /// type is caught, so the caller decides whether to inspect the returned exception.
        /// </summary>
        internal static Exception MayThrow(Action action)
        {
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
        /// Only DriverPropertyParamDataInfo entries can pass. Any other parameter type returns
        /// false, however the subclass lists are set.
        /// </summary>
        bool CheckParameterSupported(ParamKindInfo paramKindInfo)
        {
            var parameter = paramKindInfo.Parent;
            if (parameter is DriverPropertyParamDataInfo property)
            {
                return AvailablePropertyNames.Any(
                    p =>
                        property.PropertyNames.SequenceEqual(p));
            }

            return false;
        }

        /// <summary>
        /// Only channel definitions can pass. The channel's Index is cast to ulong and looked up in
        /// AvailableChannelIndexes. Anything else returns false.
        /// </summary>
        bool CheckCurrentCahnnelSupported(ParamKindInfo paramKindInfo)
        {
            var parameter = paramKindInfo.Parent;
            if (parameter is ChannelParamDataInfo channel)
            {
                return AvailableChannelIndexes.Contains(
                    (ulong)channel.ChannelInfo.Index);
            }

            return false;
        }

        /// <summary>
        /// Each entry is a full name path, such as the pulse-cable parameters followed by an input
        /// or output and a field. Partial paths do not match, because the comparison is a sequence
        /// comparison.
        /// </summary>
        protected abstract List<string[]> AvailablePropertyNames { get; }

        #endregion
    }
}
