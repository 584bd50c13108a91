// Stands in for the tainicom.TreeViewEx control library (not served by any package registry):
// only the members Obbelix.Software.DeviceAdjuster calls.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace tainicom.TreeViewEx
{
    /// <summary>
    /// Tree view with several selected items: a click selects one item, Ctrl+click adds or removes
    /// it; Delete asks the selected data to remove itself, F2 starts editing the focused item.
    /// </summary>
    public class TreeViewEx : TreeView
    {
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(TreeViewEx), new PropertyMetadata(null, OnSelectedItemsChanged));

        /// <summary>
        /// The selected data items; the list is filled by the control and may be changed by its owner.
        /// </summary>
        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (TreeViewEx)d;
            if (e.OldValue is INotifyCollectionChanged oldList)
                oldList.CollectionChanged -= view.SelectedItemsCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newList)
                newList.CollectionChanged += view.SelectedItemsCollectionChanged;
            view.UpdateSelection(view);
        }

        private void SelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelection(this);
        }

        private void UpdateSelection(ItemsControl owner)
        {
            foreach (object item in owner.Items)
            {
                if (owner.ItemContainerGenerator.ContainerFromItem(item) is TreeViewExItem container)
                {
                    container.UpdateSelection();
                    UpdateSelection(container);
                }
            }
        }

        internal bool IsItemSelected(object item)
        {
            return SelectedItems != null && SelectedItems.Contains(item);
        }

        internal void SelectFromClick(TreeViewExItem container)
        {
            var list = SelectedItems;
            if (list == null)
                return;
            var item = container.DataItem;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (list.Contains(item))
                    list.Remove(item);
                else
                    list.Add(item);
            }
            else if (list.Count != 1 || !list.Contains(item))
            {
                list.Clear();
                list.Add(item);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewExItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewExItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((TreeViewExItem)element).Attach(this, item);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    if (SelectedItems != null)
                        foreach (var data in SelectedItems.OfType<IRemoveableDataContext>().ToArray())
                            data.RemoveRequest();
                    e.Handled = true;
                    return;

                case Key.F2:
                    var element = e.OriginalSource as DependencyObject;
                    while (element != null && !(element is TreeViewExItem))
                        element = VisualTreeHelper.GetParent(element);
                    if (element != null)
                        ((TreeViewExItem)element).StartEditing();
                    e.Handled = true;
                    return;
            }
            base.OnKeyDown(e);
        }
    }
}
