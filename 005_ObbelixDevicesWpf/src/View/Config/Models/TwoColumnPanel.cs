/*
 * A WPF panel that lays out its children in rows of two equal columns, each half the panel's
 * width. A child with the attached IsWide set to true takes a whole row to itself and closes any
 * half-filled row before it. Measure and Arrange walk the children with the same row grouping.
 * Arrange uses each child's DesiredSize, so it depends on Measure having run first. Changing
 * IsWide on a child triggers measure and arrange of the panel again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Config.Models
{
    internal sealed class TwoColumnPanel : Panel
    {
        /// <summary>
        /// Attached to children. Its metadata makes the parent panel repeat layout when the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty IsWideProperty =
            DependencyProperty.RegisterAttached("IsWide", typeof(bool), typeof(TwoColumnPanel),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static bool GetIsWide(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsWideProperty);
        }

        public static void SetIsWide(DependencyObject obj, bool value)
        {
            obj.SetValue(IsWideProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With a finite width every narrow item is sized to exactly half, whatever it asks for.
            var isWidthFinite = !Double.IsInfinity(availableSize.Width);
            // An unbounded width leaves both items and wide rows unconstrained.
            var itemMaxWidth = isWidthFinite ? availableSize.Width / 2 : Double.PositiveInfinity;
            var rowMaxWidth = isWidthFinite ? availableSize.Width : Double.PositiveInfinity;

            var desiredWidth = 0.0;
            var desiredHeight = 0.0;

            var rowWidth = 0.0;
            var rowHeight = 0.0;
            var column = 0;

            foreach (UIElement child in InternalChildren)
            {
                var fullRow = GetIsWide(child);

                if (fullRow)
                {
                    // A wide child first closes any pending half-filled row.
                    FlushMeasuredRow(ref desiredWidth, ref desiredHeight, ref rowWidth, ref rowHeight, ref column);
                    child.Measure(new Size(rowMaxWidth, Double.PositiveInfinity));
                    desiredWidth = Math.Max(desiredWidth, child.DesiredSize.Width);
                    desiredHeight += child.DesiredSize.Height;
                }
                else
                {
                    child.Measure(new Size(itemMaxWidth, Double.PositiveInfinity));
                    // With a finite width each narrow item counts as exactly half. With an
                    // infinite width its desired width counts.
                    rowWidth += isWidthFinite ? itemMaxWidth : child.DesiredSize.Width;
                    rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
                    column++;

                    if (column == 2)
                    {
                        FlushMeasuredRow(ref desiredWidth, ref desiredHeight, ref rowWidth, ref rowHeight, ref column);
                    }
                }
            }

            // Closes a trailing row that holds a single item.
            FlushMeasuredRow(ref desiredWidth, ref desiredHeight, ref rowWidth, ref rowHeight, ref column);
            // Example with 400 available: A 150x30 and B 300x50 form a row 50 high, wide C adds
            // 20, and a lone D 100x10 adds 10. The result is 400 by 80.
            return new Size(isWidthFinite ? availableSize.Width : desiredWidth, desiredHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Narrow children get half the final width, whatever width they measured.
            var itemWidth = finalSize.Width / 2;

            var rowChildren = new List<UIElement>(2);
            var rowHeight = 0.0;
            var y = 0.0;

            foreach (UIElement child in InternalChildren)
            {
                var fullRow = GetIsWide(child);

                if (fullRow)
                {
                    // With no pending children this does nothing, and rowHeight is 0, so y does
                    // not move.
                    ArrangeRow(rowChildren, itemWidth, rowHeight, y);

                    y += rowHeight;
                    rowChildren.Clear();
                    rowHeight = 0;

                    // A wide child gets the full width and its own desired height.
                    child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                    y += child.DesiredSize.Height;
                }
                else
                {
                    rowChildren.Add(child);
                    // Both items in a row get the height of the taller one.
                    rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);

                    if (rowChildren.Count == 2)
                    {
                        ArrangeRow(rowChildren, itemWidth, rowHeight, y);

                        y += rowHeight;
                        rowChildren.Clear();
                        rowHeight = 0;
                    }
                }
            }

            // A trailing lone item takes only the left column.
            ArrangeRow(rowChildren, itemWidth, rowHeight, y);
            return finalSize;
        }

        /// <summary>
        /// Adds a finished row to the totals and resets the row counters. It does nothing for an
        /// empty row, so consecutive wide children or an empty panel add nothing.
        /// </summary>
        private static void FlushMeasuredRow(ref double desiredWidth, ref double desiredHeight, ref double rowWidth, ref double rowHeight, ref int column)
        {
            if (column == 0)
                return;

            desiredWidth = Math.Max(desiredWidth, rowWidth);
            desiredHeight = desiredHeight + rowHeight;

            rowWidth = 0;
            rowHeight = 0;
            column = 0;
        }

        private static void ArrangeRow(IList<UIElement> rowChildren, double columnWidth, double rowHeight, double y)
        {
            for (int column = 0; column < rowChildren.Count; column++)
            {
                // Column 0 starts at x 0 and column 1 at one column width.
                var x = column * columnWidth;
                rowChildren[column].Arrange(new Rect(x, y, columnWidth, rowHeight));
            }
        }
    }
}
