using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции для синхронизации прокруток
/// </summary>
public static class SynchronisedScroll {
	/// <summary>
	/// Синхронизация вертикальной и горизонтальной прокруток из разных областей
	/// </summary>
	/// <remarks>необходимо скрывать служебную полосу прокрутки для синхронизируемого компонента</remarks>
	public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
		"Token",
		typeof(SynchronisedScrollToken),
		typeof(SynchronisedScroll),
		new PropertyMetadata(TokenChanged));
	/// <summary>
	/// Получение токена
	/// </summary>
	/// <param name="obj">зависимое свойство</param>
	/// <returns>токен синхронизируемой прокрутки</returns>
	public static SynchronisedScrollToken GetToken(ScrollViewer obj) =>
		(SynchronisedScrollToken)obj.GetValue(TokenProperty);
	/// <summary>
	/// Установка токена
	/// </summary>
	/// <param name="obj">зависимое свойство</param>
	/// <param name="value">составная прокрутка</param>
	public static void SetToken(ScrollViewer obj, SynchronisedScrollToken value) =>
		obj.SetValue(TokenProperty, value);
	/// <summary>
	/// Событие при изменении значения токена
	/// </summary>
	private static void TokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		// The property is meant for ScrollViewer only. Other targets are ignored.
		if (d is not ScrollViewer scroll) return;
		SynchronisedScrollToken? token = e.OldValue as SynchronisedScrollToken;
		// The viewer is removed from the old group before it joins the new one, so it never
		// belongs to two groups at once.
		token?.Unregister(scroll);
		token = e.NewValue as SynchronisedScrollToken;
		token?.Register(scroll);
	}
	/// <summary>
	/// Видимость горизонтальной прокрутки
	/// </summary>
	public static readonly DependencyProperty HorizontalScrollVisibilityProperty =
		DependencyProperty.RegisterAttached(
			"HorizontalScrollVisibility",
			typeof(Visibility),
			typeof(SynchronisedScroll),
			new PropertyMetadata(HorizontalScrollVisibilityChanged));
	/// <summary>
	/// Получение значения видимости горизонтальной прокрутки
	/// </summary>
	/// <param name="obj">зависимое свойство</param>
	/// <returns>видимость горизонтальной прокрутки</returns>
	public static Visibility GetHorizontalScrollVisibility(ScrollViewer obj) =>
		(Visibility)obj.GetValue(HorizontalScrollVisibilityProperty);
	/// <summary>
	/// Установка видимости горизонтальной прокрутки
	/// </summary>
	/// <param name="obj">зависимое свойство</param>
	/// <param name="value">видимость горизонтальной прокрутки</param>
	public static void SetHorizontalScrollVisibility(ScrollViewer obj, Visibility value) =>
		obj.SetValue(HorizontalScrollVisibilityProperty, value);
	/// <summary>
	/// Событие при изменении видимости горизонтальной прокрутки
	/// </summary>
	private static void HorizontalScrollVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		// Visibility is forced on the template scrollbar part, whatever the viewer's own
		// ScrollBarVisibility setting is.
		if (d is ScrollViewer scroll && e.NewValue is Visibility visibility)
			scroll.SetHorizontalScrollBarVisibility(visibility);
	}
	/// <summary>
	/// Видимость вертикальной прокрутки
	/// </summary>
	public static readonly DependencyProperty VerticalScrollVisibilityProperty = DependencyProperty.RegisterAttached(
		"VerticalScrollVisibility",
		typeof(Visibility),
		typeof(SynchronisedScroll),
		new PropertyMetadata(VerticalScrollVisibilityChanged));
	/// <summary>
	/// Получение значения видимости вертикальной прокрутки
	/// </summary>
	/// <param name="obj">зависимое свойство</param>
	/// <returns>видимость вертикальной прокрутки</returns>
	public static Visibility GetVerticalScrollVisibility(ScrollViewer obj) =>
		(Visibility)obj.GetValue(VerticalScrollVisibilityProperty);
	/// <summary>
	/// Установка видимости вертикальной прокрутки
	/// </summary>
	/// <param name="obj">зависимое свойство</param>
	/// <param name="value">видимость вертикальной прокрутки</param>
	public static void SetVerticalScrollVisibility(ScrollViewer obj, Visibility value) =>
		obj.SetValue(VerticalScrollVisibilityProperty, value);
	/// <summary>
	/// Событие при изменении видимости вертикальной прокрутки
	/// </summary>
	private static void VerticalScrollVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		// Visibility is forced on the template scrollbar part, whatever the viewer's own
		// ScrollBarVisibility setting is.
		if (d is ScrollViewer scroll && e.NewValue is Visibility visibility)
			scroll.SetVerticalScrollBarVisibility(visibility);
	}
}
/// <summary>
/// Составная прокрутка содержимого, если необходимо, чтобы действия происходили в разных зонах прокрутки одинаково
/// </summary>
public sealed class SynchronisedScrollToken {
	/// <summary>
	/// Хранимые зоны прокрутки, которые должны быть синхронизированы
	/// </summary>
	private readonly HashSet<ScrollViewer> scrolls = new();
	/// <summary>
	/// Отменить регистрацию зоны прокрутки по ссылке
	/// </summary>
	/// <param name="scroll">область прокрутки</param>
	internal void Unregister(ScrollViewer scroll) {
		if (scroll is null) throw new ArgumentNullException(nameof(scroll));
		// The handler is detached only if the viewer was registered, so an extra Unregister call
		// has no effect.
		if (scrolls.Remove(scroll)) scroll.ScrollChanged -= ScrollChanged;
	}
	/// <summary>
	/// Зарегистрировать зону прокрутки по ссылке
	/// </summary>
	/// <param name="scroll">область прокрутки</param>
	internal void Register(ScrollViewer scroll) {
		// HashSet.Add returns false for a viewer that is already registered, which stops the
		// handler from being attached twice.
		if (!scrolls.Add(scroll))
			return;
		scroll.ScrollChanged += ScrollChanged;
	}
	/// <summary>
	/// Выполняет синхронизацию зон прокрутки
	/// </summary>
	private void ScrollChanged(object sender, ScrollChangedEventArgs e) {
		// The viewer that fired the event is the source. Every other viewer in the group follows
		// its offsets.
		ScrollViewer scrollChanged = (ScrollViewer)sender;
		foreach (ScrollViewer scroll in scrolls) {
			if (scroll != scrollChanged) {
				// Only the axis that actually changed is copied. The offset check stops the
				// followers' own ScrollChanged events from bouncing back and looping.
				if (e.VerticalChange != 0 && scroll.VerticalOffset != scrollChanged.VerticalOffset)
					scroll.ScrollToVerticalOffset(scrollChanged.VerticalOffset);
				if (e.HorizontalChange != 0 && scroll.HorizontalOffset != scrollChanged.HorizontalOffset)
					scroll.ScrollToHorizontalOffset(scrollChanged.HorizontalOffset);
			}
		}
	}
}
