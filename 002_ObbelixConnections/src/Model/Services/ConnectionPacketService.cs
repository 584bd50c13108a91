namespace Obbelix.Connections.Model.Services {
	public enum PacketTransferError {
		Canceled,
		NotConnected,
		ReadTimeout,
		WriteTimeout,
		BadResponse
	}

	public enum PacketTransferStatus {
		Success,
		More,
		Error
	}

	/// <summary>
	/// Checks each reply against its request: More keeps reading, Error rejects it, Success ends
	/// the exchange.
	/// </summary>
	public delegate PacketTransferStatus PacketTransferCheckupCallback(byte[] send, byte[] recv);

	public interface IConnectionPacketService : IConnectionSettingsService {
		event TransferEventHandler TransferEvent;

		/// <summary>
		/// How many times a failed exchange is retried before the response reports an error.
		/// </summary>
		int RepeatCount { get; set; }
		PacketTransferResponse Transaction(byte[] send, PacketTransferCheckupCallback checkupCallback);
	}
}
