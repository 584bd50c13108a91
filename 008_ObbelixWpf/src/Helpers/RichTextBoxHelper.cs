using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using RTBWrite = System.Windows.Controls.RichTextBox;
namespace Obbelix.Wpf.Helpers;
/// <summary>
/// Вспомогательные функции, расширяющие стандартное поведение RichTextBox
/// </summary>
public static class RichTextBoxHelper {
	/// <summary>
	/// Абсолютная позиция последнего символа RichTextBox
	/// </summary>
	/// <param name="box">richtextbox</param>
	/// <returns>возвращает абсолютную позицию, если документ не содержит текста, возвращается позиция символа после тегов параграфа</returns>
	public static TextRange GetEndTextRange(this RichTextBox box) {
		// A range that starts and ends at ContentEnd is empty. Text inserted into it goes to the
		// very end of the document.
		FlowDocument doc = box.Document;
		return new TextRange(doc.ContentEnd, doc.ContentEnd);
	}
	/// <summary>
	/// Установить цвет текста в диапазоне
	/// </summary>
	/// <param name="range">диапазон</param>
	/// <param name="color">цвет</param>
	public static void SetForeground(this TextRange range, Color color) => 
		SetForeground(range, new SolidColorBrush(color));
	/// <summary>
	/// Установить цвет текста в диапазоне
	/// </summary>
	/// <param name="range">диапазон</param>
	/// <param name="brush">кисть</param>
	public static void SetForeground(this TextRange range, SolidColorBrush brush) => 
		range.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
	/// <summary>
	/// Установить стиль текста в диапазоне
	/// </summary>
	/// <param name="range">диапазон</param>
	/// <param name="weight">стиль</param>
	public static void SetFontWeight(this TextRange range, FontWeight weight) =>
		range.ApplyPropertyValue(TextElement.FontWeightProperty, weight);
	/// <summary>
	/// Возвращает текstовую позицию со смещением от текущей
	/// </summary>
	/// <param name="position">текущая позиция</param>
	/// <param name="offset">смещение</param>
	/// <returns>возвращает текстовую позицию</returns>
	public static TextPointer GetTextPositionAtOffset(this TextPointer position, int offset) {
		// Walks the context positions and subtracts from offset the characters each one stands
		// for, until offset fits inside a text run.
		for (TextPointer? next = position; next != null; next = position.GetNextContextPosition(LogicalDirection.Forward)) {
			position = next;
			DependencyObject? parent = position.GetAdjacentElement(LogicalDirection.Forward);

			switch (position.GetPointerContext(LogicalDirection.Forward)) {
				case TextPointerContext.Text: {
					int count = position.GetTextRunLength(LogicalDirection.Forward);
					// The target falls inside this run. The remaining offset is measured from the
					// run's start.
					if (offset <= count) return position.GetPositionAtOffset(offset);
					offset -= count;
					break;
				}
				case TextPointerContext.ElementStart: {
					if (parent is InlineUIContainer) {
						// An embedded UI element counts as one character.
						offset--;
					} else if (parent is ListItem item) {
						TextRange range = new(item.ElementStart, item.ElementEnd);
						// For a list item, the text up to and including the first tab (the marker)
						// is counted as offset. Example: with "1.\tabc" the offset drops by 3.
						int index = range.Text.IndexOf('\t');
						if (index >= 0) offset -= index + 1;
					}
					break;
				}
				case TextPointerContext.ElementEnd: {
					// A paragraph end counts as two characters, the line break between paragraphs
					// in plain text.
					if (parent is Paragraph) offset -= 2;
					break;
				}
			}
		}
		// If the offset runs past the content, the last position reached is returned.
		return position;
	}
	/// <summary>
	/// Устанавливает текст
	/// </summary>
	/// <param name="richTextBox">richtextbox</param>
	/// <param name="text">устанавливаемый текст</param>
	public static void SetText(this RTBWrite richTextBox, string text) {
		BlockCollection blocks = richTextBox.Document.Blocks;
		// The whole existing content is replaced by a single paragraph holding text as one run.
		blocks.Clear();
		blocks.Add(new Paragraph(new Run(text)));
	}
	/// <summary>
	/// Возвращает текст
	/// </summary>
	/// <param name="richTextBox">richtextbox</param>
	/// <returns>возвращает текст</returns>
	public static string GetText(this RTBWrite richTextBox) {
		FlowDocument doc = richTextBox.Document;
		// Plain text of the whole document. WPF puts line breaks between paragraphs.
		return new TextRange(doc.ContentStart, doc.ContentEnd).Text;
	}
}
