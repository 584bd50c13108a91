/*
 * Holds the editable client settings of the GSM modem configuration: server address, port and
 * identifier, two work timing values, a schedule-calendar switch and a work delay, plus child view
 * models for the work period and the calendar. Each setter normalizes its input and returns
 * without storing when validation fails, so a rejected entry leaves the previous value in place.
 * The work delay lives once in _bindableWorkDelay and is exposed through two properties at scales
 * 60 apart, while the calendar switch decides whether the delay is offered.
 */
#region

using System;
using System.Net;

using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ClientSettings.ScheduleCalendar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ClientSettings.WorkPeriod;
using Obbelix.Helpers.Extensions;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Net;

#endregion

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ClientSettings
{
    internal sealed class ClientSettingsViewModel : BaseViewModel
    {
        private string serverIp = "203.0.113.1";
        private ushort serverPort = 4000;
        private string serverId = string.Empty;

        private ushort workInactivity = 20;
        private ushort workCycle = 240;

        private bool _isScheduleCalendarUsing;

        public WorkPeriodViewModel WorkPeriodModel { get; } = new WorkPeriodViewModel();
        public ScheduleCalendarViewModel ScheduleCalendarModel { get; } = new ScheduleCalendarViewModel();
        /// <summary>
        /// Single store for both delay properties; WorkDelay reads it multiplied by 60, and null
        /// means no delay is set.
        /// </summary>
        private uint? _bindableWorkDelay;

        public string ServerIp
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.serverIp;
            }

            set
            {
                // Null becomes empty and surrounding whitespace is removed before parsing, so
                // blank input fails TryParse and is rejected.
                var newValue = value ?? string.Empty;
                newValue = newValue.Trim();

                var ip = IPAddress.Any;
                // The trimmed text is stored, not the parsed address object, and only when
                // IPAddress.TryParse accepts it.
                if (!IPAddress.TryParse(newValue, out ip))
                {
                    return;
                }

                this.Set(ref this.serverIp, newValue);
            }
        }

        public ushort ServerPort
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.serverPort;
            }

            set
            {
                // Ports below 1024 are refused and the previous port stays.
                if (value < 1024 || value > 65535)
                {
                    return;
                }

                this.Set(ref this.serverPort, value);
            }
        }

        public string ServerId
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.serverId;
            }

            set
            {
                var newValue = value ?? string.Empty;
                newValue = newValue.Trim();

                // The text is passed through StripText with limit 15 first, so ValidateText checks
                // the stripped result, not the raw input.
                newValue = GsmModemConfigModel.StripText(newValue, 15);

                if (!GsmModemConfigModel.ValidateText(newValue, true))
                {
                    return;
                }

                this.Set(ref this.serverId, newValue);
            }
        }

        public ushort WorkInactivity
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.workInactivity;
            }

            set
            {
                if (value < 0)
                {
                    return;
                }

                this.Set(ref this.workInactivity, value);
            }
        }

        public ushort WorkCycle
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.workCycle;
            }

            set
            {
                if (value < 0)
                {
                    return;
                }

                this.Set(ref this.workCycle, value);
            }
        }

        public bool IsScheduleCalendarUsing
        {
            get
            {
                return this._isScheduleCalendarUsing;
            }

            set
            {
                this.Set(ref this._isScheduleCalendarUsing, value);
                // IsWorkDelaySupported has no field of its own and only reads this flag, so its
                // change has to be raised here or bindings to it would keep showing the old state.
                this.DoPropertyChanged(nameof(IsWorkDelaySupported));
            }
        }

        public bool IsWorkDelaySupported => this.IsScheduleCalendarUsing;

        public uint? WorkDelay
        {
            get
            {
                if (!_bindableWorkDelay.HasValue)
                    return null;
                // Scales the stored value up by 60, e.g. a stored 5 reads as 300; null returns
                // null.
                uint u = 60;
                return _bindableWorkDelay * u; 
            }
            set
            {
                uint? u = 60;
                // Integer division truncates, so writing 150 stores 2 and reading back gives 120;
                // null divided by 60 stays null and clears the delay.
                BindableWorkDelay = value / u;
            } 
        }

        public uint? BindableWorkDelay
        {
            get
            {
                return _bindableWorkDelay;
            }
            set
            {
                var _value = value;
                // Caps the stored value at 1440, so WorkDelay never reads above 86400; null passes
                // through because the lifted comparison with null is false.
                value = _value > 1440 ? 1440 : value;
                this.Set(ref this._bindableWorkDelay, value);
            }
        }
    }
}
