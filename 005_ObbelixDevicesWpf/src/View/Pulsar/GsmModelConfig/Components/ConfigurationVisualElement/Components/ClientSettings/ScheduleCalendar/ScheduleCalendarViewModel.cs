/*
 * Edits the delivery schedule for a GSM device: the days of a 28-day month on which delivery
 * happens, plus one hour and minute. TransferDays converts between a 32-bit day mask and the
 * per-day BindableDay flags. When supported, the all-ones mask instead means "every day".
 * Description is computed on demand. Every setter that can change it (hour, minute, any day flag)
 * calls UpdateDescription so the bound text refreshes.
 */
using System;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings.ScheduleCalendar {
    internal class ScheduleCalendarViewModel : BaseViewModel {
        private byte? _transferHour;
        private byte? _transferMinute;
        public ScheduleCalendarViewModel() {
            // Only days 1 to 28 are offered, so the schedule is valid in every month; Day is
            // stored one-based.
            this.BindableDays = new BindableDay[28];
            for (var i = 0; i < this.BindableDays.Length; i++) {
                this.BindableDays[i] = new BindableDay(this) { Day = i + 1, };
            }

            // Item sources for the hour (0 to 23) and minute (0 to 59) pickers.
            this.BindableHours = Enumerable.Range(0, 24).Select(i => (byte)i).ToArray();
            this.BindableMinutes = Enumerable.Range(0, 60).Select(i => (byte)i).ToArray();
        }

        public uint? TransferDays {
            get {
                // The all-day flag only counts when IsTransferAllDaySupported is set. Otherwise
                // the mask is rebuilt from the individual day flags.
                if (this.IsTransferAllDaySupported && this.TransferAllDay) {
                    return 0xFFFFFFFF;
                }

                return Bitmask.Make32(this.BindableDays.Select(day => day.IsUsing).ToArray());
            }
            set {
                // A null mask, such as one not yet read from the device, leaves the current
                // selection untouched.
                if (!value.HasValue) {
                    return;
                }

                if (this.IsTransferAllDaySupported && value == uint.MaxValue) {
                    this.TransferAllDay = true;
                    return;
                }

                // Clearing TransferAllDay first resets every day flag if it was set. The loop then
                // applies the mask, so the final flags match the mask exactly.
                this.TransferAllDay = false;
                var bools = Bitmask.Parse32(value.Value);
                // Only the first 28 parsed bits are used; bits for days 29 to 32 are dropped.
                for (var i = 0; i < this.BindableDays.Length; i++) {
                    this.BindableDays[i].IsUsing = bools[i];
                }
            }
        }

        public byte? TransferHour {
            get => this._transferHour;
            set {
                this.Set(ref this._transferHour, value);
                this.UpdateDescription();
            }
        }

        public byte? TransferMinute {
            get => this._transferMinute;
            set {
                this.Set(ref this._transferMinute, value);
                this.UpdateDescription();
            }
        }

        public BindableDay[] BindableDays { get; }
        public bool IsTransferAllDaySupported { get; set; }

        private bool transferAllDay;
        public bool TransferAllDay {
            get => this.transferAllDay;
            set {
                if (this.transferAllDay == value) {
                    return;
                }
                this.Set(ref this.transferAllDay, value);

                // Turning the flag on marks every day; turning it off unmarks every day.
                foreach (var day in this.BindableDays) {
                    day.IsUsing = value;
                }
            }
        }

        public byte[] BindableHours { get; }
        public byte[] BindableMinutes { get; }

        public string Description {
            get {
                var usingDays = this.BindableDays.Where(day => day.IsUsing).ToArray();
                if (!usingDays.Any()) {
                    return "Календарь не заполнен";
                }

                // The text requires at least one day plus both the hour and the minute; otherwise
                // it reports an unfilled calendar.
                if (!this.TransferMinute.HasValue || !this.TransferHour.HasValue) {
                    return "Календарь не заполнен";
                }

                var daysDescription = string.Empty;
                if (this.TransferAllDay) {
                    daysDescription = "Каждый день";
                } else {
                    // At most three day numbers are listed, followed by an ellipsis. For example,
                    // days 1, 5, 10 and 20 at 7:05 give "1, 5, 10, ... числа в 07:05".
                    daysDescription = $"{usingDays[0].Day}";
                    if (usingDays.Length > 1) {
                        daysDescription += $", {usingDays[1].Day}";
                    }
                    if (usingDays.Length > 2) {
                        daysDescription += $", {usingDays[2].Day}";
                    }
                    if (usingDays.Length > 3) {
                        daysDescription += ", ...";
                    }
                    daysDescription += " числа";
                }

                return daysDescription + $" в {this.TransferHour:D2}:{this.TransferMinute:D2}";
            }
        }

        public void UpdateDescription() {
            this.DoPropertyChanged(nameof(this.Description));
        }
    }

    internal class BindableDay : BaseViewModel<ScheduleCalendarViewModel> {
        public BindableDay(ScheduleCalendarViewModel parent) : base(parent) { }
        public int Day { get; set; }

        private bool isUsing;
        public bool IsUsing {
            get => this.isUsing;
            set {
                this.Set(ref this.isUsing, value);
                // Notifies the owning calendar so its Description reflects the changed day.
                this.Parent.UpdateDescription();
            }
        }
    }
}
