/*
 * Holds one GSM modem configuration as editable state split into SIM, PPP, client and server
 * sub-models. The constructor copies a driver settings object into those sub-models, and
 * ToDriverModel builds a new driver settings object back from them. Client or server mode is not
 * stored in the driver settings: it is inferred from whether ServerIp is blank, and ToDriverModel
 * writes it back the same way. A ServerId equal to the marker constant is replaced by the
 * connected device's serial number on load. ToDriverModel reads the parent's header schedule mode
 * and the connected device's capability flags, so both must be in place when it is called.
 */
using System;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.PppAuth;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ServerSettings;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.View.SimConfig;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration
{
    internal sealed class ConfigurationViewModel : BaseViewModel<GsmModemConfigViewModel>
    {
        /// <summary>
        /// ServerId text that the constructor swaps for the device serial number; HeaderViewModel's
        /// export writes the same text, so the two strings must stay identical.
        /// </summary>
        public const string SERVER_ID_AUTOSET_SERIAL_NUMBER_MARKER = "$#$SERIAL_NUMBER_AUTOSET$#$";


        /// <summary>
        /// The constructor always overwrites this initial value from the loaded ServerIp.
        /// </summary>
        bool isClientModeEnabled = true;

        /// <summary>
        /// Its values are exported only while IsPppAuthUsed is set.
        /// </summary>
        public PppAuthViewModel PppAuth { get; } = new();
        /// <summary>
        /// Its port is exported only in server mode; in client mode ClientSettings.ServerPort is
        /// used instead.
        /// </summary>
        public ServerSettingsViewModel ServerSettings { get; } = new();


        public ConfigurationViewModel(PulsarIotDeviceDriver.GsmModemSettings modemSettings, GsmModemConfigViewModel parent) : base(parent)
        {
            if (modemSettings is null)
            {
                throw new ArgumentNullException(nameof(modemSettings));
            }

            SetSerialNumberInServerIdFieldCommand = new RelayCommand(SetSerialNumberInServerIdField);


            // A blank ServerIp means server mode, so a null, "" or "  " address loads in server
            // mode.
            IsClientModeEnabled = !string.IsNullOrWhiteSpace(modemSettings.ServerIp);

            SimConfig = new SimConfigViewModel(this);
            SimConfig.PdpApn = modemSettings.PdpApn;
            SimConfig.SimPin = modemSettings.SimPin;
            SimConfig.MccMncCode = modemSettings.MccMncCode;
            SimConfig.NetworkPriority = modemSettings.NetworkPriority;

            PppAuth.PppPassword = modemSettings.PppPassword;
            PppAuth.PppUsername = modemSettings.PppUsername;

            ClientSettings = new ClientSettingsViewModel(this);
            ClientSettings.ServerIp = modemSettings.ServerIp;

            // When the marker is present but no device or serial number is available, ServerId
            // keeps the sub-model's default rather than the marker text.
            if (modemSettings.ServerId == SERVER_ID_AUTOSET_SERIAL_NUMBER_MARKER)
            {
                SetSerialNumberInServerIdField();
            }
            else
            {
                ClientSettings.ServerId = modemSettings.ServerId;
            }

            ClientSettings.WorkCycle = modemSettings.WorkCycle;
            ClientSettings.WorkInactivity = modemSettings.WorkInactivity;
            ClientSettings.WorkPeriodModel.WorkPeriod = modemSettings.WorkPeriod;
            // The single stored port seeds both modes, and ToDriverModel later picks one of them
            // by the current mode.
            ClientSettings.ServerPort = modemSettings.ServerPort;
            ServerSettings.ServerPort = modemSettings.ServerPort;
            ClientSettings.WorkDelay = modemSettings.WorkDelay;

            ClientSettings.ScheduleCalendarModel.IsTransferAllDaySupported = Parent.ConnectedDevice.IsConnectEveryDayModeInScheduleCalendarSupported;
            ClientSettings.ScheduleCalendarModel.TransferDays = modemSettings.TransferDays;
            ClientSettings.ScheduleCalendarModel.TransferHour = modemSettings.TransferHour;
            ClientSettings.ScheduleCalendarModel.TransferMinute = modemSettings.TransferMinute;

            // A missing value falls back to the driver's default setting.
            ClientSettings.AdditionalConnectAttempts = modemSettings.AdditionalConnectAttempts ?? PulsarIotDeviceDriver.AdditionalConnectAttemptsConfig.Default;
        }

        public bool IsClientModeEnabled
        {
            get => isClientModeEnabled;

            set
            {
                // The client fields are enabled by this flag, so both modes are raised.
                Set(ref isClientModeEnabled, value);

                // IsServerModeEnabled is derived from this flag and has no setter, so its change
                // must be announced here.
                DoPropertyChanged(nameof(IsServerModeEnabled));
            }
        }

        public bool IsServerModeEnabled => !IsClientModeEnabled;

        public SimConfigViewModel SimConfig { get; }
        public ClientSettingsViewModel ClientSettings { get; }

        public RelayCommand SetSerialNumberInServerIdFieldCommand { get; }

        /// <summary>
        /// Leaves ServerId untouched when no device is connected or the device reports no serial
        /// number.
        /// </summary>
        void SetSerialNumberInServerIdField()
        {
            var device = Parent.ConnectedDevice;


            if (device is null)
            {
                return;
            }

            if (device.SerialNumber.HasValue)
            {
                ClientSettings.ServerId = device.SerialNumber.ToString();
            }
        }


        /// <summary>
        /// Fields that do not apply are cleared rather than copied. For example, with ScheduleMode
        /// 0 the WorkDelay and transfer fields are null, and with ScheduleMode 1 they are copied.
        /// PPP credentials become empty strings when PPP auth is off. In server mode ServerIp
        /// becomes empty, which makes the constructor load the result in server mode again.
        /// </summary>
        public PulsarIotDeviceDriver.GsmModemSettings ToDriverModel()
        {
            var driverSettings = new PulsarIotDeviceDriver.GsmModemSettings
            {
                PdpApn = SimConfig.PdpApn,
                SimPin = SimConfig.SimPin,
                MccMncCode = SimConfig.MccMncCode,
                NetworkPriority = SimConfig.NetworkPriority,

                PppPassword = PppAuth.IsPppAuthUsed ? PppAuth.PppPassword : string.Empty,
                PppUsername = PppAuth.IsPppAuthUsed ? PppAuth.PppUsername : string.Empty,

                ServerIp = IsClientModeEnabled ? ClientSettings.ServerIp : string.Empty,
                ServerId = ClientSettings.ServerId,
                WorkCycle = ClientSettings.WorkCycle,
                WorkInactivity = ClientSettings.WorkInactivity,
                WorkPeriod = ClientSettings.WorkPeriodModel.WorkPeriod,
                ServerPort = IsServerModeEnabled ? ServerSettings.ServerPort : ClientSettings.ServerPort,
                WorkDelay = Parent.HeaderViewModel.ScheduleMode == 1 && Parent.HeaderViewModel.IsWorkDelayParameterSupported ? ClientSettings.WorkDelay : null,

                TransferDays = Parent.HeaderViewModel.ScheduleMode == 1 ? ClientSettings.ScheduleCalendarModel.TransferDays : null,
                TransferHour = Parent.HeaderViewModel.ScheduleMode == 1 ? ClientSettings.ScheduleCalendarModel.TransferHour : null,
                TransferMinute = Parent.HeaderViewModel.ScheduleMode == 1 ? ClientSettings.ScheduleCalendarModel.TransferMinute : null,

                AdditionalConnectAttempts = Parent.ConnectedDevice.IsAdditionalConnectAttemptsSupported
                    ? ClientSettings.AdditionalConnectAttempts
                    : null,
            };

            return driverSettings;
        }


        /// <summary>
        /// Truncates to the first maxLength characters; for example "abcdef" with maxLength 4 gives
        /// "abcd", while shorter text is returned as is.
        /// </summary>
        public static string StripText(string value, int maxLength)
        {
            return value.Length <= maxLength
                ? value
                : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Accepts only printable ASCII from space to tilde, and accepts space only when allowSpace
        /// is set. For example, "ab c" fails unless allowSpace is true, "é" always fails, and an
        /// empty string passes.
        /// </summary>
        public static bool ValidateText(string value, bool allowSpace = false)
        {
            return value.All(c =>
            {
                return c is >= ' ' and <= '~' && (allowSpace || c != ' ');
            });
        }
    }
}
