/*
 * Contract for connection services whose settings can be reset to defaults, or saved to and loaded
 * from a cache.
 */
using Obbelix.Helpers.Model;

namespace Obbelix.Connections.Model {
	public interface IConnectionSettingsService : IConnectionService {
		void SetDefaultSettings();
		void SaveSettingsToCache(ConnectionSettingsCache cache);
		void LoadSettingsFromCache(ConnectionSettingsCache cache);
	}
}
