/*
 * Width model for a header column that may sit inside a GroupColumn. Setting the default width
 * pushes the difference up the parent chain, so a group's default width becomes the sum of its
 * children's, and it resets the actual width to that default. Dragging or showing or hiding a
 * column changes its actual width and passes the delta up through HandleDragChildren.
 * HandleDragParent is the downward path a group uses to resize its children, clamped at
 * MinimalWidth.
 */
using System;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns {
    internal class BaseColumn : BaseViewModel {
        public const double COLUMN_MIN_WIDTH = 15;
        public BaseColumn(double width, GroupColumn parentGroup = null) {
            // MinimalWidth is virtual, so a subclass override answers here; a group has no
            // children yet, so its minimum sums to 0 and its 15 passes.
            if (width < MinimalWidth) { throw new ArgumentOutOfRangeException("width", "Минимальная ширина элемента равна " + MinimalWidth.ToString()); }

            ParentGroup = parentGroup;
            DefaultWidth = width;
        }

        public GroupColumn ParentGroup { get; }

        private double defaultWidth;
        /// <summary>
        /// Read and written only on a parent, to mark that its 15 starting width has already been
        /// discounted.
        /// </summary>
        private bool placeholderDropped;
        public double DefaultWidth {
            get { return defaultWidth; }
            protected set {
                // The field starts at 0, so the first set passes the whole width up: a new column
                // of 80 gives a delta of 80.
                double widthDelta = value - defaultWidth;
                defaultWidth = value;

                if (ParentGroup != null) {
                    // A group starts at the 15 minimum; the first growth it receives drops that
                    // placeholder once so it is not counted, e.g. a child of 80 gives the group 80,
                    // not 95.
                    BaseColumn parent = ParentGroup;
                    if (!parent.placeholderDropped) {
                        parent.placeholderDropped = true;
                        if (parent.DefaultWidth == COLUMN_MIN_WIDTH) {
                            widthDelta -= COLUMN_MIN_WIDTH;
                        }
                    }
                    // Assigning the parent's DefaultWidth runs this same setter on it, so every
                    // ancestor grows by the delta.
                    ParentGroup.DefaultWidth += widthDelta;
                }

                // Written to the field directly, so no change notification is raised for the
                // actual width.
                _actualWidth = defaultWidth;
            }
        }

        protected double _actualWidth;
        public virtual double ActualWidth {
            get { return _actualWidth; }
            set {
                if (value < 0) { value = 0; }
                Set(ref _actualWidth, value);
            }
        }

        public virtual double MinimalWidth { get { return COLUMN_MIN_WIDTH; } }

        private bool isVisible;
        public bool IsVisible {
            get { return isVisible; }
            set {
                Set(ref isVisible, value);

                double change = isVisible ? ActualWidth * -1 : ActualWidth;
                ParentGroup?.HandleDragChildren(change);
                // The group then recomputes its visibility and, when visible, its width from its
                // visible children, and repeats this up the chain.
                ParentGroup?.UpdateVisibility();
            }
        }

        /// <summary>
        /// Applies a width change that a parent group hands down, clamped at MinimalWidth; the
        /// parent is not told again because it is the caller.
        /// </summary>
        public virtual void HandleDragParent(double change) {
            double newWidth = _actualWidth + change;
            if (newWidth < MinimalWidth) { newWidth = MinimalWidth; }
            ActualWidth = newWidth;
        }

        public virtual void Drag(double change) {
            // Shrinking at the minimum is ignored, and a larger shrink is cut: width 20, minimum
            // 15, change -10 becomes -5, leaving 15 and passing -5 up.
            if (change < 0 && ActualWidth <= MinimalWidth) { return; }
            if (change < 0 && ActualWidth + change < MinimalWidth) { change = MinimalWidth - ActualWidth; }
            ActualWidth = ActualWidth + change;

            ParentGroup?.HandleDragChildren(change);
        }
    }
}
