namespace Obbelix.Connections.Model.Services {
	/// <summary>
	/// Outcome of one packet exchange: Data holds the reply, or is null when Error tells why there
	/// is none.
	/// </summary>
	public sealed class PacketTransferResponse {
		public PacketTransferResponse(byte[] data) {
			this.Data = data;
		}

		public PacketTransferResponse(PacketTransferError error) {
			this.Error = error;
		}

		public byte[] Data { get; private set; }

		public PacketTransferError Error { get; private set; }
	}
}
