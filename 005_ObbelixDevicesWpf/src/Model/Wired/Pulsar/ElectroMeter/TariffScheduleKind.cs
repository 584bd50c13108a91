namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter
{
	/// <summary>
	/// Формат тарифного расписания счётчика: собственный (Пульсар) или DLMS/СПОДЭС.
	/// </summary>
	public enum TariffScheduleKind
	{
		Legacy,
		Dlms,
	}
}
