using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Connections.Model {
	/// <summary>
	/// Stands for a link that can be swapped: everything goes to Original, and the subscribers of
	/// StateChanged and of the stream's TransferEvent stay with the proxy across swaps.
	/// </summary>
	public sealed class ConnectionProviderProxy : IConnectionProvider {
		sealed class ProxyStream : IConnectionStream {
			readonly ConnectionProviderProxy owner;

			public ProxyStream(ConnectionProviderProxy owner) {
				this.owner = owner;
			}

			IConnectionStream Original {
				get { return owner.original == null ? null : owner.original.Stream; }
			}

			public void OnTransfer(byte[] data, TransferDirection transferDirection) {
				var handler = TransferEvent;
				if (handler != null)
					handler(data, transferDirection);
			}

			public int ReadTimeout {
				get { return Original == null ? 0 : Original.ReadTimeout; }
				set { if (Original != null) Original.ReadTimeout = value; }
			}

			public int WriteTimeout {
				get { return Original == null ? 0 : Original.WriteTimeout; }
				set { if (Original != null) Original.WriteTimeout = value; }
			}

			public event TransferEventHandler TransferEvent;

			public int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count) {
				return Original == null ? -1 : Original.Transfer(transferDirection, data, offset, count);
			}

			public bool Purge(TransferDirection transferDirection) {
				return Original != null && Original.Purge(transferDirection);
			}

			public void SetDefaultSettings() {
				if (Original != null)
					Original.SetDefaultSettings();
			}

			public void SaveSettingsToCache(ConnectionSettingsCache cache) {
				if (Original != null)
					Original.SaveSettingsToCache(cache);
			}

			public void LoadSettingsFromCache(ConnectionSettingsCache cache) {
				if (Original != null)
					Original.LoadSettingsFromCache(cache);
			}
		}

		readonly ProxyStream stream;
		IConnectionProvider original;

		public ConnectionProviderProxy() {
			stream = new ProxyStream(this);
		}

		/// <summary>
		/// Swapping raises StateChanged when the new link's state differs from the old one's.
		/// </summary>
		public IConnectionProvider Original {
			get { return original; }
			set {
				if (original == value)
					return;
				var oldState = State;
				if (original != null) {
					original.StateChanged -= DoStateChanged;
					original.Stream.TransferEvent -= stream.OnTransfer;
				}
				original = value;
				if (original != null) {
					original.StateChanged += DoStateChanged;
					original.Stream.TransferEvent += stream.OnTransfer;
				}
				if (oldState != State)
					DoStateChanged();
			}
		}

		void DoStateChanged() {
			var handler = StateChanged;
			if (handler != null)
				handler();
		}

		/// <summary>
		/// The original's services, with the proxy's stream in place of the original's.
		/// </summary>
		public IEnumerable<IConnectionService> Services {
			get {
				if (original == null)
					return new IConnectionService[] { stream };
				return new IConnectionService[] { stream }.Concat(original.Services.Where(s => s != original.Stream));
			}
		}

		public ConnectionState State {
			get { return original == null ? ConnectionState.Disconnected : original.State; }
			set {
				if (original != null)
					original.State = value;
			}
		}

		public IConnectionStream Stream {
			get { return stream; }
		}

		public event Action StateChanged;

		/// <summary>
		/// Disposes the original; the proxy itself stays usable for the next one.
		/// </summary>
		public void Dispose() {
			if (original != null)
				original.Dispose();
		}

		public override string ToString() {
			return original == null ? string.Empty : original.ToString();
		}
	}
}
