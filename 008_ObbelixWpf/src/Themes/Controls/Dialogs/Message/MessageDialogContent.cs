using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Wpf.Themes.Controls.Dialogs.Message
{
    /// <summary>
    /// The layout of <see cref="MessageDialog"/> (MessageDialog.xaml): sign, message and answer buttons.
    /// </summary>
    internal sealed partial class MessageDialogContent : UserControl
    {
        public MessageDialogContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focuses the button of the dialog's FocusedButton once the buttons exist.
        /// </summary>
        private void AnswersContainer_Loaded(object sender, RoutedEventArgs e)
        {
            var dialog = (MessageDialog)DataContext;
            var button = ((DependencyObject)sender).GetChilds<Button>()
                                                   .FirstOrDefault(b => Equals(b.DataContext, dialog.FocusedButton));
            button?.Focus();
        }
    }
}
