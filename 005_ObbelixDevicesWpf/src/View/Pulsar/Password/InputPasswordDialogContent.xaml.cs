using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.Password
{
	/// <summary>
	/// Содержимое диалога InputPasswordDialog; DataContext — сам диалог.
	/// </summary>
	internal sealed partial class InputPasswordDialogContent : UserControl
	{
		public InputPasswordDialogContent()
		{
			InitializeComponent();
		}
	}
}
