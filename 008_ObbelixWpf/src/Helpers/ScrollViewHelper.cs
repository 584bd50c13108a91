using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции для работы с ScrollViewer
/// </summary>
public static class ScrollViewHelper {
	/// <summary>
	/// Установка видимости горизонтальной прокрутки
	/// </summary>
	/// <param name="view">иерархия прокрутки</param>
	/// <param name="value">видимость</param>
	public static void SetHorizontalScrollBarVisibility(this ScrollViewer view, Visibility value) {
		// The template must be applied before its named parts exist. Without this FindName can
		// return null on a viewer that has not been shown yet.
		view.ApplyTemplate();
		// Relies on the template having a ScrollBar named PART_HorizontalScrollBar. A template
		// without that part makes this fail.
		var scroll = (ScrollBar)view.Template.FindName("PART_HorizontalScrollBar", view);
		scroll.Visibility = value;
	}
	/// <summary>
	/// Установка видимости вертикальной прокрутки
	/// </summary>
	/// <param name="view">иерархия прокрутки</param>
	/// <param name="value">видимость</param>
	public static void SetVerticalScrollBarVisibility(this ScrollViewer view, Visibility value) {
		// Applies the template first so that PART_VerticalScrollBar can be found.
		view.ApplyTemplate();
		var scroll = (ScrollBar)view.Template.FindName("PART_VerticalScrollBar", view);
		scroll.Visibility = value;
	}
}
