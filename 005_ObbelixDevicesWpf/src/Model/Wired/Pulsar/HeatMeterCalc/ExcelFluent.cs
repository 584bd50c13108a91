/*
 * Wraps an EPPlus worksheet so column widths, row heights and print margins can be set in one
 * chained expression. Each method changes the wrapped sheet directly and returns the same instance
 * for the next call.
 */
using OfficeOpenXml;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed class ExcelFluent
    {
        private readonly ExcelWorksheet _ws;
        public ExcelFluent(ExcelWorksheet worksheet)
        {
            _ws = worksheet;
        }
        
        /// <summary>
        /// Both bounds are inclusive, so Columns(2, 4, 10) sets columns 2, 3 and 4 to width 10;
        /// when from exceeds to, nothing changes.
        /// </summary>
        public ExcelFluent Columns(int from, int to, double width)
        {
            for (var i = from; i <= to; i++)
                _ws.Column(i).Width = width;
            return this;
        }
        
        public ExcelFluent Rows(int from, int to, double height)
        {
            for (var i = from; i <= to; i++)
                _ws.Row(i).Height = height;
            return this;
        }
        
        public ExcelFluent SetMargins(decimal top, decimal bottom, decimal left, decimal right)
        {
            _ws.PrinterSettings.TopMargin = top;
            _ws.PrinterSettings.BottomMargin = bottom;
            _ws.PrinterSettings.LeftMargin = left;
            _ws.PrinterSettings.RightMargin = right;
            return this;
        }

        public ExcelFluent SetMargins(decimal margin) => SetMargins(margin, margin, margin, margin);
    }
}
