/*
 * Wraps a work period for binding, starting at 1209600 seconds. WorkPeriod presents it as whole
 * seconds: reading casts TotalSeconds to uint, dropping any fraction, and writing builds a new
 * WorkPeriodModel that replaces BindableWorkPeriod instead of altering the existing one.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ClientSettings.WorkPeriod
{
    using System;

    using Obbelix.Helpers.Model.View;

    internal class WorkPeriodViewModel : BaseViewModel
    {
        public WorkPeriodViewModel()
        {
            
        }

        private WorkPeriodModel bindableWorkPeriod = new WorkPeriodModel(TimeSpan.FromSeconds(1209600));

        public WorkPeriodModel BindableWorkPeriod
        {
            get
            {
                return bindableWorkPeriod;
            }
            set { this.Set(ref this.bindableWorkPeriod, value, nameof(this.BindableWorkPeriod), false); }
        }
        
        public uint WorkPeriod
        {
            get
            {
                return (uint)BindableWorkPeriod.Period.TotalSeconds;
            }
            set
            {
                this.BindableWorkPeriod = new WorkPeriodModel(TimeSpan.FromSeconds(value));
            }
        }
    }
}
