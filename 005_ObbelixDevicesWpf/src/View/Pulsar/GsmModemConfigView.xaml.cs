/*
 * Holds the editable GSM modem settings of a device and its connection statistics for a WPF view,
 * and implements PulsarIotDeviceDriver.IGsmModemSettings. Each text or number setter trims,
 * truncates and checks its input. A rejected value is dropped silently, the old one is kept, and
 * only accepted values raise a change notice. The work period is held in a nested model split into
 * days, hours, minutes and seconds, and the interface sees it as a count of seconds. Statistics
 * arrive through Assign calls with driver data objects, which refresh counters, a signal level and
 * a list of connection stage indicators.
 */
using System.Diagnostics;
using System.Linq;
using Obbelix.Helpers.Commands;
using System.Windows;
using System.Windows.Controls;
using System;
using Obbelix.Helpers;
using System.Net;
using System.Collections.Generic;
using System.Windows.Input;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar;

namespace Obbelix.Devices.Wpf.View.Pulsar
{
    /// <summary>
    /// Логика взаимодействия для GsmModemConfigView.xaml
    /// </summary>
    public sealed partial class GsmModemConfigView : UserControl
    {
        /// <summary>
        /// Only loads the markup; no model is created or attached here.
        /// </summary>
        public GsmModemConfigView()
        {
            InitializeComponent();
        }

    }

    /// <summary>
    /// Its public properties serve as the IGsmModemSettings members. The one exception is
    /// WorkPeriod, which the interface sees through a separate explicit uint property beside the
    /// model-typed property of the same name.
    /// </summary>
    public sealed class GsmModemConfigModel : LoadingViewModel, PulsarIotDeviceDriver.IGsmModemSettings
    {
        public GsmModemConfigModel()
        {
            // Only the download command is created here; ReadCommand and WriteCommand have public
            // setters and are not assigned anywhere in this class.
            this.DownloadGprsConfiguratorCommand = new RelayCommand(DownloadGprsConfigurator);
        }
        public ICommand ReadCommand { get; set; }
        public ICommand WriteCommand { get; set; }

        /// <summary>
        /// Client mode is on by default, so IsServerModeEnabled starts false.
        /// </summary>
        private bool isClientModeEnabled = true;
        public bool IsClientModeEnabled
        {
            get => this.isClientModeEnabled;
            set
            {
                Set(ref this.isClientModeEnabled, value);
                // IsServerModeEnabled has no field of its own. Its notice must be raised here, or
                // controls bound to it would keep showing the old server state.
                DoPropertyChanged(nameof(IsServerModeEnabled));
            }
        }

        public bool IsServerModeEnabled => !IsClientModeEnabled;

        private bool isPPPauthUsed;
        /// <summary>
        /// Written by the PPP user name and password setters whenever either accepts a value, so it
        /// follows whichever of the two was accepted last. For example, changing the password from
        /// "x" to empty turns it off even while a user name is stored.
        /// </summary>
        public bool IsPPPauthUsed
        {
            get => this.isPPPauthUsed;
            set => Set(ref this.isPPPauthUsed, value);
        }

        /// <summary> Пароль для записи </summary>
        private uint password;
        public uint Password
        {
            get => this.password;
            set
            {
                Set(ref this.password, value, nameof(Password), true);
            }
        }
        private string simPin = string.Empty;
        /// <summary> Код PIN-кода SIM-карты </summary>
        public string SimPin
        {
            get => this.simPin;
            set
            {
                // Null becomes empty and surrounding spaces are removed before the comparison, so
                // re-entering the same PIN with extra spaces raises no notice.
                value = value ?? string.Empty;
                value = value.Trim();
                if (this.simPin == value)
                    return;

                // Only the first four characters are kept, and the value is dropped unless every
                // one is a digit from 0 to 9. An empty string passes, which lets the PIN be
                // cleared. For example " 12345 " is stored as "1234", while "12a4" leaves the old
                // PIN in place.
                value = StripText(value, 4);
                if (value.Any(c => (c < '0') || (c > '9')))
                    return;

                this.simPin = value;
                DoPropertyChanged(nameof(SimPin));
            }
        }

