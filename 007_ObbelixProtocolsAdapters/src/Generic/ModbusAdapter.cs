/*
 * Builds and parses MODBUS RTU frames for a PacketAdapter. EncodePacket writes the slave address,
 * the function code taken from the request type's FunctionCode attribute, the request's own Encode
 * output, and a CRC. As reply bytes arrive, TransactionCheckup works out the expected frame length
 * from the function code and byte count, and it reports Pending, Invalid or Completed.
 * DecodePacket then turns an exception reply into ErrorIncomingPacket, or it picks an incoming
 * type by function code, strips the CRC and lets that type decode the data after the two header
 * bytes. Outgoing constructors check address and count ranges before any frame is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Hash;
using Obbelix.Protocols.Helpers;

namespace Obbelix.Protocols.Adapters.Generic
{
	/// <summary>
	/// MODBUS aka MODBUS RTU
	/// https://en.wikipedia.org/wiki/Modbus#Modbus_RTU_frame_format
	/// </summary>
	public class ModbusAdapter : PacketAdapter
	{
		#region IncomingPackets

		public abstract class IncomingPacket : BaseIncomingPacket
		{ }

		/// <summary>
		/// DecodePacket creates this only when the reply's function byte has bit 7 set. Code is the
		/// byte that follows the function byte.
		/// </summary>
		public sealed class ErrorIncomingPacket : IncomingPacket
		{
			public int Code
			{ get; private set; }

			public ErrorIncomingPacket(int code)
			{ Code = code; }

			public override string ToString()
			{ return "Protocol error: " + ErrorDescription(Code); }
		}

		public abstract class BaseReadIncomingPacket : IncomingPacket
		{
			public byte[] Raw
			{ get; private set; }

			/// <summary>
			/// Expects a byte count followed by exactly that many bytes. Example: [02, AA, BB]
			/// after the header gives len 3, and the count 2 equals len - 1, so Raw becomes [AA,
			/// BB]. Input of [03, AA, BB], or fewer than 2 bytes, throws BadContentException.
			/// AfterDecode then converts Raw for the subclass.
			/// </summary>
			protected sealed override void Decode(byte[] data, ref int offset)
			{
				base.Decode(data, ref offset);
				var len = data.Length - offset;
				if (len < 0x02)
				{ throw new BadContentException(); }
				var b = data[offset++];
				if (b != (--len))
				{ throw new BadContentException(); }
				Raw = new byte[b];
				Array.Copy(data, offset, Raw, 0, b);
				AfterDecode();
			}

			protected abstract void AfterDecode();
		}

		public abstract class BaseReadBitmaskIncomingPacket : BaseReadIncomingPacket
		{
			public bool[] States
			{ get; private set; }

			/// <summary>
			/// Appends each byte's Bitmask.Parse8 result in byte order. Nothing trims States to the
			/// count that the request asked for.
			/// </summary>
			protected sealed override void AfterDecode()
			{
				var buffer = new List<bool>();
				for (var i = 0; i < Raw.Length; i++)
				{ buffer.AddRange(Bitmask.Parse8(Raw[i])); }
				States = buffer.ToArray();
			}
		}


		[FunctionCode(Functions.READ_COIL_STATUS)]
		public sealed class ReadCoilStatusIncomingPacket : BaseReadBitmaskIncomingPacket
		{ }

		[FunctionCode(Functions.READ_DISCRETE_INPUTS)]
		public sealed class ReadDiscreteInputsIncomingPacket : BaseReadBitmaskIncomingPacket
		{ }

		public abstract class BaseReadRegistersIncomingPacket : BaseReadIncomingPacket
		{
			public UInt16[] Registers
			{ get; private set; }

			protected sealed override void AfterDecode()
			{
				// An odd byte count cannot hold whole 16-bit registers. Example: Raw [12, 34, 00,
				// 05] gives Registers [0x1234, 0x0005].
				if (Raw.Length % 0x02 != 0)
				{ throw new BadContentException(); }
				// Each register arrives high byte first.
				Registers = new UInt16[Raw.Length / 0x02];
				for (var i = 0; i < Registers.Length; i++)
				{ Registers[i] = (UInt16)((Raw[i * 0x02] << 8) | Raw[i * 0x02 + 1]); }
			}
		}

		[FunctionCode(Functions.READ_HOLDING_REGISTERS)]
		public sealed class ReadHoldingRegistersIncomingPacket : BaseReadRegistersIncomingPacket
		{ }

		[FunctionCode(Functions.READ_INPUT_REGISTERS)]
		public sealed class ReadInputRegistersIncomingPacket : BaseReadRegistersIncomingPacket
		{ }

		public abstract class BaseWriteSingleIncomingPacket : IncomingPacket
		{
			public Int32 Address
			{ get; private set; }

			protected Int32 Payload
			{ get; private set; }

			/// <summary>
			/// Requires exactly 4 bytes after the header: a 16-bit address, then a 16-bit payload.
			/// It advances offset past both before the subclass reads Payload in AfterDecode.
			/// </summary>
			protected sealed override void Decode(byte[] data, ref int offset)
			{
				base.Decode(data, ref offset);
				if (data.Length - offset != 0x04)
				{ throw new BadContentException(); }
				// Both fields arrive high byte first, so each is swapped in place before it is
				// converted.
				DataHelper.Swap(data, 0x02, offset);
				Address = DataHelper.ConvertFrom<UInt16>(data, offset);
				offset += 0x02;
				DataHelper.Swap(data, 0x02, offset);
				Payload = DataHelper.ConvertFrom<UInt16>(data, offset);
				offset += 0x02;
				AfterDecode();
			}

			protected abstract void AfterDecode();
		}

		[FunctionCode(Functions.WRITE_SINGLE_COIL)]
		public sealed class WriteSingleCoilStatusIncomingPacket : BaseWriteSingleIncomingPacket
		{
			public bool State
			{ get; private set; }

			protected override void AfterDecode()
			{
				// The wire's FF 00 (on) reads 0xff00 and 00 00 (off) reads 0. Any other payload
				// value is rejected.
				switch (Payload)
				{
					case 0xff00:
						State = true;
						break;
					case 0x0000:
						State = false;
						break;
					default:
						throw new BadContentException();
				}
			}
		}

		[FunctionCode(Functions.WRITE_SINGLE_REGISTER)]
		public sealed class WriteSingleHoldingRegisterIncomingPacket : BaseWriteSingleIncomingPacket
		{
			public Int32 Value
			{ get; private set; }

			protected override void AfterDecode()
			{ Value = Payload; }
		}

		public abstract class BaseWriteMultipleIncomingPacket : IncomingPacket
		{
			public Int32 Address
			{ get; private set; }

			public Int32 Count
			{ get; private set; }

			/// <summary>
			/// Uses the same 4-byte layout as the single-write reply, but the second field is the
			/// number of coils or registers written, and no subclass hook runs afterwards.
			/// </summary>
			protected sealed override void Decode(byte[] data, ref int offset)
			{
				base.Decode(data, ref offset);
				if (data.Length - offset != 0x04)
				{ throw new BadContentException(); }
				DataHelper.Swap(data, 0x02, offset);
				Address = DataHelper.ConvertFrom<UInt16>(data, offset);
				offset += 0x02;
				DataHelper.Swap(data, 0x02, offset);
				Count = DataHelper.ConvertFrom<UInt16>(data, offset);
				offset += 0x02;
			}
		}

		[FunctionCode(Functions.WRITE_MULTIPLE_COILS)]
		public sealed class WriteMultiplyCoilStatusIncomingPacket : BaseWriteMultipleIncomingPacket
		{ }

		[FunctionCode(Functions.WRITE_MULTIPLE_REGISTERS)]
		public sealed class WriteMultipleHoldingRegistersIncomingPacket : BaseWriteMultipleIncomingPacket
		{ }

		#endregion IncomingPackets

		#region OutgoingPackets

		public abstract class OutgoingPacket : BaseOutgoingPacket
		{ }

		public abstract class BaseReadOutgoingPacket : OutgoingPacket
		{
			public readonly int Address;
			public readonly int Count;

			/// <summary>
			/// Address must be 0 to 65535 and count at least 1. Each subclass adds its own upper
			/// bound on count after this runs.
			/// </summary>
			protected BaseReadOutgoingPacket(int address, int count)
			{
				CheckMemoryAddress(address);
				if (count < 1)
				{ throw new ArgumentOutOfRangeException(nameof(count)); }
				Address = address;
				Count = count;
			}

			/// <summary>
			/// Writes the address, then the count, as two bytes each. Reversing the BitConverter
			/// output puts the high byte first on a little-endian host. Example: address 0x0010 is
			/// sent as 00 10.
			/// </summary>
			public sealed override void Encode(List<byte> dest)
			{
				base.Encode(dest);
				dest.AddRange(BitConverter.GetBytes((UInt16)Address).Reverse());
				dest.AddRange(BitConverter.GetBytes((UInt16)Count).Reverse());
			}
		}

		[FunctionCode(Functions.READ_COIL_STATUS)]
		public sealed class ReadCoilStatusOutgoingPacket : BaseReadOutgoingPacket
		{
			public ReadCoilStatusOutgoingPacket(int address, int count) : base(address, count)
			{
				// 0x07d0 is 2000 bits per request.
				if (count > 0x07d0)
				{ throw new ArgumentOutOfRangeException(nameof(count)); }
			}
		}

		[FunctionCode(Functions.READ_DISCRETE_INPUTS)]
		public sealed class ReadDiscreteInputsOutgoingPacket : BaseReadOutgoingPacket
		{
			public ReadDiscreteInputsOutgoingPacket(int address, int count) : base(address, count)
			{
				// Same 2000-bit limit as for coils.
				if (count > 0x07d0)
				{ throw new ArgumentOutOfRangeException(nameof(count)); }
			}
		}

		[FunctionCode(Functions.READ_HOLDING_REGISTERS)]
		public sealed class ReadHoldingRegistersOutgoingPacket : BaseReadOutgoingPacket
		{
			public ReadHoldingRegistersOutgoingPacket(int address, int count) : base(address, count)
			{
				// 0x007d is 125 registers per request.
				if (count > 0x007d)
				{ throw new ArgumentOutOfRangeException(nameof(count)); }
			}
		}

		[FunctionCode(Functions.READ_INPUT_REGISTERS)]
		public sealed class ReadInputRegistersOutgoingPacket : BaseReadOutgoingPacket
		{
			public ReadInputRegistersOutgoingPacket(int address, int count) : base(address, count)
			{
				if (count > 0x007d)
				{ throw new ArgumentOutOfRangeException(nameof(count)); }
			}
		}

		public abstract class BaseWriteSingleOutgoingPacket : OutgoingPacket
		{
			public readonly int Address;

			/// <summary>
			/// The 16-bit value written after the address. Subclasses supply it.
			/// </summary>
			protected abstract int Payload
			{ get; }

			protected BaseWriteSingleOutgoingPacket(int address)
			{
				CheckMemoryAddress(address);
				Address = address;
			}

			public sealed override void Encode(List<byte> dest)
			{
				base.Encode(dest);
				dest.AddRange(BitConverter.GetBytes((UInt16)Address).Reverse());
				dest.AddRange(BitConverter.GetBytes((UInt16)Payload).Reverse());
			}
		}

		[FunctionCode(Functions.WRITE_SINGLE_COIL)]
		public sealed class WriteSingleCoilStatusOutgoingPacket : BaseWriteSingleOutgoingPacket
		{
			public readonly bool State;

			public WriteSingleCoilStatusOutgoingPacket(int address, bool state) : base(address)
			{ State = state; }

			/// <summary>
			/// 0xff00 means on and 0x0000 means off, so Encode sends FF 00 or 00 00.
			/// </summary>
			protected override int Payload
			{
				get
				{
					if (State)
					{ return 0xff00; }
					return 0x0000;
				}
			}
		}

		[FunctionCode(Functions.WRITE_SINGLE_REGISTER)]
		public sealed class WriteSingleHoldingRegisterOutgoingPacket : BaseWriteSingleOutgoingPacket
		{
			public readonly int Value;

			public WriteSingleHoldingRegisterOutgoingPacket(int address, int value) : base(address)
			{
				// Encode casts Payload to UInt16, so this range check keeps the value from being
				// cut short.
				if (value < 0 || value > UInt16.MaxValue)
				{ throw new ArgumentOutOfRangeException(nameof(value)); }
				Value = value;
			}

			protected override int Payload
			{ get { return Value; } }
		}

		public abstract class BaseWriteMultipleOutgoingPacket : OutgoingPacket
		{
			public readonly int Address;

			protected abstract byte[] Payload
			{ get; }

			protected abstract int Count
			{ get; }

			protected BaseWriteMultipleOutgoingPacket(int address)
			{
				CheckMemoryAddress(address);
				Address = address;
			}

			/// <summary>
			/// The frame data is the address, the count, a one-byte byte count and the payload
			/// bytes. Payload is read once into data. A payload over 255 bytes throws, because its
			/// length cannot fit in the count byte; by then the address and count have already been
			/// appended to dest.
			/// </summary>
			public sealed override void Encode(List<byte> dest)
			{
				base.Encode(dest);
				var data = Payload;
				dest.AddRange(BitConverter.GetBytes((UInt16)Address).Reverse());
				dest.AddRange(BitConverter.GetBytes((UInt16)Count).Reverse());
				if (data.Length > byte.MaxValue)
				{ throw new InvalidOperationException(); }
				dest.Add((byte)data.Length);
				dest.AddRange(data);
			}
		}

		[FunctionCode(Functions.WRITE_MULTIPLE_COILS)]
		public sealed class WriteMultipleCoilStatusOutgoingPacket : BaseWriteMultipleOutgoingPacket
		{
			public readonly bool[] States;

			public WriteMultipleCoilStatusOutgoingPacket(int address, params bool[] states) : base(address)
			{
				if (states == null)
				{ throw new ArgumentNullException(nameof(states)); }
				if (states.Length < 1 || states.Length > 0x07d0)
				{ throw new ArgumentOutOfRangeException(nameof(states)); }
				States = states;
			}

			protected override byte[] Payload
			{
				get
				{
					// Packs eight states per byte, and the last byte holds the remainder. Example:
					// 10 states give one byte from states 0-7 and one from states 8-9, where count
					// drops to 2. The limit of 2000 states yields at most 250 bytes.
					var count = 8;
					var buffer = new List<byte>();
					for (var i = 0; i < States.Length; i += 8)
					{
						if (count > States.Length - i)
						{ count = States.Length - i; }
						buffer.Add(Bitmask.Make8(States, count, i));
					}
					return buffer.ToArray();
				}
			}

			protected override int Count
			{ get { return States.Length; } }
		}

		[FunctionCode(Functions.WRITE_MULTIPLE_REGISTERS)]
		public sealed class WriteMultipleHoldingRegistersOutgoingPacket : BaseWriteMultipleOutgoingPacket
		{
			public readonly UInt16[] Values;
			public readonly byte[] Raw;

			public WriteMultipleHoldingRegistersOutgoingPacket(int address, params byte[] raw) : base(address)
			{
				// Accepts 1 to 246 bytes. An odd length is resized to count + 1 with a 0x00 fill,
				// so every register has two bytes. Example: [AA, BB, CC] becomes [AA, BB, CC, 00],
				// and Values becomes [0xAABB, 0xCC00].
				var count = raw.Length;
				if (count < 1 || count > 0x00f6)
				{ throw new ArgumentOutOfRangeException(nameof(raw)); }
				if (count % 0x02 != 0)
				{ DataHelper.ResizeArray(ref raw, count + 1, (byte)0x00); }
				Raw = raw;
				Values = new UInt16[Raw.Length / 0x02];
				for (var i = 0; i < Values.Length; i++)
				{ Values[i] = (UInt16)((Raw[i * 0x02] << 8) | Raw[i * 0x02 + 1]); }
			}

			/// <summary>
			/// Takes 1 to 123 register values, each 0 to 65535. Raw is built from each value's
			/// DataHelper.ConvertTo bytes in reverse order. Count is the number of values, not the
			/// number of bytes.
			/// </summary>
			public WriteMultipleHoldingRegistersOutgoingPacket(int address, params int[] values) : base(address)
			{
				var count = values.Length;
				if (count < 1 || count > 123)
				{ throw new ArgumentOutOfRangeException(nameof(values)); }
				Values = new UInt16[values.Length];
				var temp = new List<byte>();
				for (var i = 0; i < values.Length; i++)
				{
					var val = values[i];
					if (val < 0 || val > UInt16.MaxValue)
					{ throw new ArgumentOutOfRangeException(nameof(values)); }
					Values[i] = (UInt16)val;
					temp.AddRange(DataHelper.ConvertTo(Values[i]).Reverse());
				}
				Raw = temp.ToArray();
			}

			protected override byte[] Payload
			{ get { return Raw; } }

			protected override int Count
			{ get { return Values.Length; } }
		}

		#endregion OutgoingPackets

		protected static class Functions
		{
			/// <summary>
			/// These codes are matched against FunctionCode attributes, and TransactionCheckup
			/// compares them with the request's function byte.
			/// </summary>
			public const int
				READ_COIL_STATUS			= 0x01,
				READ_DISCRETE_INPUTS		= 0x02,
				READ_HOLDING_REGISTERS		= 0x03,
				READ_INPUT_REGISTERS		= 0x04,
				WRITE_SINGLE_COIL			= 0x05,
				WRITE_SINGLE_REGISTER		= 0x06,
				WRITE_MULTIPLE_COILS		= 0x0f,
				WRITE_MULTIPLE_REGISTERS	= 0x10;
		}


		/// <summary>
		/// ADDRESS_MAXIMUM bounds the Address property. Replies from ADDRESS_BROADCAST are accepted
		/// as well as replies from Address.
		/// </summary>
		public const UInt32
			ADDRESS_MAXIMUM	= 0x00f7,
			ADDRESS_BROADCAST	= 0x0000;
		private const int
			MAX_PACKET_SIZE			= 0x0100;
		public const int
			MAX_PAYLOAD_SIZE			= 0x00fc,
			REGISTER_SIZE			= 0x04 / 0x02;
		/// <summary>
		/// FIELD_SIZE_ALL is the 4 bytes of framing around the data: address, function and a
		/// two-byte CRC.
		/// </summary>
		private const int
			FILED_SIZE_ADDRESS		= sizeof(byte),
			FILED_SIZE_FUNCTION		= sizeof(byte),
			FILED_SIZE_HEADER		= FILED_SIZE_ADDRESS + FILED_SIZE_FUNCTION,
			FILED_SIZE_CRC			= 0x02,
			FIELD_SIZE_ALL			= FILED_SIZE_HEADER + FILED_SIZE_CRC;

		public const int
			ERROR_FUNCTION			= 0x01,
			ERROR_ADDRESS			= 0x02,
			ERROR_DATA				= 0x03,
			ERROR_FAILURE			= 0x04,
			ERROR_ACKNOWLEDGE		= 0x05,
			ERROR_BUSY				= 0x06,
			ERROR_IMPOSIIBLE			= 0x07,
			ERROR_MEMORY			= 0x08;

		#region STATIC
		/// <summary>
		/// Short names for the exception codes a device can return in an error reply.
		/// ErrorDescription uses them.
		/// </summary>
		private static readonly Dictionary<int, string> errorNames = new Dictionary<int, string>
		{
			{ ERROR_FUNCTION, "FUNCTION" },
			{ ERROR_ADDRESS, "ADDRESS" },
			{ ERROR_DATA, "DATA" },
			{ ERROR_FAILURE, "FAILURE" },
			{ ERROR_ACKNOWLEDGE, "ACK" },
			{ ERROR_BUSY, "BUSY" },
			{ ERROR_IMPOSIIBLE, "IMPOSIIBLE" },
			{ ERROR_MEMORY, "MEMORY" }
		};
		public static string ErrorDescription(int code)
		{ return ErrorCodeHelper.ToFriendlyName(errorNames, code, 2); }

		// http://ru.wikipedia.org/wiki/Modbus#.D0.9D.D0.B0.D0.B8.D0.B1.D0.BE.D0.BB.D0.B5.D0.B5_.D1.87.D0.B0.D1.81.D1.82.D0.BE_.D0.B8.D1.81.D0.BF.D0.BE.D0.BB.D1.8C.D0.B7.D1.83.D0.B5.D0.BC.D1.8B.D0.B5_.D0.BA.D0.BE.D0.BC.D0.B0.D0.BD.D0.B4.D1.8B
		private static readonly Type[] RegisteredPacketTypes =
		{
			typeof (ReadCoilStatusIncomingPacket),
			typeof (ReadDiscreteInputsIncomingPacket),
			typeof (ReadInputRegistersIncomingPacket),
			typeof (ReadHoldingRegistersIncomingPacket),
			typeof (WriteSingleCoilStatusIncomingPacket),
			typeof (WriteSingleHoldingRegisterIncomingPacket),
			typeof (WriteMultiplyCoilStatusIncomingPacket),
			typeof (WriteMultipleHoldingRegistersIncomingPacket)
		};
		/// <summary>
		/// Clears bit 7 and reports whether it was set, which marks an exception reply. Example:
		/// 0x83 becomes 0x03 and returns true, while 0x03 stays as it is and returns false.
		/// </summary>
		private static bool UnwindErrorFunction(ref byte function)
		{
			if ((function & 0x80) > 0x00)
			{
				function = (byte)(function & 0x7f);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Every outgoing constructor calls this, so only 16-bit register addresses reach Encode.
		/// </summary>
		private static void CheckMemoryAddress(int address)
		{
			if (address < 0x00 || address > UInt16.MaxValue)
			{ throw new ArgumentOutOfRangeException(nameof(address)); }
		}
		#endregion STATIC


		private uint address;
		/// <summary>
		/// The slave address, written as the first byte of each request. Values above 247 throw.
		/// </summary>
		public UInt32 Address
		{
			get { return address; }
			set
			{
				if (value > ADDRESS_MAXIMUM)
				{ throw new ArgumentOutOfRangeException(nameof(value)); }
				address = value;
			}
		}

		/// <summary>
		/// Virtual, so a subclass can map further function codes to incoming types.
		/// </summary>
		protected virtual Type ResolveIncomingPacketType(int function)
		{ return FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function); }

		/// <summary>
		/// The CRC covers every byte before it. A frame over 256 bytes throws only after it has
		/// been fully built.
		/// </summary>
		protected sealed override byte[] EncodePacket(BaseOutgoingPacket request)
		{
			var buffer = new List<byte>();
			// address
			buffer.Add((byte)Address);
			// function
			buffer.Add((byte)FunctionCodeAttribute.Get(request.GetType()));
			// data itself
			request.Encode(buffer);
			// CRC
			buffer.AddRange(BitConverter.GetBytes(Crc16.Modbus(buffer, buffer.Count, 0)));
			if (buffer.Count > MAX_PACKET_SIZE)
			{ throw new InvalidOperationException("length too large"); }
			return buffer.ToArray();
		}

		protected sealed override BaseIncomingPacket DecodePacket(BaseOutgoingPacket request, byte[] data)
		{
			// Byte 1 is the function code, and an exception reply carries its code in byte 2. The
			// CRC is cut off, and decoding starts at offset 2, past the address and function
			// bytes. An unknown function, or a Decode result below zero, gives null.
			var function = data[1];
			if (UnwindErrorFunction(ref function))
			{ return new ErrorIncomingPacket(data[2]); }
			var type = ResolveIncomingPacketType(function);
			if (type == null)
			{ return null; }
			var buffer = new List<byte>(data);
			buffer.RemoveRange(buffer.Count - FILED_SIZE_CRC, FILED_SIZE_CRC);
			var packet = (IncomingPacket)Activator.CreateInstance(type);
			if (packet.Decode(request, buffer.ToArray(), FILED_SIZE_HEADER) < 0)
			{ return null; }
			return packet;
		}

		/// <summary>
		/// Fewer than 2 received bytes gives Pending. A wrong slave address, or a function byte
		/// that differs from the sent one once the error bit is cleared, gives Invalid.
		/// </summary>
		protected sealed override Obbelix.Connections.Model.Services.PacketTransferStatus TransactionCheckup(byte[] send, byte[] recv)
		{
			var len = recv.Length;
			if (len < FILED_SIZE_HEADER)
			{ return Obbelix.Connections.Model.Services.PacketTransferStatus.Pending; }

			var adr = recv[0];
			if (adr != ADDRESS_BROADCAST && adr != Address)
			{ return Obbelix.Connections.Model.Services.PacketTransferStatus.Invalid; }

			// lenhead starts as the data length after the header: 1 for an exception code, the
			// byte count + 1 for reads, and 4 for write echoes. Example: a read with byte count 4
			// gives 5; adding 4 framing bytes means 9 bytes are needed, and the CRC is then
			// computed over the first 7 and compared with bytes 7 and 8.
			var lenhead = -1;
			var func = recv[1];
			if (UnwindErrorFunction(ref func))
			{ lenhead = 1; }
			if (send[1] != func)
			{ return Obbelix.Connections.Model.Services.PacketTransferStatus.Invalid; }

			if (lenhead < 0)
			{
				switch (func)
				{
					case Functions.READ_COIL_STATUS:
					case Functions.READ_DISCRETE_INPUTS:
					case Functions.READ_HOLDING_REGISTERS:
					case Functions.READ_INPUT_REGISTERS:
						// A read reply needs its byte count at index 2 before its length is known.
						if (len < 3)
						{ return Obbelix.Connections.Model.Services.PacketTransferStatus.Pending; }
						lenhead = recv[2] + 1;
						break;
					case Functions.WRITE_SINGLE_COIL:
					case Functions.WRITE_SINGLE_REGISTER:
					case Functions.WRITE_MULTIPLE_COILS:
					case Functions.WRITE_MULTIPLE_REGISTERS:
						lenhead = 4;
						break;
					default:
						return Obbelix.Connections.Model.Services.PacketTransferStatus.Invalid;
				}
			}

			lenhead += FIELD_SIZE_ALL;
			if (len < lenhead)
			{ return Obbelix.Connections.Model.Services.PacketTransferStatus.Pending; }

			lenhead -= FILED_SIZE_CRC;
			// Only the bytes up to the expected length are checked, so anything received past it
			// does not affect the result.
			if (Crc16.Modbus(recv, lenhead, 0) != BitConverter.ToUInt16(recv, lenhead))
			{ return Obbelix.Connections.Model.Services.PacketTransferStatus.Invalid; }

			return Obbelix.Connections.Model.Services.PacketTransferStatus.Completed;
		}
	}
}
