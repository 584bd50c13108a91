/*
 * Turns a variant format into a list of value and caption items. Value i is paired with caption i,
 * so the format's two lists must line up by position.
 */
using Obbelix.Devices.Wpf.Value;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types
{
    public sealed class VariantParameterModel
    {
        public IList<VariantParameterItem> Items { get; } = new List<VariantParameterItem>();

        public VariantParameterModel(IValueFormatVariants format)
        {
            // format.Values is read on each pass. BoolValueFormat builds a new array each time,
            // with false at index 0 and true at index 1.
            for (int i = 0; i < format.Values.Count; i++)
                Items.Add(new VariantParameterItem(format.Values[i], format.GetFriendlyValueName(i)));
        }
    }

    public sealed class VariantParameterItem
    {
        public VariantParameterItem(ValueData value, string name)
        {
            Value = value;
            Name = name;
        }

        public ValueData Value { get; }
        public string Name { get; }
    }
}
