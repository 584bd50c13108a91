/*
 * Holds the data types the internet-capable Pulsar driver exchanges with a device: modem state,
 * GSM connection settings, connection statistics and a packed retry schedule. The statistics
 * classes turn fixed 8-byte parameter replies into objects and return null for any other length.
 * AdditionalConnectAttemptsCodec converts between four RetryQueueConfig values and one 64-bit
 * word. RetryQueueConfig and the codec clamp to the same bit widths, so a config built here
 * survives a pack/unpack round trip unchanged. GsmModemSettings is the in-memory form that the
 * driver's NetGsmModemSettings property fills and sends, and EqualsTo/Assign compare and copy it.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
	using System;
	using System.ComponentModel;

	using Helpers;

	using Protocols.Adapters.Generic.Pulsar;

	using Obbelix.Helpers.Model;

	public partial class PulsarIotDeviceDriver : PulsarDeviceDriver
	{
		/// <summary>
		/// Values match the raw status byte at offset 0 of the statistics reply; the cast in
		/// GsmConnectionStatistic.Parse does not check the range, so an unlisted byte yields an
		/// unnamed enum value.
		/// </summary>
		public enum ModemStatus
		{
			[Description("Сброс")]
			Reset = 0,
			[Description("Режим сна")]
			ModemIdle = 1,
			[Description("Запуск")]
			ModemStartup = 2,
			[Description("Проверка SIM")]
			CheckingSIMCard = 3,
			[Description("Регистрация в сети")]
			NetRegistering = 4,
			[Description("Подключение PDP")]
			PdpActivating = 5,
			[Description("Ожидание подключения")]
			WaitConnection = 6,
			[Description("Подключение")]
			Connecting = 7,
			[Description("Подключено")]
			Connected = 8
		}

		/// <summary>
		/// Immutable setting for one retry queue. The constructor clamps attempts to 0..31 and the
		/// delay to 0..2047 minutes, so (40, 3000) becomes (31, 2047).
		/// </summary>
		public readonly struct RetryQueueConfig
		{
			public RetryQueueConfig(byte attempts, ushort delayMinutes)
			{
				Attempts = AdditionalConnectAttemptsCodec.NormalizeAttempts(attempts);
				DelayMinutes = AdditionalConnectAttemptsCodec.NormalizeDelay(delayMinutes);
			}

			public byte Attempts { get; }
			public ushort DelayMinutes { get; }
		}

		/// <summary>
		/// Holds four independent retry queues. Default sets every queue to zero attempts and zero
		/// delay, which packs to 0.
		/// </summary>
		public sealed class AdditionalConnectAttemptsConfig
		{
			public RetryQueueConfig Queue1 { get; set; }
			public RetryQueueConfig Queue2 { get; set; }
			public RetryQueueConfig Queue3 { get; set; }
			public RetryQueueConfig Queue4 { get; set; }

			public static AdditionalConnectAttemptsConfig Default
				=> new AdditionalConnectAttemptsConfig()
				{
					Queue1 = new RetryQueueConfig(0, 0),
					Queue2 = new RetryQueueConfig(0, 0),
					Queue3 = new RetryQueueConfig(0, 0),
					Queue4 = new RetryQueueConfig(0, 0),
				};
		}

		/// <summary>
		/// Each queue occupies a 16-bit slot, queue i at bits 16*i..16*i+15. The low 5 bits hold
		/// attempts and the next 11 bits hold the delay, so the four slots fill all 64 bits.
		/// </summary>
		internal static class AdditionalConnectAttemptsCodec
		{
			internal const byte AttemptsBitWidth = 5;
			internal const byte DelayBitWidth = 11;
			internal const byte QueueCount = 4;

			internal const byte MaxAttempts = (1 << AttemptsBitWidth) - 1;
			internal const ushort MaxDelayMinutes = (1 << DelayBitWidth) - 1;

			/// <summary>
			/// Any 64-bit value decodes, because every field read is masked to its width.
			/// </summary>
			public static AdditionalConnectAttemptsConfig Unpack(ulong raw)
			{
				return new AdditionalConnectAttemptsConfig()
				{
					Queue1 = ReadQueue(raw, 0),
					Queue2 = ReadQueue(raw, 1),
					Queue3 = ReadQueue(raw, 2),
					Queue4 = ReadQueue(raw, 3),
				};
			}

			/// <summary>
			/// A null config is treated as Default, so Pack(null) is 0. Example: only Queue2 set to
			/// 3 attempts and 10 minutes gives 3&lt;&lt;16 | 10&lt;&lt;21 = 0x1430000.
			/// </summary>
			public static ulong Pack(AdditionalConnectAttemptsConfig config)
			{
				config = config ?? AdditionalConnectAttemptsConfig.Default;
				var value = 0UL;
				value = WriteQueue(value, 0, config.Queue1);
				value = WriteQueue(value, 1, config.Queue2);
				value = WriteQueue(value, 2, config.Queue3);
				value = WriteQueue(value, 3, config.Queue4);
				return value;
			}

			internal static RetryQueueConfig ReadQueue(ulong raw, int queueIndex)
			{
				ValidateQueueIndex(queueIndex);
				var offset = queueIndex * 16;
				var delayOffset = offset + AttemptsBitWidth;
				// Shifts the slot down and masks 5 bits; the delay field starts 5 bits higher, at
				// delayOffset.
				var attempts = (byte)((raw >> offset) & ((1UL << AttemptsBitWidth) - 1UL));
				var delay = (ushort)((raw >> delayOffset) & ((1UL << DelayBitWidth) - 1UL));
				return new RetryQueueConfig(attempts, delay);
			}

			internal static ulong WriteQueue(ulong raw, int queueIndex, RetryQueueConfig queue)
			{
				ValidateQueueIndex(queueIndex);
				var offset = queueIndex * 16;
				var delayOffset = offset + AttemptsBitWidth;

				// Clears both fields of this slot first so old bits are not OR-ed into the new
				// value; the other slots are left untouched. Shift binds after subtraction, so the
				// mask is the field width moved to its offset.
				raw &= ~((1UL << AttemptsBitWidth) - 1UL << offset);
				raw &= ~((1UL << DelayBitWidth) - 1UL << delayOffset);

				// Values are clamped and masked so neither field can spill into its neighbour.
				var attempts = NormalizeAttempts(queue.Attempts);
				var delay = NormalizeDelay(queue.DelayMinutes);
				raw |= (attempts & ((1UL << AttemptsBitWidth) - 1UL)) << offset;
				raw |= (delay & ((1UL << DelayBitWidth) - 1UL)) << delayOffset;

				return raw;
			}

			internal static byte NormalizeAttempts(byte value)
				=> value <= MaxAttempts ? value : MaxAttempts;

			internal static ushort NormalizeDelay(ushort value)
				=> value <= MaxDelayMinutes ? value : MaxDelayMinutes;

			/// <summary>
			/// Only indexes 0..3 are accepted; anything else throws ArgumentOutOfRangeException
			/// before any shift is computed.
			/// </summary>
			private static void ValidateQueueIndex(int queueIndex)
			{
				if (queueIndex < 0 || queueIndex >= QueueCount)
				{
					throw new ArgumentOutOfRangeException(nameof(queueIndex));
				}
			}
		}

		/// <summary>
		/// The GSM modem settings an editor holds, the same members as GsmModemSettings.
		/// </summary>
		public interface IGsmModemSettings
		{
			string SimPin { get; set; }
			string PdpApn { get; set; }
			string PppUsername { get; set; }
			string PppPassword { get; set; }
			string ServerIp { get; set; }
			ushort ServerPort { get; set; }
			string ServerId { get; set; }
			uint WorkPeriod { get; set; }
			ushort WorkInactivity { get; set; }
			ushort WorkCycle { get; set; }
		}

		public sealed class GsmModemSettings : IGsmModemSettings
		{
			public string SimPin { get; set; }
			public string PdpApn { get; set; }
			public string PppUsername { get; set; }
			public string PppPassword { get; set; }
			public string ServerIp { get; set; }
			public ushort ServerPort { get; set; }
			public string ServerId { get; set; }
			public uint WorkPeriod { get; set; }
			public ushort WorkInactivity { get; set; }
			public ushort WorkCycle { get; set; }
			/// <summary>
			/// NetGsmModemSettings neither fills nor sends MccMncCode, NetworkPriority or
			/// AdditionalConnectAttempts. WorkDelay through TransferMinute stay null unless the
			/// device returned the 142-byte layout.
			/// </summary>
			public uint? MccMncCode { get; set; }
			public int NetworkPriority { get; set; }
			public uint? WorkDelay { get; set; }
			public uint? TransferDays { get; set; }
			public byte? TransferHour { get; set; }
			public byte? TransferMinute { get; set; }
			public AdditionalConnectAttemptsConfig AdditionalConnectAttempts { get; set; }

			/// <summary>
			/// Compares every property by value. The retry configs are compared through their
			/// packed words, so a null config equals one whose four queues are all 0/0.
			/// </summary>
			public static bool EqualsTo(GsmModemSettings a, GsmModemSettings b)
			{
				return
					a.SimPin == b.SimPin &&
					a.PdpApn == b.PdpApn &&
					a.PppUsername == b.PppUsername &&
					a.PppPassword == b.PppPassword &&
					a.ServerIp == b.ServerIp &&
					a.ServerPort == b.ServerPort &&
					a.ServerId == b.ServerId &&
					a.WorkPeriod == b.WorkPeriod &&
					a.WorkInactivity == b.WorkInactivity &&
					a.WorkCycle == b.WorkCycle &&
					a.MccMncCode == b.MccMncCode &&
					a.NetworkPriority == b.NetworkPriority &&
					a.WorkDelay == b.WorkDelay &&
					a.TransferDays == b.TransferDays &&
					a.TransferHour == b.TransferHour &&
					a.TransferMinute == b.TransferMinute &&
					AdditionalConnectAttemptsCodec.Pack(a.AdditionalConnectAttempts) == AdditionalConnectAttemptsCodec.Pack(b.AdditionalConnectAttempts);
			}

			/// <summary>
			/// Copies every property. AdditionalConnectAttempts is a class, so dest and source then
			/// share the same config instance.
			/// </summary>
			public static void Assign(GsmModemSettings dest, GsmModemSettings source)
			{
				dest.SimPin = source.SimPin;
				dest.PdpApn = source.PdpApn;
				dest.PppUsername = source.PppUsername;
				dest.PppPassword = source.PppPassword;
				dest.ServerIp = source.ServerIp;
				dest.ServerPort = source.ServerPort;
				dest.ServerId = source.ServerId;
				dest.WorkPeriod = source.WorkPeriod;
				dest.WorkInactivity = source.WorkInactivity;
				dest.WorkCycle = source.WorkCycle;
				dest.MccMncCode = source.MccMncCode;
				dest.NetworkPriority = source.NetworkPriority;
				dest.WorkDelay = source.WorkDelay;
				dest.TransferDays = source.TransferDays;
				dest.TransferHour = source.TransferHour;
				dest.TransferMinute = source.TransferMinute;
				dest.AdditionalConnectAttempts = source.AdditionalConnectAttempts;
			}
		}

		public sealed class GsmConnectionStatistic
		{
			public ushort SuccessfulConnectionsCount { get; private set; }

			public ushort FailedConnectionsCount { get; private set; }

			public ushort ErrorsCount { get; private set; }

			public string LastError { get; private set; }

			public ModemStatus Status { get; private set; }

			public LoggerLevel LastErrorLevel { get; private set; }

			/// <summary>
			/// Reply layout: byte 0 is the modem status and byte 1 the error code. Three 16-bit
			/// counters follow in BitConverter's host byte order: errors at 2, failed connections
			/// at 4 and successful connections at 6. A null array throws, while any length other
			/// than 8 returns null.
			/// </summary>
			public static GsmConnectionStatistic Parse(byte[] source)
			{
				if (source == null)
				{
					throw new ArgumentNullException("source");
				}

				GsmConnectionStatistic result = new GsmConnectionStatistic();

				if (source.Length != 8)
				{
					return null;
				}

				result.Status = (ModemStatus)source[0x00];

				// Splits the code into block = code / 40 and phase = code % 40. Block 0 names the
				// modem state the code refers to, and blocks 1..6 name a kind of failure; a byte
				// can reach at most block 6 (255 / 40). Example: 0x2A = 42 is block 1, phase 2,
				// reported as a missing SIM at Critical level.
				void ParseError(byte errorCode)
				{
					int block = errorCode / 0x28;
					int phase = errorCode % 0x28;
					// Critical is the starting level. Only phases 0 and 0x10 of block 0, and
					// blocks 5 and 6, lower it to Information.
					result.LastErrorLevel = LoggerLevel.Critical;
					result.LastError = "Ошибка не описана";
					switch (block)
					{
						case 0:
							result.LastError = "Состояние не описано";
							switch (phase)
							{
								// Code 0 is the only value that means no error.
								case 0x00:
									result.LastErrorLevel = LoggerLevel.Information;
									result.LastError = "Отсутствует";
									break;
								case 0x01:
								case 0x02:
								case 0x03:
								case 0x04:
								case 0x05:
								case 0x06:
									break;
								case 0x07:
									result.LastError = "Состояние инициализации модема";
									break;
								case 0x08:
								case 0x09:
									break;
								case 0x0A:
									result.LastError = "Состояние проверки состояния SIM карты";
									break;
								case 0x0B:
									result.LastError = "Состояние ввода PIN кода";
									break;
								case 0x0C:
									result.LastError = "Состояние чтения данных SIM карты";
									break;
								case 0x0D:
									break;
								case 0x0E:
									result.LastError = "Состояние проверки регистрации в сети";
									break;
								case 0x0F:
									result.LastError = "Состояние чтения уровня сигнала";
									break;
								case 0x10:
									result.LastErrorLevel = LoggerLevel.Information;
									result.LastError = "Состояние установки PDP контекста";
									break;
								case 0x11:
									result.LastError = "Состояние ожидания активации PDP контекста";
									break;
								case 0x12:
									result.LastError = "Состояние завершения активации PDP контекста";
									break;
								case 0x13:
									result.LastError = "Состояние конфигурирования TCP стека";
									break;
								case 0x14:
									break;
								case 0x15:
									result.LastError = "Состояние подключения к удаленному серверу";
									break;
								case 0x16:
									result.LastError = "Состояние передачи прозрачного канала связи";
									break;
								case 0x17:
									break;
								case 0x18:
									result.LastError = "Состояние остановки прозрачного канала связи";
									break;
								case 0x19:
									break;
								case 0x1A:
									result.LastError = "Состояние полной остановки модуля";
									break;
							}

							break;
						case 1:
							result.LastErrorLevel = LoggerLevel.Critical;
							result.LastError = "SIM карта отсутствует";
							break;
						case 2:
							result.LastErrorLevel = LoggerLevel.Critical;
							result.LastError = "PIN-код не корректный";
							break;
						case 3:
							result.LastErrorLevel = LoggerLevel.Critical;
							result.LastError = "Требуется PIN-код";
							break;
						case 4:
							result.LastErrorLevel = LoggerLevel.Critical;
							result.LastError = "Не удалось зарегестрироваться в сети";
							break;
						case 5:
							result.LastErrorLevel = LoggerLevel.Information;
							result.LastError = "Не удалось подключиться к серверу";
							break;
						case 6:
							result.LastErrorLevel = LoggerLevel.Information;
							result.LastError = "Ошибка подключения к PDP";
							break;
					}
				}

				ParseError(source[0x01]);

				result.ErrorsCount = BitConverter.ToUInt16(source, 0x02);
				result.FailedConnectionsCount = BitConverter.ToUInt16(source, 0x04);
				result.SuccessfulConnectionsCount = BitConverter.ToUInt16(source, 0x06);

				return result;
			}
		}

		public sealed class GsmConnectionExtraStatistic
		{
			public UInt32 GsmTotalWorkingTime { get; set; }

			public SByte SignalStrength { get; set; }

			public bool IsServerModeSupported { get; set; }

			public bool Is2gSupported { get; set; }

			public bool IsNbIotSupported { get; set; }

			/// <summary>
			/// Reply layout: bytes 0..3 hold the total GSM working time in host byte order, byte 4
			/// the signal strength read as a signed byte, and byte 5 the capability flags. Bytes 6
			/// and 7 are not read. Null throws, and a length other than 8 returns null.
			/// </summary>
			public static GsmConnectionExtraStatistic Parse(byte[] source)
			{
				if (source == null)
				{
					throw new ArgumentNullException("source");
				}

				if (source.Length != 8)
				{
					return null;
				}

				// A zero flags byte throws PulsarDeviceNotSupportedException instead of returning
				// an object with every capability false.
				if (source[0x05] == 0)
				{
					throw new PulsarDeviceNotSupportedException(null);
				}

				GsmConnectionExtraStatistic result = new GsmConnectionExtraStatistic()
				{
					GsmTotalWorkingTime = BitConverter.ToUInt32(source, 0x00),
					SignalStrength = (SByte)source[0x04],
				};

				byte flags = source[0x05];
				// Bit 0 is server mode, bit 1 is 2G and bit 2 is NB-IoT; for example, flags 0x05
				// sets only server mode and NB-IoT.
				result.IsServerModeSupported = (flags & 0x01) == 0x01;
				result.Is2gSupported = (flags & 0x02) == 0x02;
				result.IsNbIotSupported = (flags & 0x04) == 0x04;

				return result;
			}
		}
	}
}
