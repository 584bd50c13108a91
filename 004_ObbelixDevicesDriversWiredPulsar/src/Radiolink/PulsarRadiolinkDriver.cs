/*
 * Radiolink driver that exposes wakeup, operation and frequency settings as device parameters,
 * plus a streaming decoder for radio markers. MarkerTracking copies incoming bytes into a 256-byte
 * window and scans them with a state machine for frames bounded by AA BB and CC DD. It passes each
 * candidate frame body to Marker.Parse. Parse checks the size and checksum, then decodes the
 * address, version, remote time, payload and trailing signal byte. Tracking state persists between
 * Input calls until Reset.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar.Common;
using Obbelix.Protocols;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

using System;
using System.Collections.Generic;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Radiolink
{
	/// <summary>
	/// Драйвер устройств Пульсар Радиолинк.
	/// </summary>
	public sealed partial class PulsarRadiolinkDriver : PulsarIotDeviceDriver
	{
		#region открытые сетевые команды

		public bool NetWakeup
		{
			get
			{
				return NetReadParameter<bool>(8);
			}
			set
			{
				NetWriteParameter(8, value);
			}
		}

		/// <summary>
		/// The enum is written as one byte, and NetReadParameterEnum maps the stored byte back to
		/// the enum.
		/// </summary>
		public WakeupArgMode NetWakeupArg
		{
			get
			{
				return NetReadParameterEnum<WakeupArgMode>(7);
			}
			set
			{
				NetWriteParameter(7, (byte)value);
			}
		}

		public OperationMode NetOperation
		{
			get
			{
				return NetReadParameterEnum<OperationMode>(4);
			}
			set
			{
				NetWriteParameter(4, (byte)value);
			}
		}

		public FrequencyMode NetFrequency
		{
			get
			{
				return NetReadParameterEnum<FrequencyMode>(5);
			}
			set
			{
				NetWriteParameter(5, (byte)value);
			}
		}

		#endregion

		#region nested types

		public sealed class Marker
		{
			private const int FIELD_SIZE_OPTIONS = 2;
			/// <summary>
			/// The sum is 22. Parse compares it with the whole body before stripping two signal
			/// bytes and two checksum bytes, so a body of exactly 22 bytes leaves 18 bytes for
			/// address, version and time, and an empty payload.
			/// </summary>
			private const int BINARY_SIZE_MIN = 4 + 8 + 6 + FIELD_SIZE_OPTIONS + 2;

			public uint Address { get; private set; }
			public VersionInfo Version { get; private set; }
			public DateTime RemoteTime { get; private set; }
			public byte[] Payload { get; private set; }
			public int Signal { get; private set; }

			public SignalLevel SignalLevel
			{
				get
				{
					// Thresholds are inclusive: -50 is Good, -55 is Medium, -70 is Low and -71 is
					// Weak.
					if (Signal >= -50)
						return SignalLevel.Good;
					if (Signal >= -60)
						return SignalLevel.Medium;
					if (Signal >= -70)
						return SignalLevel.Low;

					return SignalLevel.Weak;
				}
			}

			private Marker() { }

			/// <summary>
			/// Returns null for a body that is too short, fails the checksum, or has an undecodable
			/// version or time. Otherwise it returns a Marker.
			/// </summary>
			public static Marker Parse(byte[] source, int count, int offset = 0)
			{
				// The local function moves offset forward and shrinks count, so whatever count
				// remains at the end is the payload length.
				void Advance(int position)
				{
					offset += position;
					count -= position;
				}

				Marker r = new Marker();

				if (count < BINARY_SIZE_MIN)
					return null;

				// вырезаем качество сигнала
				r.Signal = (sbyte)source[offset + count - sizeof(byte) - sizeof(byte)];
				// Signal is taken from the second-to-last byte as a signed value. The last byte is
				// dropped without being read, and both are then excluded from the checksum range.
				count -= sizeof(byte) + sizeof(byte);

				// вырезаем подпись
				if (!BasePulsarAdapter.ChecksumValidate(source, count, offset))
					return null;
				// The two bytes before the signal are validated as the checksum and then excluded,
				// so they do not reach the payload.
				count -= sizeof(byte) + sizeof(byte);

				r.Address = BitConverter.ToUInt32(source, offset);
				Advance(4);

				r.Version = VersionInfo.Parse(source, offset);
				// The offset advances before the null check, which is harmless because a null
				// version ends parsing.
				Advance(8);
				if (r.Version == null)
					return null;

				DateTime? time = PulsarAdapter.DecodeDateTimeSafe(source, offset);
				if (!time.HasValue)
					return null;
				r.RemoteTime = time.Value;
				Advance(6);

				// For a 30-byte body: 30 - 4 trailing bytes - 18 header bytes leaves 8 payload
				// bytes.
				r.Payload = new byte[count];
				Array.Copy(source, offset, r.Payload, 0, count);

				return r;
			}
		}

		/// <summary>
		/// Разбирает получаемые данные в метки.
		/// </summary>
		public sealed class MarkerTracking
		{
			#region constants

			private const byte MAGIC_SYNC_BEGIN_1 = 0xAA;
			private const byte MAGIC_SYNC_BEGIN_2 = 0xBB;
			private const byte MAGIC_SYNC_END_1 = 0xCC;
			private const byte MAGIC_SYNC_END_2 = 0xDD;

			#endregion

			#region fields

			/// <summary>
			/// readIndex marks the start of unconsumed data and writeIndex the end of valid data in
			/// window. packetSize counts the frame bytes already scanned past readIndex.
			/// </summary>
			private int readIndex;
			private int writeIndex;
			private int packetSize;
			private readonly byte[] window = new byte[256];
			private ReadStage stage;

			#endregion

			#region interface

			/// <summary>
			/// Сбрасывает состояние.
			/// </summary>
			public void Reset()
			{
				stage = ReadStage.BeginAA;
				readIndex = 0;
				writeIndex = 0;
				packetSize = 0;
			}

			/// <summary>
			/// Обрабатывает пришедшие данные.
			/// </summary>
			/// <param name="source">Данные с контролем целостности.</param>
			/// <param name="count">Количество входных данных.</param>
			/// <param name="offset">Смещение от начала.</param>
			/// <returns>Все декодированные метки.</returns>
			public IEnumerable<Marker> Input(byte[] source, int count, int offset = 0)
			{
				// Input is an iterator, so these checks and all decoding run only when the result
				// is enumerated. The caller must enumerate to the end, or the rest of source is
				// never copied into the window.
				if(source == null)
					throw new ArgumentNullException(nameof(source));

				if(count < 0)
					throw new ArgumentOutOfRangeException(nameof(count));

				if(offset < 0)
					throw new ArgumentOutOfRangeException(nameof(offset));

				while(count > 0)
				{
					// сдвигаем окно

					int length = writeIndex - readIndex;

					// Unconsumed bytes move to the front. For example, with readIndex 100 and
					// writeIndex 180, 80 bytes go to positions 0–79.
					Array.Copy(window, readIndex, window, 0, length);
					writeIndex -= readIndex;
					readIndex = 0;

					// пишем входные данные в окно

					int part = Math.Min(count, window.Length - writeIndex);

					Array.Copy(source, offset, window, writeIndex, part);
					writeIndex += part;
					offset += part;
					count -= part;

					// разбираем данные в окне

					while(true)
					{
						// loopEnd is the next unexamined byte of the current frame, counted from
						// readIndex.
						int loopEnd = readIndex + packetSize;

						// выходим когда конец окна найти невозможно
						if(loopEnd >= writeIndex)
							break;

						byte value = window[loopEnd];

						switch(stage)
						{
							// In BeginAA every byte is consumed, whether or not it is AA.
							case ReadStage.BeginAA:
								if(value == MAGIC_SYNC_BEGIN_1)
									stage = ReadStage.BeginBB;
								readIndex++;
								break;

							case ReadStage.BeginBB:
								if(value != MAGIC_SYNC_BEGIN_2)
								{
									// readIndex is not advanced, so the same byte is rechecked as
									// a possible AA. For AA AA BB, sync locks on the second AA.
									stage = ReadStage.BeginAA;
									break;
								}
								stage = ReadStage.Content;
								// After sync, readIndex points just past BB, so the frame body
								// starts there.
								readIndex++;
								break;

							case ReadStage.Content:
								// GrowPacket counts the byte before it is compared, so packetSize
								// includes CC once CC is seen.
								if(GrowPacket())
									break;
								if(value != MAGIC_SYNC_END_1)
									break;
								stage = ReadStage.EndDD;
								break;

							case ReadStage.EndDD:
								if(GrowPacket())
									break;
								if(value == MAGIC_SYNC_END_2)
								{
									// packetSize includes both CC and DD, so subtracting two
									// passes only the body. Skipping packetSize afterwards
									// consumes the trailer as well.
									Marker m = Marker.Parse(window, packetSize - sizeof(ushort), readIndex);
									if(m != null)
									{
										// After this yield, the window indexes only move on when
										// the caller asks for the next element.
										yield return m;
										readIndex += packetSize;

										ResetPacket();
										break;
									}
								}
								else if(value == MAGIC_SYNC_END_1)
									break;

								// Any other byte, or a DD whose body fails to parse, means the CC
								// was part of the content, so scanning continues.
								stage = ReadStage.Content;
								break;

							default:
								throw new ArgumentOutOfRangeException(nameof(stage));
						}
					}
				}
			}

			#endregion

			private void ResetPacket()
			{
				packetSize = 0;
				stage = ReadStage.BeginAA;
			}

			private bool GrowPacket()
			{
				// A frame reaching the window size is abandoned. Sync restarts from the same
				// readIndex, and the current byte is not examined.
				if(++packetSize >= window.Length)
				{
					ResetPacket();
					return true;
				}
				return false;
			}

			private enum ReadStage
			{
				BeginAA,
				BeginBB,
				Content,
				EndDD,
			}
		}

		#endregion
	}
}
