// Stands in for the tainicom.TreeViewEx control library (not served by any package registry):
// only the members Obbelix.Software.DeviceAdjuster calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace tainicom.TreeViewEx
{
    /// <summary>
    /// Item of <see cref="TreeViewEx"/>: shows whether its data is selected and carries the editing
    /// state the item's views bind to (Enter, Escape or leaving the item ends editing).
    /// </summary>
    public class TreeViewExItem : TreeViewItem
    {
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
            "IsEditing", typeof(bool), typeof(TreeViewExItem), new FrameworkPropertyMetadata(false));

        private TreeViewEx parentTreeView;
        private object dataItem;

        static TreeViewExItem()
        {
            // The tree view's own single selection is kept off: the selected items are those in
            // TreeViewEx.SelectedItems, and only they are highlighted.
            IsSelectedProperty.OverrideMetadata(typeof(TreeViewExItem),
                new FrameworkPropertyMetadata(false, null, (d, value) => false));
        }

        /// <summary>
        /// Whether the item's data is being edited.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// Starts editing and moves the keyboard focus into the first text box of the item's header.
        /// </summary>
        public bool StartEditing()
        {
            IsEditing = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var box = FindTextBox(GetTemplateChild("PART_Header") ?? this);
                if (box == null)
                    return;
                box.Focus();
                box.SelectAll();
            }));
            return true;
        }

        private static TextBox FindTextBox(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var box = child as TextBox ?? FindTextBox(child);
                if (box != null)
                    return box;
            }
            return null;
        }

        /// <summary>
        /// The data item this container shows.
        /// </summary>
        internal object DataItem
        {
            get { return dataItem; }
        }

        internal void Attach(TreeViewEx treeView, object item)
        {
            parentTreeView = treeView;
            dataItem = item;
            UpdateSelection();
        }

        internal void UpdateSelection()
        {
            if (parentTreeView != null && parentTreeView.IsItemSelected(dataItem))
                Background = SystemColors.InactiveSelectionHighlightBrush;
            else
                ClearValue(BackgroundProperty);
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
            ((TreeViewExItem)element).Attach(parentTreeView, item);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && parentTreeView != null)
                parentTreeView.SelectFromClick(this);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsEditing && (e.Key == Key.Enter || e.Key == Key.Escape))
            {
                IsEditing = false;
                Focus();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (IsEditing && !IsKeyboardFocusWithin)
                IsEditing = false;
        }
    }
}
