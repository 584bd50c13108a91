using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.PasswordDialog
{
    /// <summary>
    /// Содержимое диалога PasswordDialog; DataContext — сам диалог.
    /// </summary>
    internal sealed partial class PasswordDialogContent : UserControl
    {
        public PasswordDialogContent()
        {
            InitializeComponent();
        }
    }
}
