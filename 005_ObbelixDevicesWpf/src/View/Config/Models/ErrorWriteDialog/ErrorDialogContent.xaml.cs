using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Config.Models.ErrorWriteDialog
{
	/// <summary>
	/// Содержимое диалога ошибок записи; DataContext — <see cref="ErrorDialog"/>.
	/// </summary>
	internal sealed partial class ErrorDialogContent : UserControl
	{
		public ErrorDialogContent()
		{
			InitializeComponent();
		}
	}
}
