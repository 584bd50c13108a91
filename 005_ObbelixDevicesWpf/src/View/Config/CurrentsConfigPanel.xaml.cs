using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Config
{
	/// <summary>
	/// Панель настройки параметров; DataContext — <see cref="CurrentsConfigViewModel"/>.
	/// </summary>
	internal sealed partial class CurrentsConfigPanel : UserControl
	{
		public CurrentsConfigPanel()
		{
			InitializeComponent();
		}
	}
}