        private string pdpApn = "iot";
        /// <summary>
        /// Имя точки доступа для подключения к сети GPRS
        /// </summary>
        public string PdpApn
        {
            get => this.pdpApn;
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                // The comparison runs on the untruncated text. A 30-character input whose first 24
                // characters equal the stored APN still goes through truncation and validation,
                // then stores the same text again and raises a notice.
                if (this.pdpApn == value)
                    return;

                value = StripText(value, 24); // если больше 24, обрезаем, иначе строка долго проверяется
                // ValidateText here rejects spaces as well as control and non-ASCII characters, so
                // an APN containing any of them is ignored as a whole rather than cleaned.
                if (!ValidateText(value))
                    return;

                this.pdpApn = value;
                DoPropertyChanged(nameof(PdpApn));
            }
        }


        private string pppUsername = string.Empty;
        /// <summary> Имя пользователя для аутентификации в сети оператора сотовой связи PPP </summary>
        /// <remarks> Если в системе GSM отсутствуют запросы аутентификации, то данный параметр не заполняется </remarks>
        public string PppUsername
        {
            get => this.pppUsername;
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                if (this.pppUsername == value)
                    return;

                value = StripText(value, 24); // если больше 24, обрезаем, иначе строка долго проверяется
                if (!ValidateText(value))
                    return;

                this.pppUsername = value;
                // A non-blank user name turns PPP authentication on and an empty one turns it off;
                // the password setter below does the same with its own value.
                IsPPPauthUsed = !string.IsNullOrWhiteSpace(this.pppUsername);
                DoPropertyChanged(nameof(PppUsername));
            }
        }

        private string pppPassword = string.Empty;
        /// <summary> Пароль для аутентификации в сети оператора сотовой связи PPP </summary>
        /// <remarks> Если в системе GSM отсутствуют запросы аутентификации, то данный параметр не заполняется </remarks>
        public string PppPassword
        {
            get => this.pppPassword;
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                if (this.pppPassword == value)
                    return;

                value = StripText(value, 24); // если больше 24, обрезаем, иначе строка долго проверяется
                if (!ValidateText(value))
                    return;

                this.pppPassword = value;
                IsPPPauthUsed = !string.IsNullOrWhiteSpace(this.pppPassword);
                DoPropertyChanged(nameof(PppPassword));
            }
        }

        private string serverIp = "203.0.113.1";
        /// <summary> IP сервера, приёма сообщений </summary>
        public string ServerIp
        {
            get => this.serverIp;
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                if (this.serverIp == value)
                    return;

                // The trimmed text is stored as typed, not the parsed address, and the parsed
                // value is not used further. IPv6 text passes TryParse as well as IPv4.
                if (!IPAddress.TryParse(value, out var parsedIp))
                    return;

                this.serverIp = value;
                DoPropertyChanged(nameof(ServerIp));
            }
        }


        private ushort serverPort = 4000;
        /// <summary> 
        /// Порт сервера. Сообщения с иными портами отфильтровываются модемом.
        /// </summary> 
        public ushort ServerPort
        {
            get => this.serverPort;
            set
            {
                if (this.serverPort == value)
                    return;
                // Ports below 1024 are refused and the old value is kept. For example 80 is
                // ignored and 8080 is stored.
                if ((value < 1024) || (value > 65535))
                    return;
                this.serverPort = value;
                DoPropertyChanged(nameof(ServerPort));
            }
        }

        private string serverId = string.Empty;
        /// <summary> ID сервера, приема сообщений </summary>
        public string ServerId
        {
            get => this.serverId;
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                if (this.serverId == value)
                    return;

                // Up to 15 characters are kept. Unlike the APN and PPP fields, inner spaces are
                // allowed here; leading and trailing ones were already trimmed.
                value = StripText(value, 15);
                if (!ValidateText(value, allowSpace: true))
                    return;

                this.serverId = value;
                DoPropertyChanged(nameof(ServerId));
            }
        }

        /// <summary>
        /// Returns the string unchanged when it fits, otherwise its first maxLength characters. The
        /// string must not be null, which every caller ensures by replacing null with empty first.
        /// </summary>
        private static string StripText(string value, int maxLength)
        {
            if (value.Length <= maxLength)
                return value;
            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// True when every character lies in the printable ASCII range from space to tilde, with
        /// space itself allowed only when allowSpace is set. An empty string yields true, because
        /// All over no characters is true.
        /// </summary>
        private static bool ValidateText(string value, bool allowSpace = false)
        {
            return value.All(c => ((c >= ' ') && (c <= '~')) ? allowSpace || (c != ' ') : false);
        }

        /// <summary>
        /// The default of 1209600 seconds splits into 14 days and zero hours, minutes and seconds.
        /// </summary>
        private WorkPeriodModel workPeriod = new WorkPeriodModel(TimeSpan.FromSeconds(1209600));
        /// <summary> Период выхода на связь с сервером. Чтобы выйти на связь немедленно вне зависимости от текущей вычисленной даты последней связи с сервером необходимо записать 0! </summary>
        public WorkPeriodModel WorkPeriod
        {
            get => this.workPeriod;
            set => Set(ref this.workPeriod, value);
        }
        /// <summary>
        /// The getter truncates the period's total seconds to uint. The setter builds a new
        /// WorkPeriodModel rather than editing the current one, so bindings reach the new Days,
        /// Hours and the rest only through the WorkPeriod property. For example 90061 becomes 1
        /// day, 1 hour, 1 minute and 1 second.
        /// </summary>
        uint PulsarIotDeviceDriver.IGsmModemSettings.WorkPeriod
        {
            get => (uint)(this.WorkPeriod.Period.TotalSeconds);
            set
            {
                this.WorkPeriod = new WorkPeriodModel(TimeSpan.FromSeconds(value));
            }
        }

        private ushort workInactivity = 20;
        /// <summary>
        /// Время неактивности приема GSM модуля по данным сначала сеанса.
        /// Вычисленное сумма тайм-аута неактивности и задержки выключения<br />
        /// Если нет ни переданных, ни полученных данных в течение интервала неактивности, модуль вычислит дату следующего выхода на связь. 
        /// </summary>
        public ushort WorkInactivity
        {
            get => this.workInactivity;
            set
            {
                // Zero is refused and the previous value is kept; any value from 1 to 65535 is
                // accepted.
                if (value < 1)
                    return;
                Set(ref this.workInactivity, value, nameof(WorkInactivity), true);
            }
        }

        private ushort workCycle = 240;
        /// <summary> Вычисленное суммарное время длительности цикла связи</summary>
        public ushort WorkCycle
        {
            get => this.workCycle;
            set
            {
                // As with WorkInactivity, zero is refused and the old cycle length stays.
                if (value < 1)
                    return;
                Set(ref this.workCycle, value, nameof(WorkCycle), true);
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                Set(ref this.errorMessage, value, nameof(ErrorMessage), true);
                // IsOtherApp is recomputed on every set by exact comparison with the constant
                // below, so any other text, null included, clears it.
                IsOtherApp = ErrorMessage == DOWNLOAD_OTHER_APP_FOR_CONFIGURATION_MESSAGE;
            }
        }

        public ICommand DownloadGprsConfiguratorCommand { get; }
        public bool IsOtherApp
        {
            get => this.isOtherApp;
            set => Set(ref this.isOtherApp, value, nameof(IsOtherApp), true);
        }

        private bool isOtherApp;

        /// <summary>
        /// A message must match this text character for character to switch IsOtherApp on.
        /// </summary>
        public const string DOWNLOAD_OTHER_APP_FOR_CONFIGURATION_MESSAGE = "Конфигурация данного модуля невозможна. Используйте программу \"Конфигуратор GSM/GPRS модема\"";

        /// <summary>
        /// Created once and never replaced, so its Assign methods update it in place.
        /// </summary>
        public ModemStatisticsModel Statistics { get; } = new ModemStatisticsModel();

        /// <summary>
        /// UseShellExecute is true, so the file name is handed to the operating system shell, which
        /// opens it with the default handler for that kind of address instead of running it as an
        /// executable. Process.Start reports a failure by throwing.
        /// </summary>
        private void DownloadGprsConfigurator()
        {
            ProcessStartInfo sInfo = new ProcessStartInfo
            {
                FileName = "https://pulsarm.ru/upload/iblock/951/nao2kh03j8wo600x3zo4ajiidsc01wcq.rar",
                UseShellExecute = true
            };
            Process process = new Process
            {
                StartInfo = sInfo
            };
            process.Start();
        }

        /// <summary>
        /// IsSupported starts true and is turned off by Assign when a null statistic arrives.
        /// </summary>
        public sealed class ModemStatisticsModel : BaseViewModel
        {
            public bool IsSupported
            {
                get => this.isStaticticSupported;
                set => Set(ref this.isStaticticSupported, value, nameof(IsSupported), true);
            }
            private bool isStaticticSupported = true;

            public ushort SuccessfulConnectionsCount
            {
                get => this.successfulConnectionsCount;
                set => Set(ref this.successfulConnectionsCount, value, nameof(SuccessfulConnectionsCount), true);
            }
            private ushort successfulConnectionsCount;

            public ushort FailedConnectionsCount
            {
                get => this.failedConnectionsCount;
                set => Set(ref this.failedConnectionsCount, value, nameof(FailedConnectionsCount), true);
            }
            private ushort failedConnectionsCount;

            public ushort ErrorsCount
            {
                get => this.errorsCount;
                set => Set(ref this.errorsCount, value, nameof(ErrorsCount), true);
            }
            private ushort errorsCount;

            public string LastError
            {
                get => this.lastError;
                set => Set(ref this.lastError, value, nameof(LastError), true);
            }
            private string lastError;

            /// <summary>
            /// The last status applied by RefreshStatuses; it is compared with each new status so
            /// that an unchanged status does no work.
            /// </summary>
            private PulsarIotDeviceDriver.ModemStatus status;

            /// <summary>
            /// The nine stage models are static, so every ModemStatisticsModel instance lists the
            /// same objects and shares their indicator state. Static fields are initialized before
            /// any instance exists, so the list never holds nulls even though the fields are
            /// declared below it.
            /// </summary>
            public List<ModemStatusModel> Statuses { get; } = new List<ModemStatusModel>
            {
                resetStatusModel, modemIdleModel, modemStartupModel, checkingSIMCardModel, netRegisteringModel, pdpActivatingModel, waitConnectionModel, connectingModel, connectedModel
            };
            /// <summary>
            /// Each stage gets its group, the indicator shown when it is not current, and the one
            /// shown when it is current. Reset and ModemIdle go from Disabled to Activated, the
            /// startup and connecting stages go from Wait to Blinking, and Connected goes from Wait
            /// to Activated.
            /// </summary>
            private static readonly ModemStatusModel resetStatusModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.Reset, ModemStatusModel.StageGroup.NonActive, ModemStatusModel.StageIndicator.Disabled, ModemStatusModel.StageIndicator.Activated);
            private static readonly ModemStatusModel modemIdleModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.ModemIdle, ModemStatusModel.StageGroup.NonActive, ModemStatusModel.StageIndicator.Disabled, ModemStatusModel.StageIndicator.Activated);
            private static readonly ModemStatusModel modemStartupModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.ModemStartup, ModemStatusModel.StageGroup.Startup, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Blinking);
            private static readonly ModemStatusModel checkingSIMCardModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.CheckingSIMCard, ModemStatusModel.StageGroup.Startup, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Blinking);
            private static readonly ModemStatusModel netRegisteringModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.NetRegistering, ModemStatusModel.StageGroup.Startup, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Blinking);
            private static readonly ModemStatusModel pdpActivatingModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.PdpActivating, ModemStatusModel.StageGroup.Startup, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Blinking);
            private static readonly ModemStatusModel waitConnectionModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.WaitConnection, ModemStatusModel.StageGroup.Active, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Blinking);
            private static readonly ModemStatusModel connectingModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.Connecting, ModemStatusModel.StageGroup.Active, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Blinking);
            private static readonly ModemStatusModel connectedModel = new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.Connected, ModemStatusModel.StageGroup.Active, ModemStatusModel.StageIndicator.Wait, ModemStatusModel.StageIndicator.Activated);

            public LoggerLevel LastErrorLevel
            {
                get => this.lastErrorLevel;
                set => Set(ref this.lastErrorLevel, value, nameof(LastErrorLevel), true);
            }
            private LoggerLevel lastErrorLevel;

            /// <summary>
            /// Status and group are fixed at construction. Only Indicator changes: it moves between
            /// the stage's default and active indicators, or is set to Completed by
            /// RefreshStatuses.
            /// </summary>
            public sealed class ModemStatusModel : BaseViewModel
            {
                public ModemStatusModel(PulsarIotDeviceDriver.ModemStatus status, StageGroup group, StageIndicator defaultIndicator, StageIndicator activeIndicator)
                {
                    this.Status = status;
                    this.Group = group;
                    this.defaultIndicator = defaultIndicator;
                    this.activeIndicator = activeIndicator;
                    // Applies the default indicator at once, so a new stage does not start at
                    // Disabled unless that is its default.
                    ToDefaultState();
                }

                public PulsarIotDeviceDriver.ModemStatus Status { get; }
                public StageGroup Group { get; }

                private StageIndicator indicator;
                private readonly StageIndicator defaultIndicator;
                private readonly StageIndicator activeIndicator;
                public StageIndicator Indicator
                {
                    get => this.indicator;
                    set
                    {
                        // Equal values raise no notice, so resetting a stage that is already at
                        // its default stays silent.
                        if (this.indicator == value)
                            return;
                        this.indicator = value;
                        DoPropertyChanged(nameof(Indicator));
                    }
                }

                public void ToDefaultState()
                {
                    Indicator = this.defaultIndicator;
                }
                public void ToActiveState()
                {
                    Indicator = this.activeIndicator;
                }

                public enum StageGroup
                {
                    NonActive,
                    Startup,
                    Active
                }
                public enum StageIndicator
                {
                    Disabled,
                    Wait,
                    Blinking,
                    Activated,
                    Completed            
                }
                public override string ToString()
                {
                    // Returns the friendly name of the status through EnumHelper, so a stage shown
                    // without a template displays that name.
                    return EnumHelper.FriendlyName(this.Status);
                }
            }
            /// <summary>
            /// Resets every stage to its default and activates the stage whose status matches. It
            /// then marks Completed each stage outside the NonActive group whose status value is
            /// lower than the current one. For example, if ModemStartup and CheckingSIMCard have
            /// lower values than NetRegistering, reporting NetRegistering completes those two and
            /// makes NetRegistering blink, while Reset and ModemIdle stay Disabled. A status absent
            /// from the list leaves every stage at its default.
            /// </summary>
            private void RefreshStatuses(PulsarIotDeviceDriver.ModemStatus value)
            {
                if (this.status == value)
                    return;
                this.status = value;
                foreach (var status in this.Statuses)
                    status.ToDefaultState();

                var currentModel = Statuses.FirstOrDefault(p => p.Status == this.status);
                if (currentModel == null)
                    return;
                currentModel.ToActiveState();

                // The strict less-than keeps the current stage out of this loop, so it keeps the
                // active indicator set just before.
                foreach (var status in this.Statuses.Where(p => p.Group != ModemStatusModel.StageGroup.NonActive).Where(p => p.Status < currentModel.Status))
                    status.Indicator = ModemStatusModel.StageIndicator.Completed;
            }

            /// <summary>
            /// A null statistic only clears IsSupported; counters, last error, level and stage
            /// indicators keep their earlier values. Extra statistics are not touched here and are
            /// filled through Extra.Assign.
            /// </summary>
            public void Assign(PulsarIotDeviceDriver.GsmConnectionStatistic data)
            {
                this.IsSupported = data != null;
                if (!this.IsSupported)
                    return;

                this.SuccessfulConnectionsCount = data.SuccessfulConnectionsCount;
                this.FailedConnectionsCount = data.FailedConnectionsCount;
                this.ErrorsCount = data.ErrorsCount;
                this.LastError = data.LastError;
                this.RefreshStatuses(data.Status);
                this.LastErrorLevel = data.LastErrorLevel;

            }

            public ExtraStaticticModel Extra { get; } = new ExtraStaticticModel();

            public sealed class ExtraStaticticModel : BaseViewModel
            {
                private TimeSpan gsmTotalWorkingTime;
                private sbyte? signalStrength;
                private bool isServerModeSupported;
                private string technology;
                private bool isSupported = true;

                public bool IsSupported
                {
                    get => this.isSupported;
                    set
                    {
                        Set(ref this.isSupported, value, nameof(IsSupported), true);
                        // Turning support off also clears IsServerModeSupported, so a missing
                        // extra statistic never leaves server mode shown as supported from an
                        // earlier read.
                        if (!this.isSupported)
                        {
                            this.IsServerModeSupported = false;
                        }
                    }
                }
                public TimeSpan GsmTotalWorkingTime
                {
                    get => this.gsmTotalWorkingTime;
                    set => Set(ref this.gsmTotalWorkingTime, value, nameof(GsmTotalWorkingTime), true);
                }
                public SignalLevels SignalLevel
                {
                    // Computed on each read from the stored strength. -70 and above is Excellent,
                    // -85 to -71 is Good, -100 to -86 is Fair, below -100 is Poor, and no value is
                    // Unknown. For example -90 gives Fair.
                    get
                    {
                        var signalStrength = this.signalStrength;
                        if (signalStrength == null)
                            return SignalLevels.Unknown;
                        if (signalStrength >= -70)
                            return SignalLevels.Excellent;
                        else if (signalStrength >= -85)
                            return SignalLevels.Good;
                        else if (signalStrength >= -100)
                            return SignalLevels.Fair;
                        else if (signalStrength < -100)
                            return SignalLevels.Poor;
                        else
                            return SignalLevels.Unknown;
                    }
                }
                public sbyte? SignalStrength
                {
                    get => this.signalStrength;
                    set
                    {
                        Set(ref this.signalStrength, value, nameof(SignalStrength), true);
                        // SignalLevel has no field, so its notice is raised here whenever the
                        // strength is set.
                        DoPropertyChanged(nameof(SignalLevel));
                    }
                }
                public bool IsServerModeSupported
                {
                    get => this.isServerModeSupported;
                    set => Set(ref this.isServerModeSupported, value, nameof(IsServerModeSupported), true);
                }
                public string Technology
                {
                    get => this.technology;
                    set => Set(ref this.technology, value, nameof(Technology), true);
                }

                public void Assign(PulsarIotDeviceDriver.GsmConnectionExtraStatistic data)
                {
                    // A null statistic clears IsSupported, and through it IsServerModeSupported,
                    // and leaves the other values as they were.
                    this.IsSupported = data != null;
                    if (!this.IsSupported)
                        return;

                    this.IsServerModeSupported = data.IsServerModeSupported;
                    this.SignalStrength = data.SignalStrength;
                    // A raw value of 127 ends up stored as null, which makes SignalLevel report
                    // Unknown. The strength is first set to 127 and then replaced.
                    if (data.SignalStrength == 127)
                        this.SignalStrength = null;

                    // The working time arrives as a number of seconds.
                    this.GsmTotalWorkingTime = TimeSpan.FromSeconds(data.GsmTotalWorkingTime);
                    // Rebuilt from scratch on each call. It ends as "2G", "NB-IOT", "2G/NB-IOT"
                    // when both flags are set, or empty when neither is.
                    this.Technology = string.Empty;
                    if (data.Is2gSupported)
                        this.Technology += "2G";
                    if (data.IsNbIotSupported)
                    {
                        if (this.Technology.Length != 0)
                            this.Technology += "/";
                        this.Technology += "NB-IOT";
                    }
                }

                public enum SignalLevels
                {
                    Unknown,
                    Poor,
                    Fair,
                    Good,
                    Excellent
                }
            }
        }

        /// <summary>
        /// Keeps Period rebuilt from the four components after every accepted change, so the
        /// components can be edited one at a time.
        /// </summary>
        public sealed class WorkPeriodModel : BaseViewModel
        {
            /// <summary>
            /// Each component goes through its setter, which rebuilds Period only when the value
            /// differs from the current field. A zero period therefore changes nothing, and Period
            /// stays at its default of zero. Day counts above 65535 wrap under the unchecked cast
            /// to ushort.
            /// </summary>
            public WorkPeriodModel(TimeSpan workPeriod)
            {
                Days = (ushort)workPeriod.Days;
                Hours = (ushort)workPeriod.Hours;
                Minutes = (ushort)workPeriod.Minutes;
                Seconds = (ushort)workPeriod.Seconds;
            }
            /// <summary>
            /// Время
            /// </summary>
            public TimeSpan Period { get; private set; }
            /// <summary>
            /// Дата
            /// </summary>
            private ushort days;
            public ushort Days
            {
                get => this.days;
                set
                {
                    if (this.days == value)
                        return;
                    if(value < 0)
                    {
                        return;
                    }
                    this.days = value;
                    DoPropertyChanged(nameof(Days));
                    RefreshTimeSpan();

                }
            }
            /// <summary>
            /// Час
            /// </summary>
            public ushort Hours
            {
                get => this.hours;
                set
                {
                    if (this.hours == value)
                        return;
                    if (value < 0)
                    {
                        return;
                    }
                    this.hours = value;
                    DoPropertyChanged(nameof(Hours));
                    RefreshTimeSpan();
                }
            }
            private ushort hours;


            /// <summary>
            /// Минута
            /// </summary>
            public ushort Minutes
            {
                get => this.minutes;
                set
                {
                    if (this.minutes == value)
                        return;
                    if (value < 0)
                    {
                        return;
                    }
                    this.minutes = value;
                    DoPropertyChanged(nameof(Minutes));
                    RefreshTimeSpan();
                }
            }
            private ushort minutes;


            /// <summary>
            /// Секунда
            /// </summary>
            public ushort Seconds
            {
                get => this.seconds;
                set
                {
                    if (this.seconds == value)
                        return;
                    if (value < 0)
                    {
                        return;
                    }
                    this.seconds = value;
                    DoPropertyChanged(nameof(Seconds));
                    RefreshTimeSpan();
                }
            }
            private ushort seconds;

            /// <summary>
            /// Builds Period with the TimeSpan constructor, which carries overflowing parts upward.
            /// For example, 0 days and 30 hours give a Period of 1 day 6 hours while Hours still
            /// reads 30, and the explicit WorkPeriod getter then reports 108000 seconds.
            /// </summary>
            private void RefreshTimeSpan()
            {
                Period = new TimeSpan(days, hours, minutes, seconds);
                DoPropertyChanged(nameof(Period));
            }
        }
    }
}
