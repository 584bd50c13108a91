/*
 * Splits a time span into separate day, hour, minute and second fields for editing, and rebuilds
 * Period from them after every change, raising a change notification for it.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings.WorkPeriod
{
    internal sealed class WorkPeriodModel : BaseViewModel
    {
        #region Внутреннее состояние
        private ushort days;
        private ushort hours;
        private ushort minutes;
        private ushort seconds;
        #endregion

        #region Внешний интерфейс
        /// <summary>
        /// Each part is assigned through its setter, so Period is rebuilt after every assignment
        /// and matches the argument only after the last one.
        /// </summary>
        public WorkPeriodModel(TimeSpan workPeriod)
        {
            this.Days = (ushort)workPeriod.Days;
            this.Hours = (ushort)workPeriod.Hours;
            this.Minutes = (ushort)workPeriod.Minutes;
            this.Seconds = (ushort)workPeriod.Seconds;
        }

        public TimeSpan Period { get; private set; }

        public ushort Days
        {
            get
            {
                return this.days;
            }
            set
            {
                if (value < 0)
                    return;

                this.Set(ref this.days, value);
                this.RefreshTimeSpan();
            }
        }

        public ushort Hours
        {
            get
            {
                return this.hours;
            }
            set
            {
                if (value < 0)
                    return;

                this.Set(ref this.hours, value);
                this.RefreshTimeSpan();
            }
        }

        public ushort Minutes
        {
            get
            {
                return this.minutes;
            }
            set
            {
                if (value < 0)
                    return;

                this.Set(ref this.minutes, value);

                this.RefreshTimeSpan();
            }
        }

        public ushort Seconds
        {
            get
            {
                return this.seconds;
            }
            set
            {
                if (value < 0)
                    return;

                this.Set(ref this.seconds, value);

                this.RefreshTimeSpan();
            }
        }

        private void RefreshTimeSpan()
        {
            // The parts are not normalized: Hours may hold 30, and the TimeSpan constructor
            // carries the excess over, so 0 days and 30 hours give a Period of 1 day 6 hours while
            // Hours still shows 30.
            this.Period = new TimeSpan(this.days, this.hours, this.minutes, this.seconds);

            DoPropertyChanged(nameof(Period));
        }
        #endregion
    }
}
