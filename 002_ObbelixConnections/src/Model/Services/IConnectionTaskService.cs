/*
 * Declares a connection service that wraps a given action in a Task.
 */
using System.Threading.Tasks;

namespace Obbelix.Connections.Model.Services {
    public interface IConnectionTaskService : IConnectionService {

	    Task CreateTask(System.Action action);

    }
}
