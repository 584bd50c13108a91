/*
 * Named group of menu items that shows and hides its enabled items together and raises a single
 * IsVisible change for each bulk update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components
{
    public sealed class MenuGroup : BaseViewModel
    {
        private bool switching;

        public MenuGroup(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
            Items = new List<MenuItem>();
        }
        
        public string Name { get; private set; }

        public List<MenuItem> Items { get; private set; }

        public bool IsVisible
        {
            // Visible when any enabled item is visible; disabled items are ignored both here and
            // by the setter.
            get => Items.Where(i => i.IsEnabled).Any(i => i.IsVisible);
            set
            {
                // switching keeps VisibleChanged, which each item's setter calls, silent, and the
                // finally block raises one notification even if an item throws.
                switching = true;

                try
                {
                    foreach (var item in Items.Where(i => i.IsEnabled))
                    {
                        item.IsVisible = value;
                    }
                }
                finally
                {
                    switching = false;
                    VisibleChanged();
                }
            }
        }

        public void VisibleChanged()
        {
            if (!switching)
                DoPropertyChanged(nameof(IsVisible));
        }
    }
}
