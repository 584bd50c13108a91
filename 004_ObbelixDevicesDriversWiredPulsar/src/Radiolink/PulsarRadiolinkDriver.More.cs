/*
 * Enumerations used by the Radiolink driver's mode parameters and by the signal rating of received
 * markers.
 */
using Obbelix.Connections;
using Obbelix.Protocols;


using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Radiolink
{
	public sealed partial class PulsarRadiolinkDriver
	{
		public enum OperationMode
		{
			Receiver = 0,

			Progammator = 1,
		}

		public enum WakeupArgMode
		{
			Nothing = 0,

			Adjust = 1,
		}

		public enum FrequencyMode
		{
			F433 = 0,

			F868 = 1,
		}

		/// <summary>
		/// Ordered from weakest to strongest. Marker.SignalLevel chooses one by thresholds on
		/// Signal.
		/// </summary>
		public enum SignalLevel
		{
			Weak,

			Low,

			Medium,

			Good
		}
	}
}
