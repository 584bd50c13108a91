/*
 * Base for selection-tree nodes: it holds a display name and a nullable selection flag, and it
 * raises SelectionChanged with itself whenever that flag changes.
 */
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector.Components
{
    internal abstract class SelectableItem : BaseViewModel
    {
        public delegate void SelectionChangedHandler(SelectableItem item);
        public event SelectionChangedHandler SelectionChanged;

        private bool? isSelected;

        public SelectableItem(string name, bool isSelected = false)
        {
            Name = name;
            // This calls the derived override before the derived constructor assigns its parent,
            // so the initial value is not propagated upward.
            IsSelected = isSelected;
        }
        public string Name { get; }

        public virtual bool? IsSelected
        {
            get => isSelected;
            set
            {
                // The event fires only when Set reports a change, so repeating the same value
                // raises nothing.
                if (Set(ref isSelected, value))
                    SelectionChanged?.Invoke(this);
            }
        }
    }
}
