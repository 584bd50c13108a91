/*
 * Wraps one EPPlus cell range and applies merging, value, font, alignment, wrapping, rotation and
 * borders to it through chained calls, each returning the same wrapper. Header combines several of
 * these into a merged, centered, bold title. The border methods differ in which edges they reach.
 */
using System;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed class ExcelRangeFluent
    {
        private readonly ExcelRange _range;

        public ExcelRangeFluent(ExcelRange range)
        {
            _range = range;
        }

        public ExcelRangeFluent Merge()
        {
            _range.Merge = true;
            return this;
        }
        public ExcelRangeFluent Value(object value)
        {
            _range.Value = value;
            return this;
        }

        public ExcelRangeFluent Bold()
        {
            _range.Style.Font.Bold = true;
            return this;
        }

        public ExcelRangeFluent Size(float size)
        {
            _range.Style.Font.Size = size;
            return this;
        }

        /// <summary>
        /// Both axes are always set together, so the three shortcuts below all center text
        /// vertically and differ only in horizontal placement.
        /// </summary>
        public ExcelRangeFluent SetAlignment(
            ExcelHorizontalAlignment horizontalAlignment,
            ExcelVerticalAlignment verticalAlignment
        )
        {
            var style = _range.Style;
            style.HorizontalAlignment = horizontalAlignment;
            style.VerticalAlignment = verticalAlignment;
            return this;
        }

        public ExcelRangeFluent Center()
            => SetAlignment(ExcelHorizontalAlignment.Center, ExcelVerticalAlignment.Center);

        public ExcelRangeFluent HorizontalRight()
            => SetAlignment(ExcelHorizontalAlignment.Right, ExcelVerticalAlignment.Center);

        public ExcelRangeFluent HorizontalLeft()
            => SetAlignment(ExcelHorizontalAlignment.Left, ExcelVerticalAlignment.Center);

        public ExcelRangeFluent Wrap()
        {
            _range.Style.WrapText = true;
            return this;
        }

        public ExcelRangeFluent Rotate(int angle)
        {
            _range.Style.TextRotation = angle;
            return this;
        }
        
        /// <summary>
        /// Draws only the outer edge of the whole range, unlike FillBorder, which gives every cell
        /// all four sides.
        /// </summary>
        public ExcelRangeFluent BorderAround(ExcelBorderStyle style)
        {
            _range.Style.Border.BorderAround(style);
            return this;
        }

        /// <summary>
        /// Acts on the whole wrapped range, merging it before centering and styling, so a title
        /// spanning several columns needs a multi-cell range; the font size defaults to 14.
        /// </summary>
        public ExcelRangeFluent Header(string text, float size = 14f)
        {
            Merge()
                .Center()
                .Bold()
                .Size(size)
                .Value(text);

            return this;
        }
        
        /// <summary>
        /// Walks each cell and gives its top, bottom, left and right lines the same style,
        /// producing a full grid over the range.
        /// </summary>
        public ExcelRangeFluent FillBorder(ExcelBorderStyle style)
        {
            foreach (var cell in _range)
            {
                var border = cell.Style.Border;
                border.Top.Style = style;
                border.Bottom.Style = style;
                border.Left.Style = style;
                border.Right.Style = style;
            }

            return this;
        }
        
        /// <summary>
        /// Changes only the one side chosen by side. Any value outside the four handled cases
        /// throws ArgumentOutOfRangeException naming ExcelSide, before any border has been changed.
        /// </summary>
        public ExcelRangeFluent SetBorder(ExcelSide side, ExcelBorderStyle style)
        {
            var border = _range.Style.Border;
            switch (side)
            {
                case ExcelSide.Top:
                    border.Top.Style = style;
                    break;
                case ExcelSide.Bottom:
                    border.Bottom.Style = style;
                    break;
                case ExcelSide.Left:
                    border.Left.Style = style;
                    break;
                case ExcelSide.Right:
                    border.Right.Style = style;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ExcelSide");
            }
            return this;
        }
    }
}
