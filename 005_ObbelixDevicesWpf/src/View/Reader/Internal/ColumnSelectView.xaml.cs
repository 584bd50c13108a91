/*
 * Code-behind for a column selection control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Reader.Internal {
    internal sealed partial class ColumnSelectView: UserControl {
        public ColumnSelectView() {
            InitializeComponent();
        }
    }
}
