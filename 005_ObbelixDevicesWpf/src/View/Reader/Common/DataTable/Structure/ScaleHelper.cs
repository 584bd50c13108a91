/*
 * Scales a table column width by 100, so 1.5 gives 150.
 */
namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure
{
    internal static class ScaleHelper
    {
        public static double GetParameterWidth(double tableColumnWidth) => tableColumnWidth * 100;
    }
}
