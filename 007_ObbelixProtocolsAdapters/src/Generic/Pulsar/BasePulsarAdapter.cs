/*
 * Shared base for Pulsar adapters. It holds the device address and its four-byte wire form in
 * rawAddress, which the setter refreshes on each change, and it offers a CRC check.
 */
using System;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Hash;

namespace Obbelix.Protocols.Adapters.Generic.Pulsar
{
	public abstract class BasePulsarAdapter : PacketAdapter
	{
		public const uint ADDRESS_MAXIMUM = 0x05f5e0ff;  //99999999
		public const string DEFAULT_COM_OPTIONS = "9600 8N1";
		public const int FIELD_SIZE_ADDRESS = 4;
		public const int FIELD_SIZE_CS = 2;

		/// <summary>
		/// A frame is valid when Crc16.Pulsar over its bytes, checksum included, returns zero.
		/// </summary>
		public static bool ChecksumValidate(byte[] data, int count, int offset=0)
		{ return Crc16.Pulsar(data, count, offset) == 0; }

		protected BasePulsarAdapter()
		{
			rawAddress = new byte[FIELD_SIZE_ADDRESS];
		}

		private uint address;
		protected readonly byte[] rawAddress;
		public UInt32 Address
		{
			get { return address; }
			// Addresses up to 99999999 are stored as BCD4BE data, and larger ones as reversed
			// BitConverter bytes. Setting the current value again changes nothing.
			set
			{
				if (address == value)
				{ return; }
				address = value;
				if (address > ADDRESS_MAXIMUM)
				{
					Array.Copy(BitConverter.GetBytes(address).Reverse().ToArray(), rawAddress, FIELD_SIZE_ADDRESS);
					return;
				}
				var BCD = new BCD4BE();
				BCD.Value = address;
				Array.Copy(BCD.Data, rawAddress, FIELD_SIZE_ADDRESS);
			}
		}
	}
}
