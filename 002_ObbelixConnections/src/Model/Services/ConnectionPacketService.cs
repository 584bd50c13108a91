/*
 * Defines the error and status codes of packet transactions, where the alias members reuse base
 * values, and the contract for a repeatable transaction that checks each reply through a callback.
 */
namespace Obbelix.Connections.Model.Services {
	public enum PacketTransferError {
		Canceled,
		NotConnected,
		ReadTimeout,
		WriteTimeout,
		BadResponse,
		/// <summary>
		/// A value of its own because callers switch on it beside NoResponse; the packet service
		/// never returns it.
		/// </summary>
		BadSize,
		/// <summary>
		/// The aliases below share values with the base members above, so a switch that lists an
		/// alias and its base, such as NoResponse and ReadTimeout, gets a duplicate case label.
		/// </summary>
		Cancel = Canceled,
		ConnectionNotOpened = NotConnected,
		InvalidConnection = NotConnected,
		Interruption = NotConnected,
		TimeoutRx = ReadTimeout,
		NoResponse = ReadTimeout,
		TimeoutTx = WriteTimeout,
		ValidationFail = BadResponse,
		BrokenPacket = BadResponse,
		BadContent = BadResponse
	}

	public enum PacketTransferStatus {
		Success,
		More,
		Error,
		Completed = Success,
		Complete = Success,
		LowerSize = More,
		Pending = More,
		Incomplete = More,
		InvalidContent = Error,
		Invalid = Error
	}

	public delegate PacketTransferStatus PacketTransferCheckupCallback(byte[] send, byte[] recv);

	public interface IConnectionPacketService : IConnectionSettingsService {
		event TransferEventHandler TransferEvent;

		int RepeatCount { get; set; }
		PacketTransferResponse Transaction(byte[] send, PacketTransferCheckupCallback checkupCallback);
	}
}
