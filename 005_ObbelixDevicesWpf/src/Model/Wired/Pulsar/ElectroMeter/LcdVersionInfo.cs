namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter
{
	/// <summary>
	/// Исполнение ЖКИ: два числа, собранные моделью из модификации счётчика.
	/// </summary>
	public sealed class LcdVersionInfo
	{
		public LcdVersionInfo(int version, int serial)
		{
			Version = version;
			Serial = serial;
		}

		public int Version { get; }

		public int Serial { get; }

		public override string ToString() => $"{Version}.{Serial}";
	}
}
