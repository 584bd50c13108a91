/*
 * Selectable node that may belong to a SelectionGroupModel; a change raises its own events,
 * bubbles a notice up the group chain, then asks the group to recompute its own state.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Internal
{
    public class SelectionModel : BaseViewModel
    {
        private readonly SelectionGroupModel group;

        public SelectionModel(SelectionGroupModel group)
        {
            this.group = group;
        }

        public event Action SelectionChanged;
        public event Action BubbleSelectionChanged;

        protected virtual void DoBubbleSelectionChanged()
        {
            BubbleSelectionChanged?.Invoke();

            group?.DoBubbleSelectionChanged();
        }

        private bool isSelected = true;

        public virtual bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                DoPropertyChanged(nameof(IsSelected));

                SelectionChanged?.Invoke();
                // Bubbling runs before the group update, so ancestors hear of the change while
                // they still hold their old value.
                DoBubbleSelectionChanged();

                group?.UpdateSelected();
            }
        }
    }
}
