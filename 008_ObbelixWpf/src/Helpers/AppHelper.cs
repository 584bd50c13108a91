using System;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Obbelix.Helpers;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции для работы с глобальным состоянием приложения
/// </summary>
public static class AppHelper {
	/// <summary>
	/// Токен для режима конструктора
	/// </summary>
	private static DependencyObject? designTimeToken;
	#region Application
	/// <summary>
	/// Becomes true the first time Current is read while an Application exists, and never goes back
	/// to false in this class.
	/// </summary>
	internal static bool IsCreated { get; private set; }
	/// <summary>
	/// Текущее приложение
	/// </summary>
	public static Application? Current {
		get {
			// Read through Current rather than Application.Current so that IsCreated is recorded
			// as a side effect.
			Application? app = Application.Current;
			if (app is not null) IsCreated = true;
			return app;
		}
	}
	/// <summary>
	/// Главное окно приложения
	/// </summary>
	public static Window? Window => Current?.MainWindow;
	/// <summary>
	/// Название приложения
	/// </summary>
	public static string Name => Window?.Title ?? string.Empty;
	/// <summary>
	/// Активное окно приложения
	/// </summary>
	public static Window? ActiveWindow => Current?.Windows
				.OfType<Window>().Reverse()
				.FirstOrDefault(w => w.IsActive);
	/// <summary>
	/// Диспетчер приложения
	/// </summary>
	public static System.Windows.Threading.Dispatcher? Dispatcher => Current?.Dispatcher;
	/// <summary>
	/// Обработать очередь высокоприоритетных действий в цикле сообщений
	/// </summary>
	public static void DoEvents() {
		// With no application there is no dispatcher to pump, so the call does nothing.
		var disp = Dispatcher;
		if (disp == null) return;
		var frame = new System.Windows.Threading.DispatcherFrame();
		// The callback only ends the nested frame. Because it is queued at Background priority,
		// every pending item of higher priority runs first.
		Action<object?> cb = (dummy) => frame.Continue = false;
		disp.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, cb, frame);
		// Blocks here in a nested message loop until the queued callback sets Continue to false.
		System.Windows.Threading.Dispatcher.PushFrame(frame);
	}
	/// <summary>
	/// Выполнить действие асинхронно
	/// </summary>
	/// <param name="action">действие</param>
	/// <param name="gui">true - выполнить в потоке интерфейса, false - в пуле потоков</param>
	/// <returns>задача выполнения действия</returns>
	public static Task AsyncCall(Action action, bool gui = true) =>
		// The interface calls are queued to the dispatcher, so they run in the order they were
		// made (e.g. a job's removal from a list after its addition).
		gui ? Caller.GuiAsync(action) : Caller.Async(action);
	/// <summary>
	/// Выполнить действие в потоке интерфейса и дождаться его завершения
	/// </summary>
	/// <param name="action">действие</param>
	public static void InvokeCall(Action action) => Caller.Gui(action);
	/// <summary>
	/// Повторять проверку в потоке интерфейса, пока она не вернет true
	/// </summary>
	/// <param name="check">проверка</param>
	/// <returns>задача повторения проверки</returns>
	public static Task PoolCall(Func<bool> check) =>
		// The pause between tries lets the dispatcher do its layout work (e.g. create item
		// containers) before the next try.
		Caller.AsyncPool(check, true, POOL_CALL_DELAY);
	/// <summary>
	/// Пауза между повторами PoolCall, мс
	/// </summary>
	private const int POOL_CALL_DELAY = 50;
	/// <summary>
	/// Обработать все, что нужно, и перерисовать окно
	/// </summary>
	public static void WaitRender() {
		var disp = Dispatcher;
		if (disp == null) return;
		// An empty action at Render priority returns only after the pending layout and render work
		// of higher or equal priority has run.
		disp.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
	}
	/// <summary>
	/// Отображает окно с сообщением
	/// </summary>
	/// <param name="message">сообщение</param>
	/// <param name="error">определяет тип сообщения: true - ошибка, false - информация</param>
	public static void ShowMessage(string message, bool error = true) {
		// The application name, which is the main window title or an empty string, is used as the
		// caption.
		MessageBox.Show(message, Name, MessageBoxButton.OK,
			error ? MessageBoxImage.Error : MessageBoxImage.Information);
	}
	/// <summary>
	/// Отображает окно с вопросом
	/// </summary>
	/// <param name="query">текст вопроса</param>
	/// <returns>true, если нажата кнопка "Да", в остальных случаях false</returns>
	public static bool ShowQuery(string query) => 
		MessageBox.Show(query, Name, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes;
	/// <summary>
	/// Отображает диалог открытия файла
	/// </summary>
	/// <param name="filter">фильтр сохранения файлов</param>
	/// <returns>возвращает полный путь, если файл выбран, в остальных случаях null</returns>
	public static string? ShowOpenFileDialog(string? filter = null) {
		// A null filter becomes an empty string, so every file type is shown.
		var dlg = new Microsoft.Win32.OpenFileDialog { Filter = filter ?? string.Empty };
		bool? result = dlg.ShowDialog();
		return result == true ? dlg.FileName : null;
	}
	/// <summary>
	/// Отображает диалог открытия файла
	/// </summary>
	/// <param name="filterIndex">выбранный индекс элемента фильтра сохранения файлов</param>
	/// <param name="filter">фильтр сохранения файлов</param>
	/// <returns>возвращает полный путь, если файл выбран, в остальных случаях null</returns>
	public static string? ShowOpenFileDialog(out int filterIndex, string? filter = null) {
		var dlg = new Microsoft.Win32.OpenFileDialog { Filter = filter ?? string.Empty };
		// Stays 0 when the dialog is cancelled. When a file is chosen it holds the dialog's
		// FilterIndex, which counts from 1.
		filterIndex = 0;
		bool? result = dlg.ShowDialog();
		if (result == true) {
			// FilterIndex counts from 1: with the filter "Text|*.txt|All|*.*", choosing All gives
			// 2.
			filterIndex = dlg.FilterIndex;
			return dlg.FileName;
		} else {
			return null;
		}
	}
	/// <summary>
	/// Отображает диалог открытия файлов
	/// </summary>
	/// <param name="filter">фильтр сохранения файлов</param>
	/// <returns>возвращает список полных путей, если файлы выбраны, в остальных случаях null</returns>
	public static string[]? ShowOpenFilesDialog(string? filter = null) {
		var dlg = new Microsoft.Win32.OpenFileDialog {
			Filter = filter ?? string.Empty,
			Multiselect = true
		};
		bool? result = dlg.ShowDialog();
		// Every selected path is returned. A cancelled dialog gives null, never an empty array.
		return result == true ? dlg.FileNames : null;
	}
	/// <summary>
	/// Отображает диалог сохранения файла
	/// </summary>
	/// <param name="filter">фильтр сохранения файлов</param>
	/// <param name="fileName">имя файла</param>
	/// <returns>возвращает полный путь, если файл выбран, в остальных случаях null</returns>
	public static string? ShowSaveFileDialog(string? filter = null, string? fileName = null) {
		// A null fileName leaves the dialog without a suggested name.
		var dlg = new Microsoft.Win32.SaveFileDialog {
			Filter = filter ?? string.Empty,
			FileName = fileName,
		};
		bool? result = dlg.ShowDialog();
		return result == true ? dlg.FileName : null;
	}
	/// <summary>
	/// Отображает диалог сохранения файла
	/// </summary>
	/// <param name="filterIndex">выбранный индекс элемента фильтра сохранения файлов</param>
	/// <param name="filter">фильтр сохранения файлов</param>
	/// <param name="fileName">имя файла</param>
	/// <returns>возвращает полный путь, если файл выбран, в остальных случаях null</returns>
	public static string? ShowSaveFileDialog(out int filterIndex, string? filter = null, string? fileName = null) {
		var dlg = new Microsoft.Win32.SaveFileDialog {
			Filter = filter ?? string.Empty,
			FileName = fileName,
		};
		// Stays 0 when the dialog is cancelled. When a path is chosen it holds the FilterIndex of
		// the chosen filter, counting from 1.
		filterIndex = 0;
		bool? result = dlg.ShowDialog();
		if (result == true) {
			filterIndex = dlg.FilterIndex;
			return dlg.FileName;
		} else {
			return null;
		}
	}
	/// <summary>
	/// Отображает диалог открытия папки
	/// </summary>
	/// <returns>возвращает полный путь, если папка выбрана, в остальных случаях null</returns>
	public static string? ShowDirectoryDialog() {
		// The Windows Forms dialog is IDisposable, so "using" releases it once the path has been
		// read.
		using var dlg = new System.Windows.Forms.FolderBrowserDialog();
		return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : null;
	}
	#endregion
	/// <summary>
	/// Состояние приложения
	/// </summary>
	public static bool IsDesignTime =>
		DesignerProperties.GetIsInDesignMode(designTimeToken ?? (designTimeToken = new DependencyObject()));
}
