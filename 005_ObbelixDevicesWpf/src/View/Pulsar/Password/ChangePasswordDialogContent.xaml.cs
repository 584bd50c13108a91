using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.Password
{
	/// <summary>
	/// Содержимое диалога ChangePasswordDialog; DataContext — сам диалог.
	/// </summary>
	internal sealed partial class ChangePasswordDialogContent : UserControl
	{
		public ChangePasswordDialogContent()
		{
			InitializeComponent();
		}
	}
}
