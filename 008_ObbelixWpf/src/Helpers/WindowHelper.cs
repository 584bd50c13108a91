using System.Windows;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции для окон
/// </summary>
public static class WindowHelper {
	/// <summary>
	/// Отображает окно как диалог над главным окном приложения
	/// </summary>
	/// <param name="window">окно диалога</param>
	/// <returns>true, если диалог подтвержден (DialogResult = true), в остальных случаях false</returns>
	public static bool ShowDialogExt(this Window window) {
		// The main window owns the dialog, as in Dialog<T>.ShowDialog, unless the dialog is the
		// main window itself.
		Window? owner = AppHelper.Window;
		if (owner != null && owner != window) window.Owner = owner;
		return window.ShowDialog() == true;
	}
}
