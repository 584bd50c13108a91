/*
 * Connection service that creates a Task for a given action.
 */
using System;
using System.Threading.Tasks;

namespace Obbelix.Connections.Model.Services {
	public interface IConnectionTaskFactoryService : IConnectionService {
		Task CreateTask(Action action);
	}
}
