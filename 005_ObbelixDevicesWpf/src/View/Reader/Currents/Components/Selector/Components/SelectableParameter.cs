/*
 * Leaf node that wraps one parameter; each selection change makes its owning group recompute its
 * tri-state value.
 */
using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector.Components
{
    internal class SelectableParameter : SelectableItem
    {
        public SelectableParameter(ParamDataInfo parameter, SelectableGroup group = null) : base(parameter?.Name)
        {
            Parameter = parameter;
            SelectableGroup = group;
        }
        public ParamDataInfo Parameter { get; }

        public SelectableGroup SelectableGroup { get; }

        public override bool? IsSelected 
        {
            get => base.IsSelected;
            set
            {
                // The comparison runs before null is coerced, so setting null when the value is
                // already false still gets through, but Set then sees no change.
                if (IsSelected == value)
                    return;

                value = value == null ? false : value;

                base.IsSelected = value;

                // Lets the group move to true, false or null depending on its children.
                SelectableGroup?.UpdateSelectedState();
            }
        }
    }
}
