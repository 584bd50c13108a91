/*
 * A WPF user control whose Model property is only a typed view of its DataContext, so assigning a
 * model binds the view to it.
 */
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter
{
	/// <summary>
	/// Векторная диаграмма (модель — <see cref="VectorDiagramModel"/>).
	/// </summary>
	public sealed partial class VectorDiagramView : UserControl
	{
		public VectorDiagramView()
		{
			InitializeComponent();
		}

		public VectorDiagramModel Model
		{
			get { return DataContext as VectorDiagramModel; }
			set { DataContext = value; }
		}
	}
}
