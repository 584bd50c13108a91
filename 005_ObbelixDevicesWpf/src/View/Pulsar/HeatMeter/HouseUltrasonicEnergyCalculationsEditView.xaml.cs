using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeter
{
    /// <summary>
    /// Edit page for the energy-accounting settings (HouseUltrasonicEnergyCalculationsEditViewModel).
    /// </summary>
    public sealed partial class HouseUltrasonicEnergyCalculationsEditView : UserControl
    {
        public HouseUltrasonicEnergyCalculationsEditView()
        {
            InitializeComponent();
        }
    }
}
