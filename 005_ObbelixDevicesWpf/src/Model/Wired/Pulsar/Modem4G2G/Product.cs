namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Modem4G2G
{
	/// <summary>
	/// Коды продуктов (поле Product версии устройства), по которым определяются модемы.
	/// Значения выбраны: в коде проекта они нигде не записаны (см. README).
	/// </summary>
	public enum Product : uint
	{
		Modem4G2G = 100,
	}
}
