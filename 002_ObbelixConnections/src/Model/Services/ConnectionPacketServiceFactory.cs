/*
 * Wraps a connection provider in a request and reply exchange with retries. Transaction checks the
 * link and the cancel flag, purges stale input, writes the packet, then passes the growing reply
 * to a checkup callback until it accepts or rejects it. A failed attempt is retried until
 * RepeatCount attempts are used, and the last error is returned. TransferEvent reports each sent
 * packet and each judged reply. RepeatCount is saved to and restored from the settings cache.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Threads;

namespace Obbelix.Connections.Model.Services {
	public static class ConnectionPacketServiceFactory {
		public const int DEFAULT_REPEAT_COUNT = 3;

		/// <summary>
		/// Sends the whole packet, then reads until the checkup accepts or rejects what has come;
		/// a failed attempt is repeated up to RepeatCount times in all.
		/// </summary>
		sealed class PacketService : IConnectionPacketService {
			readonly IConnectionProvider provider;
			int repeatCount;

			public PacketService(IConnectionProvider provider) {
				this.provider = provider;
				SetDefaultSettings();
			}

			public event TransferEventHandler TransferEvent;

			void DoTransferEvent(byte[] data, TransferDirection direction) {
				// Copying the handler first means a subscriber removed in between cannot make the
				// call fail.
				var handler = TransferEvent;
				if (handler != null)
					handler(data, direction);
			}

			public int RepeatCount {
				get { return repeatCount; }
				set {
					// At least one attempt is required, so Transaction always runs its loop once
					// and replaces the initial error.
					if (value < 1)
						throw new ArgumentOutOfRangeException("value");
					repeatCount = value;
				}
			}

			public PacketTransferResponse Transaction(byte[] send, PacketTransferCheckupCallback checkupCallback) {
				if (send == null)
					throw new ArgumentNullException("send");
				if (checkupCallback == null)
					throw new ArgumentNullException("checkupCallback");

				PacketTransferError error = PacketTransferError.NotConnected;
				for (int attempt = 0; attempt < RepeatCount; attempt++) {
					// A lost link or a cancel ends the exchange; the other errors are retried.
					if (!provider.Connected())
						return new PacketTransferResponse(PacketTransferError.NotConnected);
					if (ThreadEvents.Current.IsBreak)
						return new PacketTransferResponse(PacketTransferError.Canceled);

					IConnectionStream stream = provider.Stream;
					// Bytes left from an earlier attempt are dropped so the checkup sees only this
					// reply; a failed purge counts as a lost link.
					if (!stream.Purge(TransferDirection.Read))
						return new PacketTransferResponse(PacketTransferError.NotConnected);

					int sent = 0;
					while (sent < send.Length) {
						int res = stream.Transfer(TransferDirection.Write, send, sent, send.Length - sent);
						if (res < 0)
							return new PacketTransferResponse(PacketTransferError.NotConnected);
						// No progress means the write timed out; the attempt is retried with
						// WriteTimeout as its error.
						if (res == 0)
							break;
						sent += res;
					}
					if (sent < send.Length) {
						error = PacketTransferError.WriteTimeout;
						continue;
					}
					DoTransferEvent(send, TransferDirection.Write);

					List<byte> recv = new List<byte>();
					byte[] buffer = new byte[1024];
					while (true) {
						int res = stream.Transfer(TransferDirection.Read, buffer, 0, buffer.Length);
						if (res < 0)
							return new PacketTransferResponse(PacketTransferError.NotConnected);
						if (res == 0) {
							// Example: silence on all three default attempts gives ReadTimeout,
							// while a reply that stops partway gives BadResponse.
							error = recv.Count == 0 ? PacketTransferError.ReadTimeout : PacketTransferError.BadResponse;
							break;
						}
						for (int i = 0; i < res; i++)
							recv.Add(buffer[i]);

						// The checkup always gets everything received in this attempt, not only
						// the newest chunk.
						byte[] data = recv.ToArray();
						PacketTransferStatus status = checkupCallback(send, data);
						if (status == PacketTransferStatus.More)
							continue;
						DoTransferEvent(data, TransferDirection.Read);
						if (status == PacketTransferStatus.Success)
							return new PacketTransferResponse(data);
						error = PacketTransferError.BadResponse;
						break;
					}
				}
				return new PacketTransferResponse(error);
			}

			public void SetDefaultSettings() {
				RepeatCount = DEFAULT_REPEAT_COUNT;
			}

			public void SaveSettingsToCache(ConnectionSettingsCache cache) {
				cache.Save(typeof(IConnectionPacketService), RepeatCount);
			}

			public void LoadSettingsFromCache(ConnectionSettingsCache cache) {
				object[] args = cache.Load(typeof(IConnectionPacketService));
				// The cached value goes through the setter, so a stored count below 1 throws.
				RepeatCount = (int)args[0];
			}
		}

		public static IConnectionPacketService Create(IConnectionProvider provider) {
			if (provider == null)
				throw new ArgumentNullException("provider");
			return new PacketService(provider);
		}
	}
}
