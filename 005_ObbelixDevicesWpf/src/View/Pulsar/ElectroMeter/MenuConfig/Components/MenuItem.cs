/*
 * One menu entry with names, a GUID, a mask bit index and visibility and enabled flags; it
 * registers itself in its group when constructed.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components
{
    public sealed class MenuItem : BaseViewModel<MenuGroup>
    {
        private bool isVisible;
        private bool isEnabled = true;
        
        public MenuItem(MenuGroup group, string name, int index, string id, string shortName, bool isRequired = false) : base(group)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            if (string.IsNullOrEmpty(shortName))
                throw new ArgumentNullException(nameof(shortName));

            // Index is a bit position in the 64-bit mask, hence 0 to 63.
            if (index < 0 || index > 63)
                throw new ArgumentOutOfRangeException(nameof(index));

            Name = name;
            Index = index;
            IsVisible = false;

            // The Guid(string) constructor throws FormatException for text that is not a GUID.
            Id = new Guid(id);
            ShortName = shortName;
            IsRequired = isRequired;

            group.Items.Add(this);
        }

        public string Name { get; private set; }

        public string ShortName { get; private set; }

        public int Index { get; private set; }

        public Guid Id { get; private set; }

        public bool IsRequired { get; private set; }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                Set(ref isVisible, value);
                // The parent is told on every assignment, even an unchanged one, so the group can
                // refresh its IsVisible.
                Parent.VisibleChanged();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => Set(ref isEnabled, value);
        }
    }
}
