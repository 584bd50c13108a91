/*
 * Defines the three connection states and the provider contract: a locator of connection services
 * that exposes a stream, a settable state and a change event.
 */
using System;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers.Model;

namespace Obbelix.Connections.Model {
	public enum ConnectionState { Disconnected, Suspended, Connected }

	public interface IConnectionProvider : IServiceLocator<IConnectionService>, IDisposable {
		ConnectionState State { get; set; }
		IConnectionStream Stream { get; }
		event Action StateChanged;
	}
}
