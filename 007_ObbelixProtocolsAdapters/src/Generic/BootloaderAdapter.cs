/*
 * Implements a framed serial bootloader protocol on top of PacketAdapter. Outgoing packet classes
 * write their own body. EncodePacket wraps that body in a header holding the command, length and
 * SessionToken, and ends it with an additive checksum. TransactionCheckup tells the transfer when
 * a received frame is whole and its checksum matches, and DecodePacket strips the frame and picks
 * a response class by command code. A request and its response class are paired by carrying the
 * same CommandAttribute value. The nested Zone, PageZone and Section types hold the memory layout
 * reported by the authorization response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;

namespace Obbelix.Protocols.Adapters.Generic {
	/// <summary>
	/// Implementation of the bootloader protocol over a serial line.
	/// </summary>
	public sealed class BootloaderAdapter: PacketAdapter {

		/// <summary>
		/// Default index of the baud rate.
		/// </summary>
		public const int DEFAULT_BAUD_RATE = 0;

		/// <summary>
		/// Default serial port options.
		/// </summary>
		public const string DEFAULT_COM_OPTIONS = "9600 8N1";

		/// <summary>
		/// First byte of each packet.
		/// </summary>
		private const byte PACKET_START_SIGN = 0xAA;

		/// <summary>
		/// Supported baud rates.
		/// </summary>
		public static readonly int[] BAUD_RATES = new int[] { 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };

		/// <summary>
		/// Response packet types with their own content.
		/// </summary>
		private static readonly Type[] RegisteredPacketTypes = new Type[] {
			typeof(AuthorizeIncomingPacket),
			typeof(ReadBlockIncomingMessage)
		};


		/// <summary>
		/// Calculates the additive checksum.
		/// </summary>
		/// <param name="data">Data bytes.</param>
		/// <param name="start">Start index.</param>
		/// <param name="size">Number of bytes.</param>
		/// <returns>Checksum.</returns>
		private static byte Checksum(IList<byte> data, int start, int size) {
			// The sum is kept in a byte, so it wraps modulo 256 in the default unchecked context:
			// 0xF0 + 0x20 gives 0x10.
			byte sum = 0;

			// Indexes run from start up to but not including start + size, and the caller must
			// keep that range inside data.
			for (int i = start; i < start + size; i++) {
				sum += data[i];
			}

			return sum;
		}


		/// <summary>
		/// Token of the current session.
		/// </summary>
		public uint SessionToken { get; set; }


		/// <summary>
		/// Builds a sequence of bytes for transmission.
		/// </summary>
		/// <param name="request">Request packet.</param>
		/// <returns>Data for sending.</returns>
		protected override byte[] EncodePacket(BaseOutgoingPacket request) {
			// The request body is encoded first so that its length is known before the header is
			// built.
			List<byte> content = new List<byte>();
			request.Encode(content);

			List<byte> packet = new List<byte>();
			// BitConverter writes in machine byte order. On a little-endian machine, Authorize
			// 0x04AA goes out as AA 04, so every frame begins with PACKET_START_SIGN, which
			// DecodePacket and TransactionCheckup search for.
			packet.AddRange(BitConverter.GetBytes((ushort)CommandAttribute.Get(request.GetType())));
			// The length field counts the body plus the four token bytes. A 6-byte body gives 10,
			// and the whole frame is then 2 + 2 + 10 + 1 = 15 bytes, matching the length + 5 that
			// TransactionCheckup waits for.
			packet.AddRange(BitConverter.GetBytes((ushort)(content.Count + 4)));
			// Every frame carries the token's value at the moment of encoding.
			packet.AddRange(BitConverter.GetBytes(this.SessionToken));
			packet.AddRange(content);
			// The checksum covers every byte already in the list, header included, and is appended
			// as the final byte.
			packet.Add(Checksum(packet, 0, packet.Count));

			return packet.ToArray();
		}


		/// <summary>
		/// Decodes packet by sequence of bytes.
		/// </summary>
		/// <param name="request">Request packet.</param>
		/// <param name="data">Sequence of bytes.</param>
		/// <returns>Decoded response packet or null on error.</returns>
		protected override BaseIncomingPacket DecodePacket(BaseOutgoingPacket request, byte[] data) {
			// Works on a copy so that bytes can be removed from the front while scanning.
			List<byte> packet = new List<byte>(data);

			// Skip bytes before the start of the packet
			while (packet.Count > 0 && packet[0] != PACKET_START_SIGN) {
				// Noise before the first start byte is dropped.
				packet.RemoveAt(0);
			}

			// The first two bytes are read as the command code; their low byte is the start sign,
			// matching the CommandCode values that all end in AA.
			CommandCode command_code = (CommandCode)BitConverter.ToUInt16(packet.ToArray(), 0);

			// Remove header and checksum
			packet.RemoveRange(0, 4);
			// After the four command and length bytes and the trailing checksum are removed, the
			// rest goes to the response class, whose base Decode reads a two-byte status from its
			// start.
			packet.RemoveAt(packet.Count - 1);

			IncomingPacket response;

			// More than two bytes means content follows the status, so a registered class for this
			// command is needed. Two bytes or fewer go to ErrorIncomingPacket, which reads only
			// the status.
			if (packet.Count > 2) {
				// The response class is found by matching its CommandAttribute with the received
				// command; for example, Read selects ReadBlockIncomingMessage.
				Type type = RegisteredPacketTypes
					.Where(reg => CommandAttribute.Get(reg) == command_code)
					.FirstOrDefault();

				if (type == null) {
					// A command with content but no registered response class counts as a decoding
					// failure, which Transaction reports as ValidationFail.
					return null;
				}

				// Registered types are created through their parameterless constructor, so every
				// entry in RegisteredPacketTypes needs one.
				response = (IncomingPacket)Activator.CreateInstance(type);
			} else {
				// Only the status is present
				response = new ErrorIncomingPacket(command_code);
			}

			// Decode returns -1 for malformed content, including a status-only frame shorter than
			// two bytes.
			if (response.Decode(request, packet.ToArray(), 0) < 0) {
				return null;
			}

			return response;
		}


		/// <summary>
		/// Verification of consistency with the current data exchange transaction.
		/// </summary>
		/// <param name="send">Sent data.</param>
		/// <param name="recv">Response data.</param>
		/// <returns>Transaction status.</returns>
		protected override PacketTransferStatus TransactionCheckup(byte[] send, byte[] recv) {
			// Passed to the transfer as its checkup callback in Transaction; it inspects the bytes
			// received so far.
			int start = 0;

			// Bytes before the start sign are ignored, as in DecodePacket.
			while (start < recv.Length && recv[start] != PACKET_START_SIGN) {
				start++;
			}

			int received = recv.Length - start;

			// The two command bytes and the two length bytes must all be present before the length
			// can be read.
			if (received < 4) {
				return PacketTransferStatus.Incomplete;
			}

			// The length sits two bytes after the start sign and is read in machine byte order, as
			// EncodePacket writes it.
			ushort length = BitConverter.ToUInt16(recv, start + 2);

			// A full frame is 2 command bytes, 2 length bytes, length further bytes and 1 checksum
			// byte, so a length of 10 needs 15 bytes.
			if (received < length + 5) {
				return PacketTransferStatus.Incomplete;
			}

			// The byte at start + length + 4 is the last byte of a full frame, and it is compared
			// with the sum of every byte received before it.
			if (recv[start + length + 4] == Checksum(recv, start, received - 1)) {
				return PacketTransferStatus.Complete;
			}

			// A frame of full length whose checksum differs is reported as invalid rather than
			// incomplete.
			return PacketTransferStatus.Invalid;
		}


		/// <summary>
		/// Memory zone.
		/// </summary>
		public class Zone {

			/// <summary>
			/// First address of the zone.
			/// </summary>
			public readonly uint StartAddress;

			/// <summary>
			/// Last address of the zone.
			/// </summary>
			public readonly uint EndAddress;


			/// <summary>
			/// Zone constructor.
			/// </summary>
			/// <param name="sa">First address.</param>
			/// <param name="se">Last address.</param>
			/// <exception cref="ArgumentOutOfRangeException">First address is greater than last.</exception>
			public Zone(uint sa, uint se) {
				// Addresses are inclusive at both ends, so equal addresses form a one-byte zone
				// and 0x1000 to 0x1FFF has a Size of 0x1000.
				if (sa > se) {
					throw new ArgumentOutOfRangeException("invalid zone indexes");
				}

				this.StartAddress = sa;
				this.EndAddress = se;
			}


			/// <summary>
			/// Size of the zone in bytes.
			/// </summary>
			public uint Size { get { return this.EndAddress - this.StartAddress + 1u; } }


			public override string ToString() {
				// Both ends are formatted as pointers by StringHelper.
				return string.Format("{0} - {1}", StringHelper.ToPointerString(this.StartAddress), StringHelper.ToPointerString(this.EndAddress));
			}
		}


		/// <summary>
		/// Memory zone with a page size.
		/// </summary>
		public sealed class PageZone: Zone {

			/// <summary>
			/// Size of the page.
			/// </summary>
			public int PageSize;


			/// <summary>
			/// Zone constructor.
			/// </summary>
			/// <param name="sa">First address.</param>
			/// <param name="se">Last address.</param>
			/// <param name="ps">Page size.</param>
			/// <exception cref="ArgumentOutOfRangeException">Invalid addresses or page size.</exception>
			public PageZone(uint sa, uint se, int ps): base(sa, se) {
				// The page size must be positive; the base constructor has already checked the
				// addresses.
				if (ps <= 0) {
					throw new ArgumentOutOfRangeException("invalid zone page size");
				}

				this.PageSize = ps;
			}


			public override string ToString() {
				// Appends the page size in brackets after the address range.
				return string.Format("{0} [{1}]", base.ToString(), this.PageSize);
			}
		}


		/// <summary>
		/// Named memory section.
		/// </summary>
		public sealed class Section {

			/// <summary>
			/// Section name.
			/// </summary>
			public readonly string Name;

			/// <summary>
			/// Section zones.
			/// </summary>
			public readonly Zone[] Zones;

			/// <summary>
			/// Section selection flag.
			/// </summary>
			public readonly bool Selected;


			/// <summary>
			/// Section constructor.
			/// </summary>
			/// <param name="name">Section name.</param>
			/// <param name="zones">Section zones.</param>
			/// <param name="selected">Selection flag.</param>
			/// <exception cref="ArgumentNullException">Name is empty or zones are missing.</exception>
			public Section(string name, Zone[] zones, bool selected) {
				// A section needs a non-blank name and a zone array with no null entries; an empty
				// array is accepted.
				if (string.IsNullOrWhiteSpace(name)
					|| zones == null
					|| zones.Any(x => x == null)) {
					throw new ArgumentNullException("invalid section params");
				}

				this.Selected = selected;
				// The name is stored trimmed, so ' Flash ' becomes 'Flash'.
				this.Name = name.Trim();
				// The array reference is stored as given, not copied.
				this.Zones = zones;
			}


			/// <summary>
			/// Total size of all zones.
			/// </summary>
			public int TotalSize { get { return (int)this.Zones.Sum(x => (long)x.Size); } }


			public override string ToString() {
				return string.Format("{0} [{1}]", this.Name, StringHelper.ToTrafficString(this.TotalSize));
			}
		}


		/// <summary>
		/// An attribute of a bootloader command.
		/// </summary>
		[AttributeUsage(AttributeTargets.Class)]
		public sealed class CommandAttribute: GenericEnumAttribute {

			/// <summary>
			/// Command code.
			/// </summary>
			public CommandCode Command { get { return (CommandCode)this.value; } }


			/// <summary>
			/// Attribute constructor.
			/// </summary>
			/// <param name="command">Command code.</param>
			public CommandAttribute(CommandCode command): base(command) { }


			/// <summary>
			/// Gets the attribute value by type.
			/// </summary>
			/// <param name="type">Packet class with attribute.</param>
			/// <returns>Command code.</returns>
			public static CommandCode Get(Type type) {
				// The enum value stored by the base attribute is read back and cast to
				// CommandCode.
				return (CommandCode)GenericEnumAttribute.GetInternal<CommandAttribute>(type);
			}
		}


		/// <summary>
		/// Base class of the bootloader response packet.
		/// </summary>
		public abstract class IncomingPacket: BaseIncomingPacket {

			/// <summary>
			/// Response status.
			/// </summary>
			public StatusCode Status { get; protected set; }


			/// <summary>
			/// Every bootloader response starts with a two-byte status. Subclasses call this first
			/// so that their own fields are read after it.
			/// </summary>
			protected override void Decode(byte[] data, ref int offset) {
				base.Decode(data, ref offset);

				// Fewer than two remaining bytes is malformed content, which the public Decode
				// turns into -1.
				if (data.Length - offset < 2) {
					throw new BadContentException();
				}

				this.Status = (StatusCode)BitConverter.ToUInt16(data, offset);
				// Advancing the offset leaves it at the first content byte for subclasses.
				offset += 2;
			}
		}


		/// <summary>
		/// Response packet without content.
		/// </summary>
		public sealed class ErrorIncomingPacket: IncomingPacket {

			/// <summary>
			/// Command of the response.
			/// </summary>
			public CommandCode Command { get; private set; }


			/// <summary>
			/// Packet constructor.
			/// </summary>
			/// <param name="command">Command code.</param>
			public ErrorIncomingPacket(CommandCode command) {
				// Keeps the received command so that callers can tell which request produced a
				// status-only answer.
				this.Command = command;
			}
		}


		/// <summary>
		/// Authorization response packet.
		/// </summary>
		[Command(CommandCode.Authorize)]
		public sealed class AuthorizeIncomingPacket: IncomingPacket {

			/// <summary>
			/// Size of the device buffer.
			/// </summary>
			public int BufferSize { get; private set; }

			/// <summary>
			/// Index of the maximum baud rate.
			/// </summary>
			public int MaxBaudRate { get; private set; }

			/// <summary>
			/// Memory sections.
			/// </summary>
			public Section[] Sections { get; private set; }

			/// <summary>
			/// Memory zones with page sizes.
			/// </summary>
			public PageZone[] PageSizes { get; private set; }

			/// <summary>
			/// Name of the microcontroller.
			/// </summary>
			public string McuName { get; private set; }

			/// <summary>
			/// Version of the bootloader.
			/// </summary>
			public string BootVersion { get; private set; }


			/// <summary>
			/// Parses a block of zero-terminated strings prefixed with its length.
			/// </summary>
			/// <param name="data">Data for decoding.</param>
			/// <param name="offset">Start offset.</param>
			/// <returns>Parsed strings.</returns>
			private static string[] ParseZeroStrings(byte[] data, ref int offset) {
				// The first byte is the byte length of the whole string block, not a count of
				// strings.
				byte length = data[offset++];
				List<string> strings = new List<string>();
				int start = offset;

				// Each zero byte ends one string, and bytes after the last zero in the block do
				// not form a string. Example: length 6 with 'AB',0,'CD',0 gives ['AB', 'CD'].
				for (int i = start; i < offset + length; i++) {
					if (data[i] == 0) {
						string text = Encoding.ASCII.GetString(data, start, i - start);

						// Empty or blank strings, such as two zeros in a row, make the content
						// invalid.
						if (string.IsNullOrWhiteSpace(text)) {
							throw new BadContentException();
						}

						strings.Add(text);
						// The next string starts right after the terminator.
						start = i + 1;
					}
				}

				// The offset moves past the whole block, whatever was parsed, so the caller
				// continues at the next field.
				offset += length;
				return strings.ToArray();
			}


			/// <summary>
			/// Checks that the data holds the given number of bytes from the offset.
			/// </summary>
			/// <param name="data">Data for decoding.</param>
			/// <param name="offset">Start offset.</param>
			/// <param name="size">Number of bytes.</param>
			private static void RequireBytes(byte[] data, int offset, int size) {
				// Rejecting an offset past the end first keeps data.Length - offset from going
				// negative in the size test.
				if (offset < 0 || offset > data.Length || data.Length - offset < size) {
					throw new BadContentException();
				}
			}


			protected override void Decode(byte[] data, ref int offset) {
				base.Decode(data, ref offset);

				// The fixed head is 7 bytes: 4 bytes of selection flags, 2 bytes of buffer size
				// and 1 byte of baud-rate index.
				RequireBytes(data, offset, 7);

				// Each bit selects one section, in the order of the section names parsed below;
				// the bits are applied at the end.
				uint selection_flags = BitConverter.ToUInt32(data, offset);
				offset += 4;

				this.BufferSize = BitConverter.ToUInt16(data, offset);
				offset += 2;

				this.MaxBaudRate = data[offset++];

				// The index must address BAUD_RATES, so only 0 to 7 are accepted, and 7 means
				// 921600.
				if (this.MaxBaudRate >= BAUD_RATES.Length) {
					throw new BadContentException();
				}

				string[] strings = ParseZeroStrings(data, ref offset);

				// The first string block must hold exactly two strings: the MCU name and the
				// bootloader version.
				if (strings.Length != 2) {
					throw new BadContentException();
				}

				this.McuName = strings[0];
				this.BootVersion = strings[1];

				// Section names
				strings = ParseZeroStrings(data, ref offset);

				// Duplicate section names are rejected before ToDictionary, which would otherwise
				// fail on a repeated key with a different exception.
				if (strings.Distinct().Count() != strings.Length) {
					throw new BadContentException();
				}

				// Zones are gathered per name, so zone entries may arrive in any section order.
				Dictionary<string, List<Zone>> zones = strings.ToDictionary(name => name, name => new List<Zone>());

				RequireBytes(data, offset, 1);
				// The count byte is the table size in bytes, and each entry is 9 bytes (1 section
				// index, 4 for the first address, 4 for the last), so 27 gives three entries.
				int count = data[offset++] / 9;
				// The whole table is checked once, so the loop can read without further bounds
				// checks.
				RequireBytes(data, offset, count * 9);

				for (int i = 0; i < count; i++) {
					byte section_index = data[offset++];

					// The section index is the position of a name in the section name block.
					if (section_index >= strings.Length) {
						throw new BadContentException();
					}

					uint first_address = BitConverter.ToUInt32(data, offset);
					offset += 4;

					uint last_address = BitConverter.ToUInt32(data, offset);
					offset += 4;

					// Checked here so that a reversed range becomes BadContentException instead of
					// the ArgumentOutOfRangeException that Zone throws.
					if (first_address > last_address) {
						throw new BadContentException();
					}

					zones[strings[section_index]].Add(new Zone(first_address, last_address));
				}

				RequireBytes(data, offset, 1);
				// Page entries are 10 bytes each (2 for page size, 4 for the first address, 4 for
				// the last), and the count byte is again a size in bytes.
				count = data[offset++] / 10;
				RequireBytes(data, offset, count * 10);
				this.PageSizes = new PageZone[count];

				for (int i = 0; i < count; i++) {
					ushort size_of_page = BitConverter.ToUInt16(data, offset);
					offset += 2;

					uint first_address = BitConverter.ToUInt32(data, offset);
					offset += 4;

					uint last_address = BitConverter.ToUInt32(data, offset);
					offset += 4;

					// A zero page size or a reversed range is rejected here for the same reason,
					// since PageZone would throw a different exception.
					if (size_of_page == 0 || first_address > last_address) {
						throw new BadContentException();
					}

					this.PageSizes[i] = new PageZone(first_address, last_address, size_of_page);
				}

				// Sections follow the order of the names, so Sections[i] pairs with bit i of the
				// flags.
				this.Sections = new Section[strings.Length];

				for (int i = 0; i < strings.Length; i++) {
					// The lowest bit is tested and then shifted away, so flags 0b101 with three
					// sections select the first and third sections. Sections after the 32nd always
					// get false.
					this.Sections[i] = new Section(strings[i], zones[strings[i]].ToArray(), (selection_flags & 1u) != 0u);
					selection_flags >>= 1;
				}
			}
		}


		/// <summary>
		/// Response packet with read data.
		/// </summary>
		[Command(CommandCode.Read)]
		public sealed class ReadBlockIncomingMessage: IncomingPacket {

			/// <summary>
			/// Read data.
			/// </summary>
			public byte[] Data { get; private set; }


			protected override void Decode(byte[] data, ref int offset) {
				base.Decode(data, ref offset);

				// All bytes after the status are the read data, so the array can be empty.
				this.Data = new byte[data.Length - offset];
				Array.Copy(data, offset, this.Data, 0, this.Data.Length);
				offset += this.Data.Length;
			}
		}


		/// <summary>
		/// Base class of the bootloader request packet.
		/// </summary>
		public abstract class OutgoingPacket: BaseOutgoingPacket {
		}


		/// <summary>
		/// Authorization request packet.
		/// </summary>
		[Command(CommandCode.Authorize)]
		public sealed class AuthorizeOutgoingPacket: OutgoingPacket {

			public override void Encode(List<byte> dest) {
				base.Encode(dest);
				// The body is a single fixed 32-bit value written in machine byte order.
				dest.AddRange(BitConverter.GetBytes(4110662220u));
			}
		}


		/// <summary>
		/// Request packet for writing a data block.
		/// </summary>
		[Command(CommandCode.Write)]
		public sealed class WriteBlockOutgoingPacket: OutgoingPacket {

			/// <summary>
			/// Kept as the caller's enumeration and enumerated only when Encode runs, so changes
			/// made to it before sending are included.
			/// </summary>
			private readonly IEnumerable<byte> data;


			/// <summary>
			/// Write options.
			/// </summary>
			public OptionFlags Options { get; set; }

			/// <summary>
			/// Target address.
			/// </summary>
			public uint Address { get; set; }


			/// <summary>
			/// Packet constructor.
			/// </summary>
			/// <param name="data">Data to write.</param>
			/// <exception cref="ArgumentNullException">Data is null.</exception>
			public WriteBlockOutgoingPacket(IEnumerable<byte> data) {
				if (data == null) {
					throw new ArgumentNullException("data");
				}

				this.data = data;
			}


			public override void Encode(List<byte> dest) {
				base.Encode(dest);
				// Body layout: 2 bytes of options, a 4-byte address, then the raw data bytes.
				dest.AddRange(BitConverter.GetBytes((ushort)this.Options));
				dest.AddRange(BitConverter.GetBytes(this.Address));
				dest.AddRange(this.data);
			}


			/// <summary>
			/// Write options.
			/// </summary>
			[Flags]
			public enum OptionFlags {
				None = 0,
				/// <summary>
				/// Flags combine bitwise and Encode sends them as 16 bits; for example,
				/// ClearPageTop | ClearPageBottom is 5.
				/// </summary>
				ClearPageTop = 1,
				Reserved1 = 2,
				ClearPageBottom = 4,
				Reserved2 = 8
			}
		}


		/// <summary>
		/// Request packet for reading a data block.
		/// </summary>
		[Command(CommandCode.Read)]
		public sealed class ReadBlockOutgoingPacket: OutgoingPacket {

			/// <summary>
			/// Source address.
			/// </summary>
			public uint Address { get; set; }

			/// <summary>
			/// Number of bytes to read.
			/// </summary>
			public int Size { get; set; }


			public override void Encode(List<byte> dest) {
				base.Encode(dest);
				// Body layout: a 4-byte address, then a 2-byte size.
				dest.AddRange(BitConverter.GetBytes(this.Address));

				// The size must fit the 16-bit field, so 70000 throws ArgumentOutOfRangeException.
				if (this.Size < 0 || this.Size > ushort.MaxValue) {
					throw new ArgumentOutOfRangeException("size");
				}

				dest.AddRange(BitConverter.GetBytes((ushort)this.Size));
			}
		}


		/// <summary>
		/// Request packet for leaving the bootloader.
		/// </summary>
		[Command(CommandCode.Exit)]
		public sealed class ExitOutgoingPacket: OutgoingPacket {
		}


		/// <summary>
		/// Request packet for changing the baud rate.
		/// </summary>
		[Command(CommandCode.Speed)]
		public sealed class ChangeSpeedOutgoingPacket: OutgoingPacket {

			private readonly byte speedIndex;


			/// <summary>
			/// Packet constructor.
			/// </summary>
			/// <param name="speedIndex">Index of the baud rate.</param>
			/// <exception cref="ArgumentOutOfRangeException">Index is out of range.</exception>
			public ChangeSpeedOutgoingPacket(int speedIndex) {
				// The index is checked against BAUD_RATES, so it fits in one byte; for example, 4
				// selects 115200.
				if (speedIndex < 0 || speedIndex >= BAUD_RATES.Length) {
					throw new ArgumentOutOfRangeException("speedIndex");
				}

				this.speedIndex = (byte)speedIndex;
			}


			public override void Encode(List<byte> dest) {
				base.Encode(dest);
				// The body is only the one-byte index.
				dest.Add(this.speedIndex);
			}
		}


		/// <summary>
		/// Ping request packet.
		/// </summary>
		[Command(CommandCode.Ping)]
		public sealed class PingOutgoingPacket: OutgoingPacket {
		}


		/// <summary>
		/// Bootloader command codes.
		/// </summary>
		public enum CommandCode {
			/// <summary>
			/// The low byte of every code is 0xAA, the start sign, and the high byte tells the
			/// commands apart.
			/// </summary>
			Authorize = 0x04AA,
			Ping = 0x1FAA,
			Speed = 0x2DAA,
			Write = 0x3CAA,
			Read = 0x47AA,
			Exit = 0x58AA
		}


		/// <summary>
		/// Response status codes.
		/// </summary>
		public enum StatusCode {
			/// <summary>
			/// Values outside this list can still occur, since IncomingPacket.Decode casts the raw
			/// 16 bits.
			/// </summary>
			Success = 0,
			Data = 1,
			Token = 2
		}

	}
}
