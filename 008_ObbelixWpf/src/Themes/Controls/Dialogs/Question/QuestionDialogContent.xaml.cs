/*
 * Once the answers list loads, moves keyboard focus to the answer button whose index is stored in
 * the dialog's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obbelix.Wpf.Themes.Controls.Dialogs.Question
{
    internal sealed partial class QuestionDialogContent : UserControl
    {
        public QuestionDialogContent() { InitializeComponent(); }

        private void AnswersContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Tag must hold a boxed int, or this cast throws.
            var selectedIndex = (int)dialog.Tag;
            var itemsControl = (ItemsControl)sender;
            var contentPresenter = (ContentPresenter)itemsControl.ItemContainerGenerator.ContainerFromIndex(selectedIndex);
            // Assumes the item template's root is a Grid whose first child is the Button.
            var grid = (Grid)VisualTreeHelper.GetChild(contentPresenter, 0);
            var button = (Button)VisualTreeHelper.GetChild(grid, 0);

            button.Focus();
        }
    }
}
