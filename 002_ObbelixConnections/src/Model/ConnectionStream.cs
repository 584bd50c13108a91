namespace Obbelix.Connections.Model {
	/// <summary>
	/// Incoming and Receive are other names of Read, Transmit of Write.
	/// </summary>
	public enum TransferDirection { Read, Write, Incoming = Read, Receive = Read, Transmit = Write }
	public delegate void TransferEventHandler(byte[] data, TransferDirection transferDirection);

	/// <summary>
	/// Raw byte channel; Transfer returns how many bytes actually moved, which may be fewer than
	/// count.
	/// </summary>
	public interface IConnectionStream : IConnectionSettingsService, IConnectionService {
		int ReadTimeout { get; set; }
		int WriteTimeout { get; set; }

		event TransferEventHandler TransferEvent;
		int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count);
		bool Purge(TransferDirection transferDirection);
	}
}
