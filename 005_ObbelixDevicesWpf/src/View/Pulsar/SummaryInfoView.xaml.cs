using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar
{
	/// <summary>
	/// Консоль «Общая информация»; DataContext — <see cref="SummaryInfoModel"/>.
	/// </summary>
	public sealed partial class SummaryInfoView : UserControl
	{
		public SummaryInfoView()
		{
			InitializeComponent();
		}
	}
}
