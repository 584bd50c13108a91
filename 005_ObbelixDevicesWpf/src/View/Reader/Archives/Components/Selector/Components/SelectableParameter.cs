/*
 * A leaf node that wraps one parameter. Its setter maps null to false and skips assignments that
 * match the current value.
 */
using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector.Components
{
    internal class SelectableParameter : SelectableItem
    {
        public SelectableParameter(ParamDataInfo parameter, SelectableGroup group = null)
            : base(parameter?.Name, group)
        {
            Parameter = parameter;
        }

        public ParamDataInfo Parameter { get; }

        public override bool? IsSelected
        {
            get => base.IsSelected;
            set
            {
                // The check comes before null is mapped, so null on an unchecked leaf still
                // reaches the base setter; that raises no event but still refreshes the parent
                // group.
                if (IsSelected == value) return;

                if (value == null)
                {
                    value = false;
                }

                base.IsSelected = value;
            }
        }
    }
}
