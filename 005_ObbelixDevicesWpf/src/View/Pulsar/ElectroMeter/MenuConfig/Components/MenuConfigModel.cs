/*
 * Holds one display-menu configuration as groups of items, each item owning one bit of a 64-bit
 * visibility mask. Mask packs and unpacks visibility, Id derives a structure fingerprint from the
 * item GUIDs, and the equality methods compare item lists in order. BuildGroup appends groups
 * built from flat string triples, while Assign rebuilds the model as a copy of another one; the
 * page view model uses Assign to copy the primary device's configurations to other devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components
{
    public sealed class MenuConfigModel : BaseViewModel, IMenuData, IAssignable<MenuConfigModel>, IEquatable<MenuConfigModel>
    {
        #region Поля

        public const string MANUAL_SWITCH_CONFIG_NAME = "Переключение по кнопке";
        public const string AUTO_SWITCH_CONFIG_NAME = "Автоматическое переключение";
        public const string SINGLE_CONFIG_NAME = "Общая конфигурация";

        #endregion Поля

        #region Конструкторы

        public MenuConfigModel(string name = SINGLE_CONFIG_NAME)
        {
            Groups = new List<MenuGroup>();
            Name = name;
        }
        
        #endregion Конструкторы

        #region Свойства

        public string Name { get; }

        public IList<MenuGroup> Groups { get; private set; }

        /// <summary>
        /// Recomputed on every call, so the mask, Id and equality code always see the current
        /// groups in group order.
        /// </summary>
        public IEnumerable<MenuItem> Items => Groups.SelectMany(g => g.Items);

        #endregion Свойства

        #region Методы

        public ulong Mask
        {
            get
            {
                // Sets bit Index for every visible item: visible items with indexes 0 and 3 give
                // 0b1001, which is 9.
                ulong mask = 0UL;
                foreach (var item in Items.Where(i => i.IsVisible))
                {
                    mask |= (1UL << item.Index);
                }

                return mask;
            }
            set
            {
                // Each parsed bit position is matched to the item with that Index; positions with
                // no item are skipped.
                bool[] mask = Bitmask.Parse64(value);
                var items = Items.ToArray();
                for (int i = 0; i < mask.Length; i++)
                {
                    var item = items.FirstOrDefault(t => t.Index == i);
                    if (item != null)
                        item.IsVisible = mask[i];
                }
            }
        }

        public Guid Id
        {
            get
            {
                // XOR of every item's GUID bytes, so item order does not change the result; the
                // import code compares it to check that a file describes the same set of items.
                byte[] sum = new byte[16];
                foreach (var item in Items)
                {
                    byte[] bytes = item.Id.ToByteArray();
                    for (int i = 0; i < sum.Length; i++)
                    {
                        sum[i] ^= bytes[i];
                    }
                }
                
                return new Guid(sum);
            }

            set
            {
            }
        }

        public void Assign(MenuConfigModel source)
        {
            // The group list is rebuilt rather than updated; the MenuItem constructor adds each
            // new item to its group, so no explicit add is needed, and Name keeps this model's
            // value.
            Groups.Clear();

            foreach (var group in source.Groups)
            {
                var g = new MenuGroup(group.Name);

                foreach (var item in group.Items)
                {
                    var it = new MenuItem(g, item.Name, item.Index, item.Id.ToString(), item.ShortName, item.IsRequired)
                    {
                        IsEnabled = item.IsEnabled,
                        IsVisible = item.IsVisible
                    };
                }

                Groups.Add(g);
            }
        }

        /// <summary>
        /// Items are compared position by position, so the same items in another order are unequal;
        /// compareStates adds the IsVisible check.
        /// </summary>
        private bool EqualsInternal(MenuConfigModel other, bool compareStates)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            var thisItems = Items.ToArray();
            var otherItems = other.Items.ToArray();

            if (thisItems.Length != otherItems.Length)
                return false;

            for (int i = 0; i < thisItems.Length; i++)
            {
                var thisItem = thisItems[i];
                var otherItem = otherItems[i];

                if (thisItem.Id != otherItem.Id)
                    return false;

                if (compareStates && thisItem.IsVisible != otherItem.IsVisible)
                    return false;
            }

            return true;
        }

        public bool EqualsModel(MenuConfigModel other) => EqualsInternal(other, false);

        public bool Equals(MenuConfigModel other) => EqualsInternal(other, true);

        /// <summary>
        /// items holds name, id and shortName triples, and one or two leftover strings are ignored;
        /// index is shared by ref, so with index 5 and two triples the items get 5 and 6 and the
        /// caller's index becomes 7.
        /// </summary>
        public MenuGroup BuildGroup(string groupName, ref int index, params string[] items)
        {
            var group = new MenuGroup(groupName);

            for (int i = 0; i < items.Length / 3; i++)
            {
                new MenuItem(group, items[i * 3], index++, items[i * 3 + 1], items[i * 3 + 2]);
            }

            Groups.Add(group);
            return group;
        }

        #endregion Методы
    }
}
