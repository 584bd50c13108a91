/*
 * Tri-state selection for a leaf: a repeated value is ignored. Otherwise the value is stored, the
 * parent recounts its children, and only then does PropertyChanged fire for IsSelected.
 */
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public abstract class SelectableViewModel : BaseViewModel, ISelectable
    {
        private bool? isSelected;

        protected SelectableViewModel(ISelectableParent parent = null)
        {
            Parent = parent;
        }

        public ISelectableParent Parent { get; internal set; }
        public bool? IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;

                // The parent reads this node's IsSelected while recounting, so the field has to be
                // written before this call.
                Parent?.NotifyChildChanged();

                DoPropertyChanged();
            }
        }
    }
}
