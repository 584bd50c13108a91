using System.Windows;
using System.Windows.Input;

namespace Obbelix.Wpf.Themes.Controls.Dialogs.Base
{
    /// <summary>
    /// The window every <see cref="Dialog{T}"/> shows itself in (DialogBase.xaml).
    /// </summary>
    public sealed partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
