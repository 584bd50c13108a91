/*
 * Defines the packet model that concrete adapters build on. Outgoing packets append their bytes to
 * a list through Encode, and incoming packets parse a byte array through a protected Decode chain
 * that signals malformed content with BadContentException. The public Decode wraps that chain,
 * records which request the response belongs to and turns format errors into a negative offset, so
 * adapters only need to check for a value below zero. NetworkErrorPacket stands in for a response
 * when the transfer itself failed.
 */
using System;
using System.Collections.Generic;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;

namespace Obbelix.Protocols.Adapters {


	/// <summary>
	/// Common class for protocol adapters (sessions).
	/// </summary>
	/// <remarks>
	/// Contains base classes for using with packaged (data-content) protocols.
	/// </remarks>
	public abstract partial class PacketAdapter {

		/// <summary>
		/// Raised in the event of an invalid data format.
		/// </summary>
		public sealed class BadContentException: ApplicationException {

			/// <summary>
			/// Exception constructor.
			/// </summary>
			public BadContentException() { }
		}


		/// <summary>
		/// Base protocol packet class.
		/// </summary>
		public abstract class BasePacket {

			/// <summary>
			/// Packet constructor.
			/// </summary>
			protected BasePacket() { }
		}


		/// <summary>
		/// The base class of the protocol output packet.
		/// </summary>
		public abstract class BaseOutgoingPacket {

			/// <summary>
			/// A method for converting header fields and packet data to a sequence of bytes.
			/// </summary>
			/// <param name="dest">List of target bytes.</param>
			/// <exception cref="ArgumentNullException">The dest argument is null.</exception>
			public virtual void Encode(List<byte> dest) {
				// Overrides call this base first, so a null destination is rejected before any
				// bytes are appended.
				if (dest == null) {
					throw new ArgumentNullException("dest");
				}
			}
		}


		/// <summary>
		/// The base class of the protocol response packet.
		/// </summary>
		public abstract class BaseIncomingPacket: BasePacket {

			/// <summary>
			/// Response request packet.
			/// </summary>
			public BaseOutgoingPacket Request { get; private set; }


			/// <summary>
			/// Virtual method of decoding the content part.
			/// </summary>
			/// <remarks>
			/// In the event of decoding errors, the method should throw an BadContentException.
			/// </remarks>
			/// <param name="data">Data for decoding.</param>
			/// <param name="offset">Start offset.</param>
			/// <exception cref="BadContentException"/>
			protected virtual void Decode(byte[] data, ref int offset) {
				// Overrides call base.Decode first, so these argument checks run before any field
				// is read. An offset equal to the length is allowed and leaves no bytes to read.
				if (data == null) {
					throw new ArgumentNullException("data");
				}

				if (offset < 0
					|| offset > data.Length) {
					throw new ArgumentOutOfRangeException("offset");
				}
			}


			/// <summary>
			/// Decoding method.
			/// </summary>
			/// <param name="request">Request packet.</param>
			/// <param name="data">Data for decoding.</param>
			/// <param name="offset">Start offset.</param>
			/// <returns>The result of the decoding as a new offset or a negative value on decoding error.</returns>
			/// <exception cref="ArgumentNullException">Request is null.</exception>
			public int Decode(BaseOutgoingPacket request, byte[] data, int offset) {
				if (request == null) {
					throw new ArgumentNullException("request");
				}

				// The request is recorded before decoding, so it stays set even when decoding
				// fails.
				Request = request;

				try {
					// Processing returns a new offset for continued decoding operations
					Decode(data, ref offset);
					// The returned offset points just past the last consumed byte, so a caller can
					// go on decoding from there.
					return offset;
				} catch (BadContentException) {
					// In the event of a data format error, a negative offset will be returned
				} catch (IndexOutOfRangeException) {
					// Various indexing errors are also considered invalid data format
				}

				// Only the two caught exception types become -1; others, such as the argument
				// checks in the protected Decode, reach the caller.
				return -1;
			}
		}


		/// <summary>
		/// Network error protocol representation class.
		/// </summary>
		/// <remarks>
		/// There are situations when data cannot be exchanged between devices at the data link level.
		/// </remarks>
		public sealed class NetworkErrorPacket: BaseIncomingPacket {

			/// <summary>
			/// Error code.
			/// </summary>
			public PacketTransferError Error { get; private set; }


			/// <summary>
			/// Packet constructor.
			/// </summary>
			/// <param name="error">Transfer error code.</param>
			public NetworkErrorPacket(PacketTransferError error) {
				this.Error = error;
			}


			/// <summary>
			/// Current exception error description.
			/// </summary>
			/// <returns>Transfer error description.</returns>
			/// <exception cref="System.InvalidOperationException">Unknown error.</exception>
			public override string ToString() {
				// Maps each handled transfer error to a short text. Any other PacketTransferError
				// value throws, so each new error kind needs its own case here.
				switch (this.Error) {
					case PacketTransferError.Canceled:
						return "Canceled";
					case PacketTransferError.ValidationFail:
						return "Bad response";
					case PacketTransferError.ConnectionNotOpened:
						return "Not connected";
					case PacketTransferError.ReadTimeout:
						return "Read timeout";
					case PacketTransferError.WriteTimeout:
						return "Write timeout";
					default:
						throw new InvalidOperationException("unknown error");
				} // switch
			}
		}

	}
}
