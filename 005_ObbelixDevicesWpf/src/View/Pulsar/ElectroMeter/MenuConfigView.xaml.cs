using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Helpers;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter
{
	/// <summary>
	/// Interaction logic for MenuConfigView.xaml
	/// </summary>
	public sealed partial class MenuConfigView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MenuConfigView"/> class.
		/// </summary>
		public MenuConfigView()
		{
			this.InitializeComponent();
		}

		#region -- Private Properties --

		/// <summary>
		/// Gets the data model.
		/// </summary>
		/// <value>The model.</value>
		private MenuConfigModel Model
		{
			get
			{
				// Valid only while the DataContext is a MenuConfigModel; any other value makes the
				// cast throw.
				return (MenuConfigModel)this.DataContext;
			}
		}

		#endregion

		#region ++ Public Properties ++

		/// <summary>
		/// Gets or sets the read command.
		/// </summary>
		/// <value>The read command.</value>
		public ICommand ReadCommand
		{
			get
			{
				return this.readButton.Command;
			}
			set
			{
				this.readButton.Command = value;
			}
		}

		/// <summary>
		/// Gets or sets the write command.
		/// </summary>
		/// <value>The write command.</value>
		public ICommand WriteCommand
		{
			get
			{
				return this.writeButton.Command;
			}
			set
			{
				this.writeButton.Command = value;
			}
		}

		#endregion -- Public Properties --

		#region -- Client Event Handlers --

		/// <summary>
		/// Handles the Click event of the openButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		void OpenButtonClick(object sender, RoutedEventArgs e)
		{
			string filePath = AppHelper.ShowOpenFileDialog(FILE_FILTER);
			if (filePath == null)
			{
				return;
			}

			MenuData data = new MenuData();
			// A null result means the file could not be read or parsed; the model is left
			// untouched.
			if (XmlStorage.LoadFromXmlFile(data, filePath) == null)
			{
				AppHelper.ShowMessage("Не удалось открыть файл режимов индикации!", true);
				return;
			}

			// The file must carry the same Id as the model, so a menu layout saved from another
			// device type is rejected before anything is copied.
			if (data.Id != this.Model.Id)
			{
				AppHelper.ShowMessage("Файл содержит не подходящую данному устройству структуру режимов индикации!", true);
				return;
			}

			// The model is changed only after both the load and the Id check pass.
			MenuDataHelper.Assign(this.Model, data);
		}

		/// <summary>
		/// Handles the Click event of the saveButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		void SaveButtonClick(object sender, RoutedEventArgs e)
		{
			string filePath = AppHelper.ShowSaveFileDialog(FILE_FILTER, null);
			if (filePath == null)
			{
				return;
			}

			MenuData data = new MenuData();
			// The model is copied into a separate MenuData so the file holds only the menu
			// settings, including the Id checked on load.
			MenuDataHelper.Assign(data, this.Model);
			if (!XmlStorage.SaveToXmlFile(data, filePath))
			{
				AppHelper.ShowMessage("Не удалось сохранить файл режимов индикации!", true);
			}
		}

		/// <summary>
		/// Handles the PreviewMouseWheel event of the HandlePreviewMouseWheel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
		void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Marking the preview handled stops the ListBox from scrolling itself; the check keeps
			// a wheel event already handled elsewhere from being forwarded twice.
			if (!e.Handled)
			{
				e.Handled = true;
				// A fresh MouseWheel event is raised on the parent so an outer ScrollViewer
				// scrolls the page; the ListBox would otherwise swallow the wheel once its own
				// scrolling is exhausted.
				MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
				eventArg.RoutedEvent = MouseWheelEvent;
				eventArg.Source = sender;
				UIElement parent = ((Control)sender).Parent as UIElement;
				// Parent is taken as a UIElement; if the ListBox had no parent or a non-UIElement
				// one, this would throw.
				parent.RaiseEvent(eventArg);
			}
		}

		#endregion

		#region ++ Private Constants ++

		/// <summary>
		/// Filter for XML files.
		/// </summary>
		private const string FILE_FILTER = "XML файл режимов индикации (*.tvh.em.ms.xml)|*.tvh.em.ms.xml";

		#endregion
	}
}
