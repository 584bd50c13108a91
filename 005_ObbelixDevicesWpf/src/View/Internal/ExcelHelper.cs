using OfficeOpenXml.Style;
using OfficeOpenXml;
using System.Drawing;
using ExcelPackage = OfficeOpenXml.ExcelPackage;

namespace Obbelix.Devices.Wpf.View.Internal
{
    /// <summary>
    /// EPPlus styling helper for spreadsheet export.
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// Centres text and draws a border around the whole range; fill and font colour are applied
        /// only when given.
        /// </summary>
        public static void SetCellStyle(ExcelRange range, ExcelBorderStyle border = ExcelBorderStyle.Thin, Color? background = null, Color? foreground = null)
        {
            range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            range.Style.Border.BorderAround(border);

            if (background != null)
            {
                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(background.Value);
            }

            if (foreground != null)
            {
                range.Style.Font.Color.SetColor(foreground.Value);
            }
        }
    }
}
