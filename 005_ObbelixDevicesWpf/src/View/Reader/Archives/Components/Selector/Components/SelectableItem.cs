/*
 * Base for tree nodes: it holds a name, a link to the parent group, a tri-state selection and a
 * flag for archive-type support. Both setters ask the parent group to recompute, so each change
 * climbs to the root. SelectionChanged fires only when the stored selection actually changes.
 */
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector.Components
{
    internal abstract class SelectableItem : BaseViewModel
    {
        public SelectableItem(string name, SelectableGroup parentGroup = null)
        {
            Name = name;
            SelectableGroup = parentGroup;
        }

        public delegate void SelectionChangedHandler(SelectableItem item);

        public event SelectionChangedHandler SelectionChanged;

        public string Name { get; }
        public SelectableGroup SelectableGroup { get; }  // null if root group

        private bool isNotSupportedWithSelectedArchiveType = false;
        private bool? isSelected = false;

        public bool IsNotSupportedWithSelectedArchiveType
        {
            get => isNotSupportedWithSelectedArchiveType;
            set
            {
                Set(ref isNotSupportedWithSelectedArchiveType, value);
                // Runs even when the value is unchanged.
                SelectableGroup?.UpdateIsNotSupportedWithSelectedArchiveType();
            }
        }
        public virtual bool? IsSelected
        {
            get => isSelected;
            set
            {
                if (Set(ref isSelected, value))
                {
                    SelectionChanged?.Invoke(this);
                }

                // Runs even when Set found no change, so the group state is always recomputed.
                SelectableGroup?.UpdateSelectedState();
            }
        }
    }
}
