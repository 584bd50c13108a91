/*
 * Code-behind for a user control with no logic of its own; its constructor only builds the content
 * declared in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeter
{
    /// <summary>
    /// Логика взаимодействия для HouseUltrasonicEnergyCalculationsInfoView.xaml
    /// </summary>
    sealed partial class HouseUltrasonicEnergyCalculationsInfoView : UserControl
    {
        public HouseUltrasonicEnergyCalculationsInfoView()
        {
            InitializeComponent();
        }
    }
}
