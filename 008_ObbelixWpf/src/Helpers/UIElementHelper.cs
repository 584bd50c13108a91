using System.IO;
using System.Windows;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции для элементов интерфейса
/// </summary>
public static class UIElementHelper {
	/// <summary>
	/// Вспомогательный метод для расположения элемента интерфейса по размеру
	/// </summary>
	/// <param name="element">элемент интерфейса</param>
	/// <param name="size">размер</param>
	public static void Arrange(this UIElement element, Size size) => element.Arrange(new Rect(size));
	/// <summary>
	/// Сохранить компонент в PNG файл
	/// </summary>
	/// <param name="element">компонент для сохранения</param>
	/// <param name="size">размер</param>
	/// <param name="filePath">путь к файлу</param>
	/// <returns>возвращает true, если сохранено успешно, в остальных случаях false</returns>
	public static bool SaveToPngFile(this UIElement element, Size size, string filePath) {
		// The current render size is remembered so the layout can be restored in finally, even if
		// rendering or saving throws.
		Size bind = element.RenderSize;
		// Only IOException is turned into false. Any other exception still propagates after the
		// layout is restored.
		try {
			// обновить расположение
			element.Arrange(size);
			// подготовить оболочку
			var target = new System.Windows.Media.Imaging.RenderTargetBitmap(
				(int)size.Width, (int)size.Height, 96d, 96d,
				System.Windows.Media.PixelFormats.Default);
			// заполнить данными
			target.Render(element);
			// создать кодировщик
			var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
			// добавляем кадр изображения
			encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(target));
			// The bitmap is sized in whole pixels at 96 DPI, so the fractional part of size is cut
			// off (100.7 becomes 100).
			try {
				// сохраняем результат в файл
				using (FileStream file = File.Create(filePath)) encoder.Save(file);
				// The file stream is closed before returning true, so the file is complete when
				// the method reports success.
				return true;
			} catch (IOException) {
				// ошибка ввода-вывода при записи файла
				return false;
			}
		} finally {
			// вернуть обратно расположение
			element.Arrange(bind);
		}
	}
}
