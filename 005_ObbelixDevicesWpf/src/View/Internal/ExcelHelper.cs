/*
 * Extension method that gives an EPPlus cell range a shared look: centred text, an outline border
 * and optional fill and font colours.
 */
using OfficeOpenXml.Style;
using OfficeOpenXml;
using System.Drawing;
using ExcelPackage = OfficeOpenXml.ExcelPackage;

namespace Obbelix.Devices.Wpf.View.Internal
{
    public static class ExcelHelper
    {
        /// <summary>
        /// BorderAround outlines the range as a whole, not each inner cell; the fill pattern is set
        /// to Solid first because EPPlus needs a fill pattern before a background colour can be
        /// set.
        /// </summary>
        public static void SetCellStyle(this ExcelRange range, ExcelBorderStyle border = ExcelBorderStyle.Thin, Color? backcolor = null, Color? color = null)
        {
            range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            range.Style.Border.BorderAround(border);

            if (backcolor != null)
            {
                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(backcolor.Value);
            }

            if (color != null)
            {
                range.Style.Font.Color.SetColor(color.Value);
            }
        }
    }
}
