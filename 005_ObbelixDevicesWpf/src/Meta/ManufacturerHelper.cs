/*
 * Maps a Manufacturer to its Russian display name. Unknown yields an empty string, and any other
 * uncovered value throws.
 */
using System;

namespace Obbelix.Devices.Wpf.Meta
{
	internal static class ManufacturerHelper
	{
		public static string GetFriendlyName(this Manufacturer manufacturer)
		{
			switch (manufacturer)
			{
				case Manufacturer.Pulsar:
					return "Пульсар";
				case Manufacturer.Unknown:
					return string.Empty;
				default:
					throw new ArgumentOutOfRangeException(nameof(manufacturer));
			}
		}
	}
}
