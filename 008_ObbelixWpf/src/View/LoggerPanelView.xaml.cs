using System.Windows.Controls;

namespace Obbelix.Wpf.View
{
    /// <summary>
    /// The log list of <see cref="Obbelix.Wpf.Model.Tools.LoggerPanelTool"/>; DataContext is a <see cref="LoggerPanelModel"/>.
    /// </summary>
    public sealed partial class LoggerPanelView : UserControl
    {
        public LoggerPanelView()
        {
            InitializeComponent();
        }
    }
}
