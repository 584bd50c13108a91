/*
 * Group node in a tri-state selection tree. Setting a group's selection pushes the value down to
 * every child and then asks the parent to recompute. UpdateSelectedState rebuilds a group's state
 * from its children and walks up the parent chain.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector.Components
{
    internal class SelectableGroup : SelectableItem
    {
        public ObservableCollection<SelectableItem> SelectableChilds { get; } = new ObservableCollection<SelectableItem>();

        public SelectableGroup(ParamGroupInfo parametersGroup, SelectableGroup parentGroup = null) : base(parametersGroup?.Name)
        {
            ParametersGroup = parametersGroup;
            ParentGroup = parentGroup;
        }
        public ParamGroupInfo ParametersGroup { get; }

        public SelectableGroup ParentGroup { get; }

        public override bool? IsSelected
        {
            get => base.IsSelected;

            set
            {
                // Outside callers can only set true or false; null is produced only by
                // UpdateSelectedState.
                value = value == null ? false : value;

                if (value == IsSelected)
                    return;

                // Each child's setter calls back into this group's UpdateSelectedState, which may
                // set intermediate states; the assignment below then fixes the final value.
                foreach (var child in SelectableChilds)
                    child.IsSelected = value;

                base.IsSelected = value;

                ParentGroup?.UpdateSelectedState();
            }
        }
        public void UpdateSelectedState()
        {
            var childsSelectedState = SelectableChilds.Select(child => child.IsSelected).Distinct();

            // Children {true, false} give null, children {true, true} give true; a group with no
            // children keeps its current value.
            if (childsSelectedState.Count() > 1)
                base.IsSelected = null;

            if (childsSelectedState.Count() == 1)
                base.IsSelected = childsSelectedState.First();

            ParentGroup?.UpdateSelectedState();
        }
    }
}
