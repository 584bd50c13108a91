/*
 * Holds the editable client-connection settings of a device configuration as bindable properties,
 * checking or clamping each value in its setter before it is stored through Set. Rejected text
 * input leaves the old value in place, while numeric input is mostly clamped to a range. The work
 * delay has two properties: a stored value and a derived value scaled by 60. The four retry queues
 * can be read or written together as one driver config object, whose setter goes through the
 * individual clamping setters. The work period and schedule calendar child view models are created
 * once and kept for the object's lifetime.
 */
using System.Net;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings.ScheduleCalendar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings.WorkPeriod;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings
{
    internal sealed class ClientSettingsViewModel : BaseViewModel<ConfigurationViewModel>
    {
        #region Внутреннее состояние
        private string serverIp = "172.168.1.1";

        private ushort serverPort = 4000;
        private string serverId = string.Empty;

        private ushort workInactivity = 20;

        private ushort workCycle = 240;

        private bool isScheduleCalendarUsing;
        private uint? bindableWorkDelay;

        private byte queue1Attempts;
        private ushort queue1DelayMinutes;
        private byte queue2Attempts;
        private ushort queue2DelayMinutes;
        private byte queue3Attempts;
        private ushort queue3DelayMinutes;
        private byte queue4Attempts;
        private ushort queue4DelayMinutes;
        #endregion

        #region Внешний интерфейс
        public WorkPeriodViewModel WorkPeriodModel { get; } = new WorkPeriodViewModel();
        public ScheduleCalendarViewModel ScheduleCalendarModel { get; } = new ScheduleCalendarViewModel();

        /// <summary>
        /// The parent configuration view model goes to the base constructor; the members of this
        /// class do not use it directly.
        /// </summary>
        public ClientSettingsViewModel(ConfigurationViewModel parent)
            : base(parent)
        {
        }

        public string ServerIp
        {
            get
            {
                return this.serverIp;
            }
            set
            {
                // Null becomes empty and surrounding whitespace is dropped, so a blank entry
                // becomes empty, skips the check below and clears the address.
                value = value ?? string.Empty;
                value = value.Trim();

                // A non-empty value must parse as an IP address; on failure an error dialog is
                // shown and the previous address stays.
                if (!string.IsNullOrWhiteSpace(value)
                    && !IPAddress.TryParse(value, out _))
                {
                    MessageDialog.ShowError("Значение вне диапазона", "Ошибка");
                    return;
                }

                this.Set(ref this.serverIp, value);
            }
        }

        public ushort ServerPort
        {
            get
            {
                return this.serverPort;
            }

            // Values below 1024 are dropped silently with no dialog, leaving the old port; for
            // example 80 is ignored and 8080 is stored.
            set
            {
                //1024 IANA - UDP or TCP, Registered Ports
                //65535 IANA - UDP or TCP, Dynamic and/or Private Ports
                if (value >= 1024 && value <= 65535)
                    this.Set(ref this.serverPort, value);
            }
        }

        public string ServerId
        {
            get
            {
                return this.serverId;
            }
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                // The trimmed text goes through StripText with a limit of 15 before validation; if
                // ValidateText rejects it, the previous identifier stays.
                value = ConfigurationViewModel.StripText(value, 15);

                if (!ConfigurationViewModel.ValidateText(value, true))
                    return;

                this.Set(ref this.serverId, value);
            }
        }

        public ushort WorkInactivity
        {
            get
            {
                return this.workInactivity;
            }
            set
            {
                if (value >= 0)
                    this.Set(ref this.workInactivity, value);
            }
        }

        /// <summary> выползает на связь с сервером каждые WorkCycle (мин.)
        /// </summary>
        public ushort WorkCycle
        {
            get
            {
                return this.workCycle;
            }
            set
            {
                if (value >= 0)
                    this.Set(ref this.workCycle, value);
            }
        }

        public bool IsScheduleCalendarUsing
        {
            get
            {
                return this.isScheduleCalendarUsing;
            }
            set
            {
                this.Set(ref this.isScheduleCalendarUsing, value);
                // IsWorkDelaySupported has no setter and is computed from this flag, so its change
                // is raised here; without it, bindings to it would keep the old value.
                this.DoPropertyChanged(nameof(IsWorkDelaySupported));
            }
        }

        public bool IsWorkDelaySupported
        {
            get
            {
                return IsScheduleCalendarUsing;
            }
        }

        /// <summary>
        /// Derived view of BindableWorkDelay scaled by 60: the getter multiplies and the setter
        /// divides with integer truncation before the clamp. For example, setting 3599 stores 59
        /// and reads back 3540, and setting 100000 stores 1666, which is clamped to 1440 and reads
        /// back 86400. Null passes through both ways as null.
        /// </summary>
        public uint? WorkDelay
        {
            get
            {
                if (!this.bindableWorkDelay.HasValue)
                    return null;

                return this.bindableWorkDelay * (60);
            }
            set
            {
                this.BindableWorkDelay = value / (60);
            }
        }

        public uint? BindableWorkDelay
        {
            get
            {
                return this.bindableWorkDelay;
            }
            set
            {
                // The cap is 24 * 60 = 1440; a null value compares false here and is stored as
                // null.
                if (value > 24 * 60)
                    value = 24 * 60;

                this.Set(ref this.bindableWorkDelay, value);
            }
        }

        public byte Queue1Attempts
        {
            get
            {
                return this.queue1Attempts;
            }
            set
            {
                // The first queue is kept to 1..31, so 0 becomes 1 and 40 becomes 31; the other
                // three queues allow 0.
                this.Set(ref this.queue1Attempts, (value >= 1) ?
                    ((value > 31) ? (byte)31 : value) :
                    (byte)1);
            }
        }

        public ushort Queue1DelayMinutes
        {
            get
            {
                return this.queue1DelayMinutes;
            }
            set
            {
                // Delays above 2047 are clamped to 2047, here and in the other three queues.
                this.Set(ref this.queue1DelayMinutes, (value > 2047) ? (ushort)2047 : value);
            }
        }

        public byte Queue2Attempts
        {
            get
            {
                return this.queue2Attempts;
            }
            set
            {
                this.Set(ref this.queue2Attempts, (value > 31) ? (byte)31 : value);
            }
        }

        public ushort Queue2DelayMinutes
        {
            get
            {
                return this.queue2DelayMinutes;
            }
            set
            {
                this.Set(ref this.queue2DelayMinutes, (value > 2047) ? (ushort)2047 : value);
            }
        }

        public byte Queue3Attempts
        {
            get
            {
                return this.queue3Attempts;
            }
            set
            {
                this.Set(ref this.queue3Attempts, (value > 31) ? (byte)31 : value);
            }
        }

        public ushort Queue3DelayMinutes
        {
            get
            {
                return this.queue3DelayMinutes;
            }
            set
            {
                this.Set(ref this.queue3DelayMinutes, (value > 2047) ? (ushort)2047 : value);
            }
        }

        public byte Queue4Attempts
        {
            get
            {
                return this.queue4Attempts;
            }
            set
            {
                this.Set(ref this.queue4Attempts, (value > 31) ? (byte)31 : value);
            }
        }

        public ushort Queue4DelayMinutes
        {
            get
            {
                return this.queue4DelayMinutes;
            }
            set
            {
                this.Set(ref this.queue4DelayMinutes, (value > 2047) ? (ushort)2047 : value);
            }
        }

        public PulsarIotDeviceDriver.AdditionalConnectAttemptsConfig AdditionalConnectAttempts
        {
            get
            {
                // A new config object is built from the current queue values on every read, so
                // changing the returned object does not write back into this view model.
                return new PulsarIotDeviceDriver.AdditionalConnectAttemptsConfig()
                {
                    Queue1 = new PulsarIotDeviceDriver.RetryQueueConfig(this.Queue1Attempts, this.Queue1DelayMinutes),
                    Queue2 = new PulsarIotDeviceDriver.RetryQueueConfig(this.Queue2Attempts, this.Queue2DelayMinutes),
                    Queue3 = new PulsarIotDeviceDriver.RetryQueueConfig(this.Queue3Attempts, this.Queue3DelayMinutes),
                    Queue4 = new PulsarIotDeviceDriver.RetryQueueConfig(this.Queue4Attempts, this.Queue4DelayMinutes),
                };
            }
            set
            {
                // A null config falls back to the driver's Default. Each field then goes through
                // its property setter, so incoming values are clamped the same way as user input;
                // for example, 0 attempts for queue 1 becomes 1.
                value = value ?? PulsarIotDeviceDriver.AdditionalConnectAttemptsConfig.Default;

                this.Queue1Attempts = value.Queue1.Attempts;
                this.Queue1DelayMinutes = value.Queue1.DelayMinutes;
                this.Queue2Attempts = value.Queue2.Attempts;
                this.Queue2DelayMinutes = value.Queue2.DelayMinutes;
                this.Queue3Attempts = value.Queue3.Attempts;
                this.Queue3DelayMinutes = value.Queue3.DelayMinutes;
                this.Queue4Attempts = value.Queue4.Attempts;
                this.Queue4DelayMinutes = value.Queue4.DelayMinutes;
            }
        }
        #endregion
    }
}
