/*
 * Markup-only view with no logic in its code-behind.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel {
	using System.Windows.Controls;


	internal sealed partial class SpecialYearView: UserControl {
		public SpecialYearView() {
			InitializeComponent();
		}
	}
}
