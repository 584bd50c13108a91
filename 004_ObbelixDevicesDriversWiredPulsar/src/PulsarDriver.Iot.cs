/*
 * Reads and writes the device's network-side parameters and GSM modem configuration through the
 * inherited NetReadParameter, NetWriteParameter and Transaction calls. Most properties map one
 * getter/setter to one numbered parameter. The modem settings block and the SIM card info use
 * nonstandard function packets (0x20 read, 0x21 write, 0x22 SIM info) with fixed byte layouts that
 * are checked by length. Structured views such as the retry queue config and the statistics are
 * built over raw parameters with the codec and parsers from the companion partial file, and
 * SimCardInfoParameters sends its transactions back through this driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
	partial class PulsarIotDeviceDriver
	{//Драйвер устройств компании Пульсар с поддержкой интернета. Содержит команды, не зависящие от конкретного устройства.
		/// <summary>
		/// Default construction uses the generic event-journal adapter; subclasses choose their
		/// adapter through the protected constructor.
		/// </summary>
		public PulsarIotDeviceDriver() : this(new GenericEventJournalPulsarAdapter())
		{
		}

		protected internal PulsarIotDeviceDriver(PulsarAdapter adapter) : base(adapter)
		{
			// Created once per driver and kept; it holds this driver and sends its requests
			// through it.
			ActiveSimCardInfo = new SimCardInfoParameters(this);
		}

		public VersionInfo NetVersion
			=> VersionInfo.Parse(NetReadParameter(0x0002), 0x00);

		public sealed override uint NetAddress
		{
			get => NetReadParameter<UInt32>(0x0001);

			set
			{
				// Only up to eight decimal digits are accepted; 100000000 throws before anything
				// is written.
				if (value > 99999999)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				NetWriteParameter(0x0001, value);
			}
		}

		public uint NetSerial
		{
			get => NetReadParameter<UInt32>(0x0003);

			set => NetWriteParameter(0x0003, value);
		}

		public GsmModemSettings NetGsmModemSettings
		{
			get
			{
				var packet = new PulsarAdapter.NonStandartFunctionOutgoingPacket(0x20, new byte[0x00]);
				var response = Transaction<PulsarAdapter.NonStandartFunctionIncomingPacket>(packet);
				var bytes = response.Data;

				// 132 bytes is the base layout; 142 adds WorkDelay and the transfer schedule after
				// WorkCycle, from offset 0x84. Any other length throws.
				if (bytes.Length != 132 && bytes.Length != 142)
				{
					throw new NetworkDeviceBadContentException("Длина полученных данных не корректна");
				}

				// Reads an ASCII string from a fixed-size field that must contain a 0 terminator
				// inside the field. A 5-byte SimPin field "1234" followed by 0 yields "1234",
				// while five non-zero bytes throw.
				Func<int, int, string> getStringFromBytes = (index, size) =>
				{
					int zeroCharIndex;
					for (zeroCharIndex = 0; zeroCharIndex < size; ++zeroCharIndex)
					{
						if (bytes[index + zeroCharIndex] == 0x00) break;
					}

					if (zeroCharIndex >= size)
					{
						throw new NetworkDeviceBadContentException("Не найден терминальный символ строки");
					}

					return Encoding.ASCII.GetString(bytes, index, zeroCharIndex);
				};

				Func<int,ushort> getUInt16 = (index) => BitConverter.ToUInt16(bytes, index);
				Func<int,uint> getUInt32 = (index) => BitConverter.ToUInt32(bytes, index);

				GsmModemSettings settings = new GsmModemSettings();

				// Offsets are contiguous. Strings of 5+25+25+25+26 bytes end at 0x6A, where the
				// 2-byte port sits; the 16-byte ServerId, WorkPeriod, WorkInactivity and WorkCycle
				// then end at 132 (0x84).
				settings.SimPin = getStringFromBytes(0x00, 0x05);
				settings.PdpApn = getStringFromBytes(0x05, 0x19);
				settings.PppUsername = getStringFromBytes(0x1E, 0x19);
				settings.PppPassword = getStringFromBytes(0x37, 0x19);
				settings.ServerIp = getStringFromBytes(0x50, 0x1A);
				settings.ServerPort = getUInt16(0x6A);
				settings.ServerId = getStringFromBytes(0x6C, 0x10);
				settings.WorkPeriod = getUInt32(0x7C);
				settings.WorkInactivity = getUInt16(0x80);
				settings.WorkCycle = getUInt16(0x82);

				if (bytes.Length == 142) //для новых версий прошивки считываем задержку включения модема и расписание передачи
				{
					settings.WorkDelay = getUInt32(0x84);
					settings.TransferDays = getUInt32(0x88);
					settings.TransferHour = bytes[0x8c];
					settings.TransferMinute = bytes[0x8d];
				}

				return settings;
			}

			// The writes must follow the same order and sizes as the read offsets. The optional
			// tail is appended only when its values are set, so the request is 132, 136 or 142
			// bytes long.
			set
			{
				List<byte> bytes = new List<byte>();

				Action<IEnumerable<byte>> insert = (outbytes) =>
				{
					foreach (byte b in outbytes)
					{
						bytes.Add(b);
					}
				};

				// Fills exactly size bytes. Text longer than size-1 is cut to size-1 so a 0 byte
				// remains, then zeros pad the rest; SimPin "123456" in 5 bytes becomes "1234" plus
				// one 0. Characters outside ASCII are encoded as '?'.
				Action<string, int> insertString = (outstring, size) =>
				{
					var info = Encoding.ASCII.GetBytes(outstring);
					if (info.Length >= size)
					{
						Array.Resize(ref info, size - 0x01);
					}

					insert(info);

					for (var count = info.Length; count < size; ++count)
					{
						bytes.Add(0x00);
					}
				};

				Action<int> insertUInt16 = (v) => insert(BitConverter.GetBytes((UInt16)v));
				Action<UInt32> insertUInt32 = (v) => insert(BitConverter.GetBytes(v));

				insertString(value.SimPin, 0x05);
				insertString(value.PdpApn, 0x19);
				insertString(value.PppUsername, 0x19);
				insertString(value.PppPassword, 0x19);
				insertString(value.ServerIp, 0x1A);
				insertUInt16(value.ServerPort);
				insertString(value.ServerId, 0x10);
				insertUInt32(value.WorkPeriod);
				insertUInt16(value.WorkInactivity);
				insertUInt16(value.WorkCycle);

				// WorkDelay goes in front of the schedule, so the schedule is sent only after it;
				// without WorkDelay it would land at WorkDelay's offset.
				if (value.WorkDelay != null)
				{
					insertUInt32((uint)value.WorkDelay);
				}

				// The schedule is written only when all four values are present; otherwise the
				// request stops after WorkDelay (136 bytes) or after WorkCycle (132).
				if (value.WorkDelay != null
					&& value.TransferDays != null
					&& value.TransferHour != null
					&& value.TransferMinute != null)
				{
					insertUInt32((uint)value.TransferDays);
					bytes.Add((byte)value.TransferHour);
					bytes.Add((byte)value.TransferMinute);
				}

				byte[] requestBytes = bytes.ToArray();

				var packet = new PulsarAdapter.NonStandartFunctionOutgoingPacket(0x21, requestBytes);
				var response = Transaction<PulsarAdapter.NonStandartFunctionIncomingPacket>(packet).Data;

				// A successful write is acknowledged with empty data; anything else throws.
				if (response.Length != 0)
				{
					throw new NetworkDeviceBadContentException("Длина полученного ответа при записи не корректна");
				}
			}
		}

		public byte NetGsmForceSelectingConfigurationNumber
		{
			get => NetReadParameter<byte>(0x1306);
			set => NetWriteParameter(0x1306, value);
		}

		public byte NetGsmActivatedConfigurationNumber
			=> NetReadParameter<byte>(0x1307);

		public byte NetGsmEditableConfigurationNumber
		{
			get => NetReadParameter<byte>(0x1308);
			set => NetWriteParameter(0x1308, value);
		}

		public byte NetConfigurationsCount
			=> NetReadParameter<byte>(0x1309);

		public byte NetGsmNetworkTypePriority
		{
			get => NetReadParameter<byte>(0x130A);
			set => NetWriteParameter(0x130A, value);
		}

		public UInt32? NetGsmMccMncCodeOfEditableConfiguration
		{
			get
			{
				var bytes = NetReadParameter(0x130B);
				// Empty or all-zero data means no code is set. Otherwise the entire reply must
				// parse as an unsigned number, and any other byte, including a 0 padding byte,
				// makes the result null.
				if (bytes.Length == 0 || bytes.All(b => b == 0x00)) return null;

				if (UInt32.TryParse(Encoding.ASCII.GetString(bytes), out uint value))
				{
					return value;
				}
				else
				{
					return null;
				}
			}
			set
			{
				// A null value gives an empty string, so an empty parameter is written. Longer
				// values keep their first five digits, so 250011 is written as "25001".
				string valueString = value.ToString();
				if (valueString.Length > 5)
				{
					valueString = valueString.Substring(0, 5);
				}

				byte[] bytes = Encoding.ASCII.GetBytes(valueString);
				NetWriteParameter(0x130B, bytes);
			}
		}

		public ulong NetGsmAdditionalConnectAttemptsQueueConfigRaw
		{
			get => NetReadParameter<ulong>(0x1352);
			set => NetWriteParameter(0x1352, value);
		}

		public AdditionalConnectAttemptsConfig NetGsmAdditionalConnectAttemptsQueueConfig
		{
			// Reads the 64-bit word once and splits it into four queues. The setter writes the
			// whole word, so all four queues change together and a null config writes 0.
			get => AdditionalConnectAttemptsCodec.Unpack(NetGsmAdditionalConnectAttemptsQueueConfigRaw);
			set => NetGsmAdditionalConnectAttemptsQueueConfigRaw = AdditionalConnectAttemptsCodec.Pack(value);
		}

		public bool IsScheduleCalendarUsage
		{
			// Only a byte of exactly 1 reads as true.
			get => this.NetReadParameter<byte>(0x1303) == 1;
			set => this.NetWriteParameter(0x1303, value);
		}

		public bool IsScheduleCalendarUsageSmart
		{
			get => this.NetReadParameter<byte>(0x1350) == 1;
			set => this.NetWriteParameter(0x1350, value);
		}

		public bool NetGsmIsForcedIterationOfClientConfigurationsEnabled
		{
			get => this.NetReadParameter<byte>(0x0207) == 1;
			set => this.NetWriteParameter(0x0207, value);
		}

		public byte NetGsmMasterSlavePortNumber
		{
			get => this.NetReadParameter<byte>(0x0206);
			set => this.NetWriteParameter(0x0206, value);
		}

		public GsmConnectionStatistic NetGsmConnectionStatistic
			=> GsmConnectionStatistic.Parse(NetReadParameter(0x1301));

		public GsmConnectionExtraStatistic NetGsmConnectionExtraStatistic
			=> GsmConnectionExtraStatistic.Parse(NetReadParameter(0x1302));

		public SimCardInfoParameters ActiveSimCardInfo { get; }

		/// <summary>
		/// Takes at most the first four bytes of the reply; a shorter reply gives a shorter array.
		/// </summary>
		public byte[] NetActiveSimIpAddress
			=> NetReadParameter(0x1303).Take(0x04).ToArray();

		public sealed override bool NetSetPassword(UInt32 current, UInt32 next)
		{
			try
			{
				// The current password goes in the high 32 bits and the new one in the low 32
				// bits, so current 1 and next 2 give 0x0000000100000002.
				NetWriteParameter(0xE000, ((UInt64)current << 0x20) | next);
				return true;
			}
			catch (PulsarDeviceProtocolException ex)
			{
				// Code 4 falls back to the base class's password change, and code 6 reports a
				// wrong current password as false. Every other protocol error propagates.
				switch (ex.Code)
				{
					case 0x04: //узел не поддерживает изменение пароля через сет. интерфейс
						return base.NetSetPassword(current, next);
					case 0x06: //ошибка подтверждения пароля доступа
						return false;
					default: throw;
				}
			}
		}

		public class SimCardInfoParameters
		{
			public SimCardInfoParameters(PulsarIotDeviceDriver driver)
			{
				_driver = driver;
			}

			private readonly PulsarIotDeviceDriver _driver;

			private enum SimCardInfoType : byte
			{
				Iccid = 0x00,
				Imei = 0x01,
				Firmware = 0x02,
				Imsi = 0x03
			}

			public String NetActiveSimIccid
				=> ReadSimCardInfo(SimCardInfoType.Iccid);

			public String NetActiveSimImei
				=> ReadSimCardInfo(SimCardInfoType.Imei);

			public String NetActiveSimFirmware
				=> ReadSimCardInfo(SimCardInfoType.Firmware);

			public String NetActiveSimImsi
				=> ReadSimCardInfo(SimCardInfoType.Imsi);

			private String ReadSimCardInfo(SimCardInfoType infoType)
			{
				// Function 0x22 takes one byte selecting the item, and every item arrives in a
				// fixed 32-byte reply.
				var request = new PulsarAdapter.NonStandartFunctionOutgoingPacket(0x22, new byte[] { (byte)infoType });
				var responce = _driver.Transaction<PulsarAdapter.NonStandartFunctionIncomingPacket>(request);
				var bytes = responce.Data;

				if (bytes.Length != 32)
				{
					throw new NetworkDeviceBadContentException("Длина полученных данных не корректна");
				}

				if (bytes.All(b => b == 0x00))
				{
					//Почему-то иногда(На F028 при использовании маршрутизации) приходил 0 символ вместо настоящих данных, и затем еще раз настоящие данные
					//Поэтому добавлена такая проверка
					return null;
				}

				// All 32 bytes are decoded, so any trailing 0 bytes remain in the string as NUL
				// characters.
				return Encoding.ASCII.GetString(bytes);
			}
		}
	}
}
