/*
 * Transfers a configuration image and byte-sized settings to and from a detector through
 * BcdAdapter packets. The image is framed as three magic bytes, a version byte, the payload and a
 * four-byte CRC32 trailer. NetReadConfig gathers the image chunk by chunk and strips the framing,
 * and NetWriteConfig adds the framing and sends it in chunks. Reads begin by writing 0 to
 * parameter 16, and a write ends by writing 0 to parameter 17. The settings properties each read
 * or write a single parameter by address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers.Hash;
using Obbelix.Protocols.Adapters.Devices.Detector;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Detector
{
	public sealed class BcdDriver : PulsarDeviceDriver
	{
		#region Network Parameter Address

		/// <summary>
		/// Parameter addresses for the settings properties; CONFIG_VERSION_SIZE is the header
		/// length, the magic plus the version byte.
		/// </summary>
		private const Int32 
			CONFIG_VERSION_SIZE     = 4,
			PARAM_MODBUS_ADDRESS    = 235,
			PARAM_TEMPERATURE_MIN	= 256,
			PARAM_TEMPERATURE_MAX	= 257,
			PARAM_HUMIDITY_MIN		= 258,
			PARAM_HUMIDITY_MAX		= 259;

		#endregion

		#region Contract

		public BcdDriver()
			: base(new BcdAdapter())
		{ }

		#endregion

		#region Network Reading Methods

		private static readonly Byte[] CONFIG_VERSION_MAGIC = { 0xAA, 0xBB, 0xCC };

		/// <summary>
		/// Validates the header at the start of data and returns its version. Null or fewer than 4
		/// bytes throws NetworkDeviceBadContentException, and a magic mismatch or a version byte
		/// other than 0 or 1 throws BcdConfigVersionException; for example AA BB CC 01 gives V2.
		/// </summary>
		private static Version ParseVersion(IList<Byte> data)
		{
			if ((data == null) || (data.Count < CONFIG_VERSION_SIZE))
			{
				throw new NetworkDeviceBadContentException("config size too small");
			}

			for (var i = 0; i < CONFIG_VERSION_MAGIC.Length; i++)
			{
				if (data[i] != CONFIG_VERSION_MAGIC[i])
				{
					throw new BcdConfigVersionException("invalid version magic bytes");
				}
			}

			var value = (Version) data[CONFIG_VERSION_MAGIC.Length];
			if (!Enum.IsDefined(typeof(Version), value))
			{
				throw new BcdConfigVersionException("unknown version");
			}

			return value;
		}

		/// <summary>
		/// Fetches only the chunk at offset 0, which is enough to parse the header.
		/// </summary>
		public Version NetReadConfigVersion()
		{
			NetWriteParameter((Byte) 16, (Byte) 0);
			return ParseVersion(Transaction<BcdAdapter.ReadConfigIncomingPacket>(new BcdAdapter.ReadConfigOutgoingPacket(0)).Data);
		}

		public Config NetReadConfig()
		{
			NetWriteParameter((Byte) 16, (Byte) 0);

			var data = new List<Byte>();
			var offset = 0;
			BcdAdapter.ReadConfigIncomingPacket packet;

			// Each request asks for the byte offset just past the data already received, and the
			// loop ends once the device reports nothing more available.
			do
			{
				packet = Transaction<BcdAdapter.ReadConfigIncomingPacket>(new BcdAdapter.ReadConfigOutgoingPacket(offset));
				if (packet.Data == null)
				{
					throw new NetworkDeviceBadContentException("empty config chunk");
				}

				offset += packet.Data.Length;
				data.AddRange(packet.Data);
			} while (packet.Availble > 0);

			var version = ParseVersion(data);
			// The last four bytes hold the CRC. For a 100-byte image crcOffset is 96, and bytes 0
			// to 95 are checked the same way NetWriteConfig computes the CRC.
			var crcOffset = data.Count() - 4;
			var crc32 = Crc32.Pulsar(data, crcOffset, 0);
			if (crc32 != BitConverter.ToUInt32(data.ToArray(), crcOffset))
			{
				throw new NetworkDeviceBadContentException("invalid crc");
			}
			// With the trailer removed, Skip(4) drops the header, so the 100-byte example yields
			// 92 payload bytes.
			data.RemoveRange(crcOffset, 4);

			return new Config(version, data.Skip(4).ToArray());
		}

		#endregion

		#region Network Write Methods

		public void NetWriteConfig(Config config)
		{
			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}

			// Rebuilds the header in front of the payload so the CRC covers both, matching the
			// check in NetReadConfig.
			var origin = CONFIG_VERSION_MAGIC.Concat(new Byte[] { (Byte)config.Version }).Concat(config.Data).ToArray();
			var crc32 = Crc32.Pulsar(origin, origin.Length, 0);

			var data = origin.Concat(BitConverter.GetBytes(crc32)).ToArray();
			var offset = data.Length;
			while (offset > 0)
			{
				// Chunks hold at most 243 bytes and carry their start offset, so 500 bytes go out
				// as 243 at 0, 243 at 243 and 14 at 486.
				var part_size = Math.Min(offset, 243);
				var part_data = new Byte[part_size];
				var part_offset = data.Length - offset;
				Array.Copy(data, part_offset, part_data, 0, part_size);
				Transaction<BcdAdapter.WriteConfigIncomingPacket>(new BcdAdapter.WriteConfigeOutgoingPacket(part_offset, part_data));
				offset -= part_size;
			}
			NetWriteParameter((Byte)17, (Byte)0);
		}

		#endregion

		#region Network Settings

		public SByte NetTemperatureMin
		{
			get => NetReadParameter<SByte>(PARAM_TEMPERATURE_MIN);
			set => NetWriteParameter(PARAM_TEMPERATURE_MIN, value);
		}

		public SByte NetTemperatureMax
		{
			get => NetReadParameter<SByte>(PARAM_TEMPERATURE_MAX);
			set => NetWriteParameter(PARAM_TEMPERATURE_MAX, value);
		}

		public Byte NetHumidityMin
		{
			get => NetReadParameter<Byte>(PARAM_HUMIDITY_MIN);
			set => NetWriteParameter(PARAM_HUMIDITY_MIN, value);
		}

		public Byte NetHumidityMax
		{
			get => NetReadParameter<Byte>(PARAM_HUMIDITY_MAX);
			set => NetWriteParameter(PARAM_HUMIDITY_MAX, value);
		}

		public Byte NetModbusAddress
		{
			get => NetReadParameter<Byte>(PARAM_MODBUS_ADDRESS);
			set => NetWriteParameter(PARAM_MODBUS_ADDRESS, value);
		}

		#endregion

		#region Config

		/// <summary>
		/// Values match the version byte that follows the magic in the header.
		/// </summary>
		public enum Version : byte
		{
			V1 = 0,
			V2 = 1
		};

		/// <summary>
		/// Only the constructor assigns Version and Data, and Data may not be null.
		/// </summary>
		public sealed class Config
		{
			public Config(Version version, Byte[] data)
			{
				Version = version;
				Data = data ?? throw new ArgumentNullException(nameof(data));
			}

			#region Fields

			public Version Version { get; private set; }
			public Byte[] Data { get; private set; }

			#endregion
		}

		#endregion
	}

	public sealed class BcdConfigVersionException
		: NetworkDeviceException
	{
		#region Contract

		/// <summary>
		/// A null message falls back to a Russian default text, and the exception reports the
		/// Critical level.
		/// </summary>
		internal BcdConfigVersionException(String message = null)
			: base(message ?? "Версия конфигурации не поддерживается")
		{ }

		#endregion

		#region NetworkDeviceException

		public override Obbelix.Helpers.Model.LoggerLevel Level
			=> Obbelix.Helpers.Model.LoggerLevel.Critical;

		#endregion
	}
}
