/*
 * A date-and-time picker built from five selector lists (day, month, year, hour and minute), each
 * of which reports every change back to this parent. Reading Value builds a DateTime from the five
 * selections and floors it by the current archive type. Writing Value pushes each part into its
 * selector with per-selector notifications held back, then raises a single notification. A change
 * of year or month grows or trims the day list to that month's length and pulls the selected day
 * back into range. UpdateSettingsByCurrentArchiveType stores the archive type used for flooring
 * and sets each selector's IsEnabled by comparing the type's group with that selector's group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.Components.DateSelector
{
    public sealed class ArchiveDatePickerViewModel : BaseViewModel
    {
        /// <summary>
        /// Day starts with no items here; it is filled when the final Value assignment sets Year
        /// and Month, which triggers DoSelectorChanged.
        /// </summary>
        public ArchiveDatePickerViewModel()
        {
            this.Day = new SelectorViewModel(this);
            this.Month = new SelectorViewModel(this);
            foreach (var month in EnumHelper<MonthKind>.Values)
            {
                this.Month.AddItem((int)month, StringHelper.UpperFirstChar(month.GetFriendlyName()));
            }

            this.Year = new SelectorViewModel(this);
            // The range runs from 2000 through nine years past the current one; if the current
            // year is N, the last item is N+9.
            for (var year = 2000; year < DateTime.Now.Year + 10; year++)
            {
                this.Year.AddItem(year, year.ToString("D2"));
            }

            this.Hour = new SelectorViewModel(this);
            for (var i = 0; i < 24; i++)
            {
                this.Hour.AddItem(i, i.ToString("D2"));
            }

            this.Minute = new SelectorViewModel(this);
            for (var i = 0; i < 60; i++)
            {
                this.Minute.AddItem(i, i.ToString("D2"));
            }

            // Every selector holds 1 until this point, so the getter's comparison sees a different
            // value and the setter fills all five selectors, including the day list.
            this.Value = DateTime.Now;
        }

        public SelectorViewModel Day { get; }
        public SelectorViewModel Month { get; }
        public SelectorViewModel Year { get; }

        public SelectorViewModel Hour { get; }
        public SelectorViewModel Minute { get; }

        /// <summary>
        /// Set only inside the Value setter, so that five selector writes produce one Value
        /// notification instead of five.
        /// </summary>
        private bool isDateTimeChanging = false;

        public DateTime Value
        {
            get
            {
                // Seconds are always zero; clamping in DoSelectorChanged keeps the day within the
                // month so the constructor gets a valid date.
                var archive = new DateTime(this.Year.Value, this.Month.Value, Day.Value, Hour.Value, Minute.Value, 0);
                return ArchiveTypeHelper.Floor(currentType, archive);
            }
            set
            {
                // Comparing with the composed value skips the selector writes and the notification
                // when nothing would change.
                if (Value == value)
                {
                    return;
                }
                this.isDateTimeChanging = true;
                try
                {
                    // Year and Month go first so the day list already has the new month's length
                    // when Day is assigned.
                    this.Year.Value = value.Year;
                    this.Month.Value = value.Month;
                    this.Day.Value = value.Day;
                    this.Hour.Value = value.Hour;
                    this.Minute.Value = value.Minute;
                }
                finally
                {
                    // In finally, so the flag is cleared and one notification is raised even if a
                    // selector assignment throws.
                    this.isDateTimeChanging = false;
                    DoPropertyChanged(nameof(Value));
                }
            }
        }

        private ArchiveType currentType;
        /// <summary>
        /// The stored type is used by the Value getter when it floors the composed date.
        /// </summary>
        public void UpdateSettingsByCurrentArchiveType(ArchiveType type)
        {
            this.currentType = type;

            var group = type.GetGroup();
            Minute.IsEnabled = group <= ArchiveGroup.Minutes;
            Hour.IsEnabled = group <= ArchiveGroup.Hours;
            Day.IsEnabled = group <= ArchiveGroup.Days;
            Month.IsEnabled = group <= ArchiveGroup.Months;
            Year.IsEnabled = group <= ArchiveGroup.Years;
        }

        /// <summary>
        /// Called by every selector on every non-negative Value assignment, including the
        /// assignments the Value setter makes.
        /// </summary>
        public void DoSelectorChanged(SelectorViewModel sender)
        {
            if (!isDateTimeChanging)
            {
                DoPropertyChanged(nameof(Value));
            }

            if (sender != Year && sender != Month)
            {
                return;
            }

            // Example: Month going from 1 to 2 in a non-leap year gives 28, so days 29 to 31 are
            // removed and a selected 31 becomes 28.
            var count = DateTime.DaysInMonth(Year.Value, Month.Value);
            while (Day.Items.Count < count)
            {
                var day = Day.Items.Count + 1;
                Day.AddItem(day, day.ToString());
            }

            while (Day.Items.Count > count)
            {
                Day.Items.RemoveAt(Day.Items.Count - 1);
            }

            // Setting Day re-enters this method with sender Day, which stops at the early return
            // above.
            if (Day.Value > count)
            {
                Day.Value = count;
            }
        }
    }

    /// <summary>
    /// One list of int keys with display text and a selected key. Value starts at 1 and is not
    /// checked against Items.
    /// </summary>
    public sealed class SelectorViewModel : BaseViewModel<ArchiveDatePickerViewModel>
    {
        internal SelectorViewModel(ArchiveDatePickerViewModel parent) : base(parent) { }

        public IList<KeyValuePair<int, string>> Items { get; } = new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<int, string>>();

        private int value = 1;
        public int Value
        {
            get => value;
            set
            {
                // Negative values are silently ignored rather than rejected.
                if (value < 0)
                {
                    return;
                }
                Set(ref this.value, value);
                // The parent is notified even when Set finds the value unchanged.
                this.Parent.DoSelectorChanged(this);
            }
        }

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get => isEnabled;
            set => Set(ref isEnabled, value);
        }

        /// <summary>
        /// Keys must be non-negative to match Value's guard. An empty string is rejected with the
        /// same exception as null.
        /// </summary>
        internal void AddItem(int value, string text)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException(nameof(text));
            }

            this.Items.Add(new KeyValuePair<int, string>(value, text));
        }
    }
}
