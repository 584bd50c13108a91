using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers.Model;

namespace Obbelix.Connections.Model {
	public static class ConnectionProviderHelper {
		/// <summary>
		/// A provider that hands out one more service in front of the original's; everything else
		/// is the original's.
		/// </summary>
		sealed class AppendedProvider : IConnectionProvider {
			readonly IConnectionProvider original;
			readonly IConnectionService service;

			public AppendedProvider(IConnectionProvider original, IConnectionService service) {
				this.original = original;
				this.service = service;
			}

			public IEnumerable<IConnectionService> Services {
				get { return new[] { service }.Concat(original.Services); }
			}

			public ConnectionState State {
				get { return original.State; }
				set { original.State = value; }
			}

			public IConnectionStream Stream {
				get { return original.Stream; }
			}

			public event Action StateChanged {
				add { original.StateChanged += value; }
				remove { original.StateChanged -= value; }
			}

			public void Dispose() {
				original.Dispose();
			}

			public override string ToString() {
				return original.ToString();
			}
		}

		/// <summary>
		/// Returns whether the link is connected afterwards.
		/// </summary>
		public static bool Connect(this IConnectionProvider provider) {
			provider.State = ConnectionState.Connected;
			return Connected(provider);
		}

		public static void Disconnect(this IConnectionProvider provider) {
			provider.State = ConnectionState.Disconnected;
		}

		public static bool Connected(this IConnectionProvider provider) {
			return provider.State == ConnectionState.Connected;
		}

		/// <summary>
		/// The first service of type T, or null when the provider has none.
		/// </summary>
		public static T GetService<T>(this IConnectionProvider provider) where T : IConnectionService {
			return provider.GetService<IConnectionService, T>();
		}

		public static IConnectionProvider AppendService<T>(this IConnectionProvider provider, T service) where T : IConnectionService {
			if (provider == null)
				throw new ArgumentNullException("provider");
			if (service == null)
				throw new ArgumentNullException("service");
			return new AppendedProvider(provider, service);
		}

		/// <summary>
		/// Runs the action through the provider's task service, or on the thread pool when it has
		/// none.
		/// </summary>
		public static Task CreateTask(this IConnectionProvider provider, Action action) {
			if (action == null)
				throw new ArgumentNullException("action");
			var taskService = provider.GetService<IConnectionTaskService>();
			if (taskService != null)
				return taskService.CreateTask(action);
			return Task.Run(action);
		}

		/// <summary>
		/// As CreateTask, with the job registered on the running thread for the action's time, so
		/// it is shown as active and cancelling it breaks the waits on the link.
		/// </summary>
		public static Task CreateTask(this IConnectionProvider provider, Action action, ITaskJobBase job) {
			if (action == null)
				throw new ArgumentNullException("action");
			if (job == null)
				return CreateTask(provider, action);
			return CreateTask(provider, delegate {
				TaskJobRegister.Add(job);
				try {
					action();
				} finally {
					TaskJobRegister.Remove(job);
				}
			});
		}

		static IEnumerable<IConnectionSettingsService> SettingsServices(IConnectionProvider provider) {
			return provider.Services.OfType<IConnectionSettingsService>();
		}

		public static void SetDefaultSettings(this IConnectionProvider provider) {
			foreach (var service in SettingsServices(provider))
				service.SetDefaultSettings();
		}

		public static ConnectionSettingsCache SaveSettingsToCache(this IConnectionProvider provider) {
			var cache = new ConnectionSettingsCache();
			foreach (var service in SettingsServices(provider))
				service.SaveSettingsToCache(cache);
			return cache;
		}

		public static void LoadSettingsFromCache(this IConnectionProvider provider, ConnectionSettingsCache cache) {
			if (cache == null)
				throw new ArgumentNullException("cache");
			foreach (var service in SettingsServices(provider))
				service.LoadSettingsFromCache(cache);
		}
	}
}
