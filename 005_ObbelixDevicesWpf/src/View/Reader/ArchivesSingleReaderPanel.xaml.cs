using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Reader
{
	/// <summary>
	/// Панель читателя; DataContext — модель читателя.
	/// </summary>
	internal sealed partial class ArchivesSingleReaderPanel : UserControl
	{
		public ArchivesSingleReaderPanel()
		{
			InitializeComponent();
		}
	}
}
