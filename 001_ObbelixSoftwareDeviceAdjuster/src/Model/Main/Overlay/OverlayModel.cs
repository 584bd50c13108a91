using System;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.Model.Main.Overlay.Dialogs;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Overlay {
	/// <summary>
	/// Модель наложения, используется для показа модальных окон.
	/// </summary>
	internal sealed class OverlayModel
		: BaseViewModel<WindowModel> {
		public OverlayModel(WindowModel window)
			: base(window) {
			HideCommand = new RelayCommand(
				() => {
					var handlers = Hidden;
					if (handlers != null) handlers();
				},
				() => IsShown
			);
			Settings = new SettingsModel(this);
			AddDeviceDialog = new AddDeviceDialogModel(this);
		}

		/// <summary>
		/// Обращается чтобы сделать одно из наложений видимым.
		/// </summary>
		public void Show() { if ((++shownCounter) == 1) DoIsShowmChanged(); }
		/// <summary>
		/// Обращается чтобы сделать одно из наложений невидимым.
		/// </summary>
		public void Hide() { if ((--shownCounter) < 0) throw new InvalidOperationException("wrong reqursion"); if (shownCounter == 0) DoIsShowmChanged(); }

		/// <summary>
		/// Lets a bool state, such as a dialog's visibility, drive the counter in one call.
		/// </summary>
		public void Shown(bool state) { if (state) Show(); else Hide(); }

		private void DoIsShowmChanged() {
			DoPropertyChanged("IsShown");
			// The command's CanExecute depends on IsShown, so it is refreshed together with it.
			RelayCommandHelper.DoCanExecuteChanged(HideCommand);
		}
		private int shownCounter;
		/// <summary>
		/// Наложение активно.
		/// </summary>
		public bool IsShown => shownCounter > 0;

		/// <summary>
		/// Событие происходит когда наложение нужно закрыть.
		/// </summary>
		public event Action Hidden;
		/// <summary>
		/// Закрыть наложение.
		/// </summary>
		public ICommand HideCommand { get; private set; }

		/// <summary>
		/// Модель настроек программы.
		/// </summary>
		public SettingsModel Settings { get; private set; }
		/// <summary>
		/// Модель диалога добавления нового устройства.
		/// </summary>
		public AddDeviceDialogModel AddDeviceDialog { get; private set; }
	}
}
