/*
 * A tree node whose checkbox is tri-state. Setting it pushes the value down to the children that
 * the selected archive type supports. UpdateSelectedState recomputes it upward from those
 * children. Because children call back into their group from their own setters, changes travel
 * both down and up the tree. The group counts as unsupported only when every child does.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector.Components
{
    internal class SelectableGroup : SelectableItem
    {
        /// <summary>
        /// The root group is built with a null info object, which gives it a null name.
        /// </summary>
        public SelectableGroup(ParamGroupInfo parametersGroup, SelectableGroup parentGroup = null)
            : base(parametersGroup?.Name, parentGroup)
        {
            ParametersGroup = parametersGroup;
        }

        public ParamGroupInfo ParametersGroup { get; }
        public ObservableCollection<SelectableItem> SelectableChilds { get; } = new ObservableCollection<SelectableItem>();

        public override bool? IsSelected
        {
            get => base.IsSelected;
            set
            {
                // A click on an indeterminate box arrives as null and is treated as unchecking.
                if (value == null)
                {
                    value = false;
                }

                if (value == IsSelected)
                {
                    return;
                }

                // Unsupported children keep their state. Each child's setter calls
                // UpdateSelectedState on this group, which may change the stored state during the
                // loop until the line below sets the final value.
                foreach (var child in SelectableChilds)
                {
                    if (child.IsNotSupportedWithSelectedArchiveType == false)
                    {
                        child.IsSelected = value;
                    }
                }

                // The base setter raises SelectionChanged if the value changed and refreshes the
                // parent group.
                base.IsSelected = value;
            }
        }

        public void UpdateSelectedState()
        {
            // только те чилды, что родные для текущего архива, т.к, лишние отмечать не надо
            var statesSet = SelectableChilds.Where(child => child.IsNotSupportedWithSelectedArchiveType == false)
                                            .Select(child => child.IsSelected)
                                            .Distinct();


            // The query is deferred and runs again for each Count and First call. With no
            // supported children, neither branch runs and the state stays as it was. Example: one
            // child true and one false gives two states, so the group becomes null.
            if (statesSet.Count() > 1)
            {
                base.IsSelected = null;
            }

            if (statesSet.Count() == 1)
            {
                base.IsSelected = statesSet.First();
            }
        }

        public void UpdateIsNotSupportedWithSelectedArchiveType()
        {
            // All returns true for an empty list, so an empty group is flagged unsupported. The
            // setter then passes the check on to this group's own parent.
            IsNotSupportedWithSelectedArchiveType = SelectableChilds.All(child => child.IsNotSupportedWithSelectedArchiveType == true);
        }
    }
}
