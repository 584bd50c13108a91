namespace Obbelix.Software.DeviceAdjuster
{
    /// <summary>
    /// Главное окно программы; его данные - <see cref="Model.Main.WindowModel"/>.
    /// </summary>
    internal sealed partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
