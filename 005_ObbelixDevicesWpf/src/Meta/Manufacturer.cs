namespace Obbelix.Devices.Wpf.Meta
{
	/// <summary>
	/// Производитель устройства.
	/// </summary>
	public enum Manufacturer
	{
		Unknown,
		Pulsar,
	}
}
