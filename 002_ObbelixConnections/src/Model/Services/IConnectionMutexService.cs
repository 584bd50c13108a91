/*
 * Connection service that exposes an IMutex through a read-only property.
 */
using Obbelix.Helpers.Model;

namespace Obbelix.Connections.Model.Services {
	public interface IConnectionMutexService : IConnectionService {
		IMutex Mutex { get; }
	}
}
