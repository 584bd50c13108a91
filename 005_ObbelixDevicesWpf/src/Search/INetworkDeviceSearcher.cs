using Obbelix.Connections.Model;

namespace Obbelix.Devices.Wpf.Search
{
	/// <summary>
	/// Определяет методы для поиска устройств
	/// </summary>
	internal interface INetworkDeviceSearcher : IDeviceSearcher
	{
		#region Properties

		/// <summary>
		/// Settable, so the connection can be set or swapped before SearchDevices runs.
		/// </summary>
		IConnectionProvider Connection { get; set; }

		#endregion
	}
}
