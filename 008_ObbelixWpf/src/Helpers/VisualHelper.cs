using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции для визуализаторов и их иерархий
/// </summary>
public static class VisualHelper {
	/// <summary>
	/// Определяет наличие отображения палитры с учетом всех корневых элементов
	/// </summary>
	/// <param name="element">элемент палитры</param>
	/// <returns>возвращает true, если палитра отображена, в остальных случаях - false</returns>
	public static bool IsDisplayed(this UIElement element) {
		// Without a presentation source the element is not attached to any shown window.
		if (PresentationSource.FromVisual(element) == null) {
			// окно не отображено
			return false;
		}
		// проверяем все корни, т.к. окно палитры может находится на другом мониторе
		return element.GetRoots<UIElement>().All(e => e.Visibility == Visibility.Visible);
	}
	/// <summary>
	/// Возвращает все фактические корневые элементы из всех родительских
	/// </summary>
	/// <typeparam name="T">тип объекта</typeparam>
	/// <param name="obj">объект</param>
	/// <returns>последовательность фактических корневых элементов</returns>
	public static IEnumerable<T> GetRoots<T>(this DependencyObject obj) where T : DependencyObject {
		// Yields the element itself and then each visual ancestor of type T, nearest first, up to
		// the root.
		while (obj is not null) {
			if (obj is T t) yield return t;
			obj = VisualTreeHelper.GetParent(obj);
		}
	}
	/// <summary>
	/// Возвращает все сыновние элементы
	/// </summary>
	/// <typeparam name="T">тип объекта</typeparam>
	/// <param name="obj">объект</param>
	/// <returns>последовательность объектов</returns>
	public static IEnumerable<T> GetChilds<T>(this DependencyObject obj) where T : DependencyObject {
		// Depth-first and pre-order: each child comes before its own descendants. The method
		// recurses once for every visual level.
		int count = VisualTreeHelper.GetChildrenCount(obj);
		for (int i = 0; i < count; i++) {
			DependencyObject child = VisualTreeHelper.GetChild(obj, i);
			if (child is T t) yield return t;
			foreach (var r in child.GetChilds<T>()) yield return r;
		}
	}
}
