/*
 * Severity of a journal event; each member carries its display text in a Description attribute.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums
{
	/// <summary>
	/// Категория события журнала.
	/// </summary>
	public enum CategoryKind
	{
		[Description("Информация")]
		Info,

		[Description("Предупреждение")]
		Warning,

		[Description("Авария")]
		Alarm,
	}
}
