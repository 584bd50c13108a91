/*
 * Models a configurable menu as named groups of items. Each item has a Guid id, a bit position
 * from 0 to 63, and visible and enabled flags, and the model also holds a delay in byte range.
 * Groups are filled either by BuildGroup, which creates items from string triples, or by Assign,
 * which copies another model; each item adds itself to its group when constructed. Visibility
 * moves to and from a 64-bit value through Mask, and the delay through either Delay or its table
 * position DelayMode. Item visibility changes bubble up to the owning group, so a group-level flag
 * follows its items.
 */
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter
{
    public sealed class MenuConfigModel : LoadingViewModel, IMenuData, IAssignable<MenuConfigModel>, IEquatable<MenuConfigModel>
    {
        /// <summary>
        /// Delay steps selectable through DelayMode, where the position in this array is the mode
        /// number; DelayMode's lookup relies on the entries staying in ascending order.
        /// </summary>
        private static readonly int[] delayValues = { 0, 3, 5, 10, 15, 20, 30 };

		private int delay;

		public MenuConfigModel()
        {
            Groups = new List<Group>();
        }

        /// <summary>
        /// Replaces this model's content with a copy of source: existing groups are dropped, then
        /// every group and item is rebuilt as a new object, so the copy shares no view models with
        /// source. Ids pass through ToString and back into the Guid constructor.
        /// </summary>
        public void Assign(MenuConfigModel source)
        {
            Groups.Clear();

            Delay = source.Delay;

            foreach (var sourceGroup in source.Groups)
            {
                var group = new Group(sourceGroup.Name);

                foreach (var sourceItem in sourceGroup.Items)
                {
                    // Note: Это ведь странно, но IsVisible по умолчанию true.
                    var item = new Item(group, sourceItem.Name, sourceItem.Index, sourceItem.Id.ToString(), sourceItem.ShortName);
                    // Copied after construction because the constructor always starts an item
                    // enabled and visible; the new item is already in group.Items, since the Item
                    // constructor registers itself.
                    item.IsEnabled = sourceItem.IsEnabled;
                    item.IsVisible = sourceItem.IsVisible;
                }

                Groups.Add(group);
            }
        }
        
        /// <summary>
        /// Compares the flattened item lists position by position, so equality needs the same count
        /// and the same Id at each position. When compareStates is set, IsVisible must match as
        /// well. Names, short names, indexes, IsEnabled and Delay are not compared here. Example:
        /// models holding items A,B and B,A are unequal because order matters.
        /// </summary>
        private bool EqualsInternal(MenuConfigModel other, bool compareStates)
        {
            var result = false;

            if (other == null)
            {
                return result;
            }

            // Returns early when object.Equals already reports the two as equal, which skips the
            // item walk.
            if (object.Equals(other, this))
            {
                return true;
            }

            var otherItems = other.Items.ToArray();
            var thisItems = this.Items.ToArray();

            if (thisItems.Length != otherItems.Length)
            {
                return result;
            }

            for (var i = 0; i < otherItems.Length; i++)
            {
                var thisItem = thisItems[i];
                var otherItem = otherItems[i];

                if (thisItem.Id != otherItem.Id)
                {
                    return result;
                }

                if (compareStates && thisItem.IsVisible != otherItem.IsVisible)
                {
                    return result;
                }
            }

            return true;
        }

        /// <summary>
        /// Structural comparison only: the same item ids in the same order, regardless of
        /// visibility or delay.
        /// </summary>
        public bool EqualsModel(MenuConfigModel other)
        {
            return this.EqualsInternal(other, false);
        }

        /// <summary>
        /// Full comparison: structure, per-item visibility and Delay must all match. A null other
        /// yields false before other.Delay is read, because &amp;&amp; short-circuits.
        /// </summary>
        public bool Equals(MenuConfigModel other)
        {
            return this.EqualsInternal(other, true) && this.Delay == other.Delay;
        }

        /// <summary>
        /// Creates a group named groupName and appends it to Groups. Items are read as consecutive
        /// triples of name, id string and short name, and one or two leftover strings are ignored
        /// by the integer division. Each item takes the current index and then advances it, so
        /// consecutive calls keep numbering bits across groups. Example: index 5 with seven strings
        /// creates items at bits 5 and 6 and leaves index at 7.
        /// </summary>
        public Group BuildGroup(string groupName, ref int index, params string[] items)
        {
            var group = new Group(groupName);

            for (var i = 0; i < items.Length / 3; i++)
            {
                new Item(group, items[i * 3], index++, items[i * 3 + 1], items[i * 3 + 2]);
            }

            Groups.Add(group);
            return group;
        }

        public IList<Group> Groups
        {
            get;
            private set;
        }

        /// <summary>
        /// Lists items in group order, then item order; EqualsInternal compares items by position
        /// in this ordering.
        /// </summary>
        public IEnumerable<Item> Items
        {
            get { return Groups.SelectMany(g => g.Items); }
        }
        
        /// <summary>
        /// Packs visibility into one bit per item at its Index; the constructor's 0–63 range keeps
        /// the shift inside the ulong. Example: visible items at indexes 0 and 3 plus a hidden one
        /// at 1 give 1 | 8 = 9. Disabled items still set their bit if visible.
        /// </summary>
        public ulong Mask
        {
            get
            {
                ulong mask = 0;

                foreach (var item in Items.Where(i => i.IsVisible))
                {
                    mask |= (ulong)1 << item.Index;
                }

                return mask;
            }

            set
            {
                // Unpacks the value into per-bit flags and applies each flag to the item whose
                // Index matches that bit. Bits with no matching item are skipped, and if two items
                // share an index only the first one found is updated.
                var data = Bitmask.Parse64(value);
                var items = Items.ToArray();

                for (var i = 0; i < data.Length; i++)
                {
                    var group = items.FirstOrDefault(t => t.Index == i);
                    
                    if (group == null)
                    {
                        continue;
                    }

                    group.IsVisible = data[i];
                }
            }
        }

        /// <summary>
        /// Maps Delay to the position of the first table entry not smaller than it, falling back to
        /// the last position when Delay exceeds every entry. Example: Delay 7 stops at 10, giving
        /// mode 3; Delay 40 runs through the whole loop and gives 6.
        /// </summary>
        public int DelayMode
        {
            get
            {
                var value = 0;

                for (var i = 0; i < delayValues.Length; i++)
                {
                    value = i;

                    if (Delay <= delayValues[i])
                    {
                        break;
                    }
                }

                return value;
            }

            set
            {
                // Writes only when the mode would change, so setting mode 3 again does not round a
                // Delay of 7 up to 10; value must be a table position from 0 to 6.
                if (DelayMode != value)
                {
                    Delay = delayValues[value];
                }
            }
        }

        public int Delay
        {
            get
            {
                return delay;
            }

            set
            {
                // An equal value returns before validation and notification. Otherwise values
                // outside 0–255 throw, and DelayMode is announced too because it is derived from
                // Delay.
                if (delay == value)
                {
                    return;
                }

                if (value < byte.MinValue || value > byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                delay = value;
                DoPropertyChanged("Delay");
                DoPropertyChanged("DelayMode");
            }
        }

        /// <summary>
        /// Combines all item ids by XOR-ing their bytes, so the result does not depend on item
        /// order and two equal ids cancel each other out; assignments to the setter are ignored.
        /// </summary>
        public Guid Id
        {
            get
            {
                var data = new byte[16];

                foreach (var item in Items)
                {
                    var itemBytes = item.Id.ToByteArray();

                    for (var i = 0; i < data.Length; i++)
                    {
                        data[i] ^= itemBytes[i];
                    }
                }

                return new Guid(data);
            }
            
            set { }
        }

        #region Types

        /// <summary>
        /// Named container of items; its IsVisible both summarises and drives the visibility of its
        /// enabled items.
        /// </summary>
        public sealed class Group : BaseViewModel
        {
            /// <summary>
            /// True while the group pushes visibility down to its items, so each item's callback
            /// into VisibleChanged stays quiet and only one notification is raised at the end.
            /// </summary>
            private bool switching;

            public Group(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }

                this.Name = name;
                this.Items = new List<Item>();
            }

            public string Name
            {
                get;
                private set;
            }

            public List<Item> Items
            {
                get;
                private set;
            }

            public bool IsVisible
            {
                // True when at least one enabled item is visible; disabled items are ignored, and
                // a group with no enabled items reads as false.
                get { return this.Items.Where(i => i.IsEnabled).Any(i => i.IsVisible); }

                set
                {
                    this.switching = true;

                    try
                    {
                        // Only enabled items are switched; disabled ones keep their own
                        // visibility.
                        foreach (var item in this.Items.Where(i => i.IsEnabled))
                        {
                            item.IsVisible = value;
                        }
                    }
                    finally
                    {
                        // The flag is cleared before notifying so the final notification is not
                        // suppressed, and the finally block runs even if an item's handler throws.
                        this.switching = false;
                        this.VisibleChanged();
                    }
                }
            }

            /// <summary>
            /// Called by each Item whenever its visibility flips; re-raises the group's IsVisible
            /// unless a group-wide switch is in progress.
            /// </summary>
            public void VisibleChanged()
            {
                if (!this.switching)
                {
                    DoPropertyChanged("IsVisible");
                }
            }
        }

        public sealed class Item : BaseViewModel<Group>
        {
            private bool isVisible;
            private bool isEnabled = true;

            /// <summary>
            /// Validates both names and limits index to 0–63 so it fits one bit of Mask; id must be
            /// a string the Guid constructor accepts. Setting IsVisible to true changes the field
            /// from its false default, so it already notifies and calls the parent supplied by
            /// base(group). The item then appends itself to group.Items.
            /// </summary>
            public Item(Group group, string name, int index, string id, string shortName)
                : base(group)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }

                if (string.IsNullOrEmpty(shortName))
                {
                    throw new ArgumentNullException("shortName");
                }

                if (index < 0 || index > 63)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                this.Name = name;
                this.Index = index;
                this.IsVisible = true;
                this.Id = new Guid(id);
                this.ShortName = shortName;

                group.Items.Add(this);
            }

            public string Name
            {
                get;
                private set;
            }

            public string ShortName
            {
                get;
                private set;
            }

            public int Index
            {
                get;
                private set;
            }
            
            public Guid Id
            {
                get;
                private set;
            }

            public bool IsVisible
            {
                get
                {
                    return isVisible;
                }

                set
                {
                    if (this.isVisible == value)
                    {
                        return;
                    }

                    this.isVisible = value;
                    // Raises this item's change first, then tells the parent group so the group's
                    // aggregated IsVisible refreshes.
                    DoPropertyChanged("IsVisible");
                    Parent.VisibleChanged();
                }
            }

            public bool IsEnabled
            {
                get
                {
                    return isEnabled;
                }

                set
                {
                    if (isEnabled == value)
                    {
                        return;
                    }

                    // Only this item is notified; the group's IsVisible is not re-raised here.
                    isEnabled = value;
                    DoPropertyChanged("IsEnabled");
                }
            }
        }

        #endregion
    }
}
