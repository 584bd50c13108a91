/*
 * Header column for a parameter group whose width is tied to its children. Its minimum is the sum
 * of the children's minimums. A drag on the group is shared among its visible children, while a
 * change coming from a child is added to this group and to every ancestor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns {
    internal class GroupColumn : BaseColumn {
        /// <summary>
        /// Starts at the 15 placeholder width that BaseColumn discounts when a child first grows
        /// the group.
        /// </summary>
        public GroupColumn(ParamGroupInfo paramGroupInfo, GroupColumn parentGroup = null) : base(COLUMN_MIN_WIDTH, parentGroup) {
            if (paramGroupInfo == null) { throw new ArgumentNullException("paramGroupInfo"); }

            ParamGroupInfo = paramGroupInfo;
        }

        public ParamGroupInfo ParamGroupInfo { get; }
        public ObservableCollection<BaseColumn> ChildColumns { get; } = new ObservableCollection<BaseColumn>();

        public override double MinimalWidth {
            get {
                return ChildColumns.Sum(child => child.MinimalWidth);
            }
        }

        /// <summary>
        /// Adds a child's delta to this group and its ancestors without touching sibling columns.
        /// </summary>
        public void HandleDragChildren(double change) {
            ActualWidth += change;

            ParentGroup?.HandleDragChildren(change);
        }

        public override void HandleDragParent(double change) {
            // The width is measured before and after, so children share only the change left after
            // clamping.
            double widthBefore = ActualWidth;
            base.HandleDragParent(change);

            ResizeChildren(ActualWidth - widthBefore);
        }

        public override void Drag(double change) {
            double widthBefore = ActualWidth;
            base.Drag(change);

            ResizeChildren(ActualWidth - widthBefore);
        }

        private void ResizeChildren(double change) {
            // When shrinking, children already at their minimum are skipped; -30 over three
            // children gives -10 each, and each child may clamp further; an empty list leaves the
            // loop doing nothing.
            var visibleChildren = ChildColumns.Where(child => child.IsVisible).ToList();
            if (change < 0) { visibleChildren = visibleChildren.Where(child => child.ActualWidth > child.MinimalWidth).ToList(); }
            double widthDelta = change / visibleChildren.Count;
            foreach (BaseColumn columnChild in visibleChildren) {
                columnChild.HandleDragParent(widthDelta);
            }
        }

        /// <summary>
        /// Setting IsVisible here also runs the BaseColumn setter, which notifies the parent; the
        /// width is then set through Set so the change is announced.
        /// </summary>
        public void UpdateVisibility() {
            IsVisible = ChildColumns.Any(child => child.IsVisible);
            if (IsVisible) {
                double newWidth = ChildColumns.Where(child => child.IsVisible).Sum(child => child.ActualWidth);
                Set(ref _actualWidth, newWidth);
            }

            ParentGroup?.UpdateVisibility();
        }
    }
}
