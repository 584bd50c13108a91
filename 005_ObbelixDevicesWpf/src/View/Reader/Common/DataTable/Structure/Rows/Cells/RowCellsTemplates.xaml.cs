using System.Windows;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells
{
    /// <summary>
    /// Code-behind class for the row cell templates dictionary.
    /// </summary>
    public class BaseCellsTemplates : ResourceDictionary
    {
    }
}
