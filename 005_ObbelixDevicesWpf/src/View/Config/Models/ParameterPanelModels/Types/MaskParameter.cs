/*
 * Shows a mask format as a list of checkable items, one for each value and name pair the format
 * lists. Each item reads its checked state from the parent's current Value through the format.
 * Checking an item asks the format to change a working value and writes the result back to the
 * parent. The parent's Value setter then calls UpdateFlags, which notifies every item, so items
 * that the change also affected refresh.
 */
using Obbelix.Devices.Wpf.Value;
using System.Collections.Generic;
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types
{
    public sealed class MaskParameter
    {
        public IList<MaskParameterItem> Items { get; } = new List<MaskParameterItem>();

        /// <summary>
        /// Items are built once, in the order the format lists them.
        /// </summary>
        public MaskParameter(ParameterPanelModel parent, IValueFormatMasks format)
        {
            Parent = parent ?? throw new ArgumentNullException(nameof(parent));
            Format = format ?? throw new ArgumentNullException(nameof(format));

            foreach (var pair in format.Values)
                Items.Add(new MaskParameterItem(this, pair));
        }

        public ParameterPanelModel Parent { get; }
        public IValueFormatMasks Format { get; }

        /// <summary>
        /// Called by ParameterPanelModel after each accepted change of Value.
        /// </summary>
        public void UpdateFlags()
        {
            foreach (var item in Items)
                item.UpdateBinding();
        }
    }

    public sealed class MaskParameterItem : BaseViewModel
    {
        private readonly MaskParameter model;

        public MaskParameterItem(MaskParameter model, KeyValuePair<ValueData, string> pair)
        {
            this.model = model;

            Value = pair.Key;
            Name = pair.Value;
        }

        public ValueData Value { get; private set; }
        public string Name { get; private set; }

        public bool IsSelected
        {
            get
            {
                // Always computed from the parent's current value. No state is kept in the item.
                return model.Format.GetIsChecked(model.Parent.Value, Value);
            }
            set
            {
                // Skipping a repeat of the current state avoids a needless write to the parent.
                if (IsSelected == value)
                    return;

                var oldValue = model.Parent.Value;

                ValueData newValue = model.Parent.Value;
                // The format decides how checking this item changes the whole value.
                model.Format.SetIsChecked(ref newValue, Value, value);

                // An unchanged result is not written back, so no notifications are raised.
                if (Object.Equals(oldValue, newValue))
                    return;

                // The parent's setter may still normalize or reject the value. Items then re-read
                // their state through UpdateFlags.
                model.Parent.Value = newValue;
            }
        }

        public void UpdateBinding()
        {
            DoPropertyChanged("IsSelected");
        }
    }
}
