using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Search
{
	/// <summary>
	/// Определяет методы для поиска устройств
	/// </summary>
	public interface IDeviceSearcher
	{
		#region Methods

		/// <summary>
		/// Выполняет поиск устройств и возвращает их свойства
		/// </summary>
		IList<Obbelix.Devices.Wpf.Info.PropertyDeviceInfoStorage> SearchDevices();

		#endregion
	}
}
