/*
 * Runs one request-response exchange. The concrete adapter encodes the request, which is sent
 * through the connection's IConnectionPacketService with TransactionCheckup as the completion
 * test, and the received bytes are decoded back into a response packet. Transfer failures and
 * undecodable data come back as NetworkErrorPacket rather than exceptions, so callers test the
 * type of the result. Connection must be assigned before the first call.
 */
using System;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;


namespace Obbelix.Protocols.Adapters {
	public abstract partial class PacketAdapter {

		/// <summary>
		/// Connection provider property.
		/// </summary>
		public IConnectionProvider Connection { get; set; }


		/// <summary>
		/// Raw sent data.
		/// </summary>
		protected BaseOutgoingPacket TransactionPacket { get; private set; }


		/// <summary>
		///  Transaction with sending packet and receiving response.
		/// </summary>
		/// <remarks>
		/// The method implements the transaction protocol pattern in the packet form.
		/// It can also involve arbitrary business logic, but for this it is recommended to consider other execution patterns in advance.
		/// </remarks>
		/// <param name="request">Request packet.</param>
		/// <returns>Response packet.</returns>
		/// <exception cref="ArgumentNullException">Request is null.</exception>
		/// <exception cref="InvalidOperationException">Connection not assigned, required service is missing or created incorrect data.</exception>
		public BaseIncomingPacket Transaction(BaseOutgoingPacket request) {
			if (request == null) {
				throw new ArgumentNullException("request");
			}

			if (this.Connection == null) {
				throw new InvalidOperationException("connection not assigned");
			}

			// The packet service is looked up on every call, so a replaced Connection takes effect
			// on the next transaction.
			IConnectionPacketService transfer = this.Connection.GetService<IConnectionPacketService>();

			if (transfer == null) {
				throw new InvalidOperationException("packet transfer service not found");
			}

			// Encoding happens before TransactionPacket is set, so an encoding exception leaves it
			// untouched.
			byte[] send_data = EncodePacket(request);

			if (send_data == null) {
				throw new InvalidOperationException("send data not assigned");
			}

			// Visible to the checkup callback only while the transfer runs, so it can relate
			// received bytes to the request being sent; the finally block clears it even when the
			// transfer throws.
			this.TransactionPacket = request;

			PacketTransferResponse response;

			try {
				response = transfer.Transaction(send_data, new PacketTransferCheckupCallback(this.TransactionCheckup));
			} finally {
				// Reset exchanged packet
				this.TransactionPacket = null;
			}

			// Null Data marks a failed transfer, and the error reported by the service is passed
			// on unchanged.
			if (response.Data == null) {
				// Transfer was unsuccessful
				return new NetworkErrorPacket(response.Error);
			}

			var receive = DecodePacket(request, response.Data);

			// DecodePacket signals broken content with null, which is reported as ValidationFail
			// so the caller sees the same kind of result for both failures.
			if (receive == null) {
				// Decoding error – data is broken
				return new NetworkErrorPacket(PacketTransferError.ValidationFail);
			}

			return receive;
		}


		/// <summary>
		/// Builds a sequence of bytes for transmission.
		/// </summary>
		/// <param name="request">Request packet.</param>
		/// <returns>Data for sending.</returns>
		/// <exception cref="ArgumentNullException">The request argument is null.</exception>
		protected abstract byte[] EncodePacket(BaseOutgoingPacket request);


		/// <summary>
		/// Decodes packet by sequence of bytes.
		/// </summary>
		/// <param name="request">Request packet.</param>
		/// <param name="data">Sequence of bytes.</param>
		/// <returns>Decoded response packet.</returns>
		/// <exception cref="ArgumentNullException">Request or data is null.</exception>
		/// <exception cref="BadContentException">Content format is invalid.</exception>
		protected abstract BaseIncomingPacket DecodePacket(BaseOutgoingPacket request, byte[] data);


		/// <summary>
		/// Verification of consistency with the current data exchange transaction.
		/// </summary>
		/// <remarks>
		/// Determine if received the response that match the request.
		/// </remarks>
		/// <param name="send">Sent data.</param>
		/// <param name="recv">Response data.</param>
		/// <returns>Transaction status.</returns>
		protected abstract PacketTransferStatus TransactionCheckup(byte[] send, byte[] recv);

	}
}
