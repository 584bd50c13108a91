using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
	/// <summary>
	/// Тип дня календарного тарифа.
	/// </summary>
	public enum DayKind : int
	{
		/// <summary>
		/// Рабочий день.
		/// </summary>
		[Description("Рабочий")]
		Work = 0,

		/// <summary>
		/// Праздничный день.
		/// </summary>
		[Description("Праздничный")]
		Holiday = 2,

		/// <summary>
		/// Суббота.
		/// </summary>
		[Description("Суббота")]
		Saturday = 3,

		/// <summary>
		/// Воскресенье.
		/// </summary>
		[Description("Воскресенье")]
		Sunday = 1
	}
}
