/*
 * Base view model for a table cell that keeps its column and a highlight brush and width, raising
 * change notifications through Set.
 */
using System.Windows.Media;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells
{
    internal abstract class BaseCell<T> : BaseViewModel where T : BaseColumn
    {
        /// <summary>
        /// A null column throws, so Column is never null.
        /// </summary>
        public BaseCell(T column)
        {
            if (column == null) throw new System.ArgumentNullException(nameof(column));

            Column = column;
        }

        public T Column { get; }

        /// <summary>
        /// Starts transparent, so an unfilled cell shows no highlight.
        /// </summary>
        private Brush highlightColor = System.Windows.Media.Brushes.Transparent;

        public Brush HighlightColor
        {
            get => highlightColor;
            set => Set(ref highlightColor, value);
        }

        private double highlightWidth;

        /// <summary>
        /// Accepts only 0 to 1 inclusive; anything else throws ArgumentOutOfRangeException before
        /// the field changes.
        /// </summary>
        public double HighlightWidth
        {
            get => highlightWidth;
            set
            {
                if (value < 0d || value > 1d) 
                    throw new System.ArgumentOutOfRangeException(nameof(value));

                Set(ref highlightWidth, value);
            }
        }
    }
}
