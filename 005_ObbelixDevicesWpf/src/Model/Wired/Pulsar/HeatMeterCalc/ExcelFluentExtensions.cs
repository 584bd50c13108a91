using OfficeOpenXml;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Entry points of the chainable Excel wrappers used by the database report.
    /// </summary>
    public static class ExcelFluentExtensions
    {
        public static ExcelFluent Fluent(this ExcelWorksheet worksheet) => new ExcelFluent(worksheet);

        public static ExcelRangeFluent Fluent(this ExcelRange range) => new ExcelRangeFluent(range);
    }
}
