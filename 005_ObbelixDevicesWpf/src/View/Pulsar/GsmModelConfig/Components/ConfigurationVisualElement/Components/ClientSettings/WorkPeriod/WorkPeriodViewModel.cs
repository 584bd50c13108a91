/*
 * Exposes a work period as a whole-second count over a WorkPeriodModel and replaces the model on
 * each write; the default of 1209600 seconds is 14 days.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ClientSettings.WorkPeriod
{
    internal class WorkPeriodViewModel : BaseViewModel
    {
        #region Внутреннее состояние
        private WorkPeriodModel bindableWorkPeriod = new WorkPeriodModel(TimeSpan.FromSeconds(1209600));
        #endregion

        #region Внешний интерфейс
        public WorkPeriodViewModel()
        {

        }

        public WorkPeriodModel BindableWorkPeriod
        {
            get
            {
                return this.bindableWorkPeriod;
            }
            set
            {
                this.Set(ref this.bindableWorkPeriod, value, raiseHandlers: false);
            }
        }

        /// <summary>
        /// Reads truncate the model's TotalSeconds to uint; writing 90061 creates a model with 1
        /// day, 1 hour, 1 minute and 1 second.
        /// </summary>
        public uint WorkPeriod
        {
            get
            {
                return (uint)this.BindableWorkPeriod.Period.TotalSeconds;
            }
            set
            {
                this.BindableWorkPeriod = new WorkPeriodModel(TimeSpan.FromSeconds(value));
            }
        }
        #endregion
    }
}
