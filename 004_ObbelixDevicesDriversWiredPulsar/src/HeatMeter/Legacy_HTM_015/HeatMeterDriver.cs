/*
 * Exposes a heat meter's readings and settings as typed properties, each mapped to a numbered
 * device parameter and read or written through the driver's NetReadParameter and
 * NetWriteParameter. Plain properties go to the device on every access. Related settings are
 * grouped into nested objects; the constructor builds each one once and hands it this driver,
 * which it uses for its own reads and writes. Settings that share one packed parameter (archive
 * depths, display, serial interfaces, metering mode) cache the packed value after the first read
 * and decode each field by shifting and masking. A setter re-encodes the whole value, writes it,
 * and drops the cache so the next read goes back to the device. Channels lists the measurement
 * channels as static ChannelInfo descriptors.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015
{
    public class HeatMeterDriver : PulsarIotDeviceDriver
	{
		/// <summary>
		/// Reads as true only when the byte at parameter 4 is exactly 1, so any other stored value,
		/// such as 2, reads as false. The setter writes 1 or 0.
		/// </summary>
		public bool NetIsWinterSummerAutoSwitch
		{
			get { return NetReadParameter<byte>(4) == 1; }
			set { NetWriteParameter(4, value ? 1 : 0); }
		}

		public uint NetSerialNumber => NetReadParameter<uint>(5);

		public uint NetErrorMask => NetReadParameter<uint>(6);

		public byte NetDeviceStatus => NetReadParameter<byte>(8);

		public byte NetLastPackageRSSI => NetReadParameter<byte>(9);

		public ushort NetBatteryVoltage => NetReadParameter<ushort>(10);

		public uint NetWorkingDuration
		{
			get { return NetReadParameter<uint>(12); }
			set { NetWriteParameter(12, value); }
		}

		public uint NetWorkingWithErrorsDuration
		{
			get { return NetReadParameter<uint>(13); }
			set { NetWriteParameter(13, value); }
		}

		public uint NetWorkingWithErrorsMask
		{
			get { return NetReadParameter<uint>(14); }
			set { NetWriteParameter(14, value); }
		}

		public ushort NetMicrocontrollerTemperature => NetReadParameter<ushort>(11);

		public float NetTemperatureDropHysteresis
		{
			get { return NetReadParameter<float>(82); }
			set { NetWriteParameter(82, value); }
		}

		public float NetMinimumTemperatureDifference
		{
			get { return NetReadParameter<float>(85); }
			set { NetWriteParameter(85, value); }
		}

		public float NetFlowSensitivity
		{
			get { return NetReadParameter<float>(81); }
			set { NetWriteParameter(81, value); }
		}

		public float NetMinimumConsumption
		{
			get { return NetReadParameter<float>(83); }
			set { NetWriteParameter(83, value); }
		}

		public float NetMaximumConsumption
		{
			get { return NetReadParameter<float>(84); }
			set { NetWriteParameter(84, value); }
		}

		public uint NetArchiveChannelsMask
		{
			get { return NetReadParameter<uint>(27); }
			set { NetWriteParameter(27, value); }
		}

		/// <summary>
		/// The four archive depths share the single 64-bit parameter 28. This object caches that
		/// parameter and re-encodes it on each change.
		/// </summary>
		public ArchivingDepthInfo NetArchivingDepthInfo { get; }


		public PulseCablesParameters NetPulseCables { get; }

		public DisplayConfiguration NetDisplayConfiguration { get; }

		/// <summary>
		/// Both serial interfaces use one type and differ only by the parameter address the
		/// constructor passes in.
		/// </summary>
		public TransferInterfaceConfiguration NetRS485Configuration { get; }

		public TransferInterfaceConfiguration NetInfraRedPortConfiguration { get; }

		public uint NetBroadbandMarkersTransmittedCount
		{
			get { return NetReadParameter<uint>(149); }
			set { NetWriteParameter(149, value); }
		}

		public uint NetNarrowbandOrLoraMarkersTransmittedCount
		{
			get { return NetReadParameter<uint>(150); }
			set { NetWriteParameter(150, value); }
		}

		public byte NetMBusNetworkAddress
		{
			get { return NetReadParameter<byte>(208); }
			set { NetWriteParameter(208, value); }
		}

		public NarrowbandRadioParameters NetNarrowbandRadioParameters { get; }

		public LoraParameters NetLoraParameters { get; }

		public EnergyAndTemperatureMeteringInfo NetEnergyAndTemperatureMeteringInfo { get; }

		#region Channels

		/// <summary>
		/// Static channel descriptors by channel number. Each is float except the two uint channels
		/// at the end. Derived drivers add channels by inheriting from this class.
		/// </summary>
		public class Channels
		{
			public static readonly ChannelInfo InputTemperatureChannelInfo =
				new ChannelInfo<float>(2);

			public static readonly ChannelInfo OutputTemperatureChannelInfo =
				new ChannelInfo<float>(3);

			public static readonly ChannelInfo DifferenceTemperatureChannelInfo =
				new ChannelInfo<float>(4);

			public static readonly ChannelInfo PowerChannelInfo =
				new ChannelInfo<float>(5);

			public static readonly ChannelInfo VolumeChannelInfo =
				new ChannelInfo<float>(7);

			public static readonly ChannelInfo ConsumptionChannelInfo =
				new ChannelInfo<float>(8);

			public class PulseInputs
			{
				public static readonly ChannelInfo Input1;
				public static readonly ChannelInfo Input2;
				public static readonly ChannelInfo Input3;
				public static readonly ChannelInfo Input4;

				/// <summary>
				/// The pulse inputs take four consecutive channels starting at 9, so Input1 is
				/// channel 9 and Input4 is channel 12.
				/// </summary>
				static PulseInputs()
				{
					const int ADDRESS = 9;

					Input1 = new ChannelInfo<float>(ADDRESS);
					Input2 = new ChannelInfo<float>(ADDRESS + 1);
					Input3 = new ChannelInfo<float>(ADDRESS + 2);
					Input4 = new ChannelInfo<float>(ADDRESS + 3);
				}
			}

			public static readonly ChannelInfo DurationNormalOperationChannelInfo =
				new ChannelInfo<uint>(19);

			public static readonly ChannelInfo ErrorFlagsChannelInfo =
				new ChannelInfo<uint>(28);
		}

		#endregion

		#region ArchivingDepthInfo

		/// <summary>
		/// Holds four ushort depths in parameter 28, 16 bits each: hourly in bits 0–15, daily in
		/// 16–31, monthly in 32–47 and event log in 48–63. For example, hourly 1000 and daily 90,
		/// with the others 0, encode as 90 &lt;&lt; 16 | 1000 = 5899240.
		/// </summary>
		public class ArchivingDepthInfo
		{
			private readonly HeatMeterDriver _driver;

			private ulong _mask;
			private bool _isMaskActual = false;

			/// <summary>
			/// The getters fill these backing fields, and ChangeParameter reads them when it
			/// rebuilds the mask.
			/// </summary>
			public ushort _hourlyArchiveDepth;

			public ArchivingDepthInfo(HeatMeterDriver driver)
			{
				_driver = driver;
			}

			public ushort HourlyArchiveDepth
			{
				// The getter also stores the decoded value in the backing field. ChangeParameter
				// rebuilds the mask from all four fields, first read from the device.
				get => _hourlyArchiveDepth = (ushort)GetActualMask();
				set => ChangeParameter(ref _hourlyArchiveDepth, value);
			}

			public ushort _dailyArchiveDepth;

			public ushort DailyArchiveDepth
			{
				get => _dailyArchiveDepth = (ushort)(GetActualMask() >> 16);
				set => ChangeParameter(ref _dailyArchiveDepth, value);
			}

			public ushort _monthlyArchiveDepth;

			public ushort MonthlyArchiveDepth
			{
				get => _monthlyArchiveDepth = (ushort)(GetActualMask() >> 32);
				set => ChangeParameter(ref _monthlyArchiveDepth, value);
			}

			public ushort _eventLogDepth;

			public ushort EventLogDepth
			{
				get => _eventLogDepth = (ushort)(GetActualMask() >> 48);
				set => ChangeParameter(ref _eventLogDepth, value);
			}

			/// <summary>
			/// Reads parameter 28 only on the first call or after a write. Otherwise it returns the
			/// cached mask, so changes made on the device in between are not seen through this
			/// object.
			/// </summary>
			private ulong GetActualMask()
			{
				if (_isMaskActual)
					return _mask;

				_isMaskActual = true;

				return _mask = _driver.NetReadParameter<ulong>(28);
			}

			/// <summary>
			/// The depths not set keep what the device holds: all four are read first. Setting a
			/// value equal to the device's writes nothing.
			/// </summary>
			private void ChangeParameter<T>(ref T field, T value)
			{
				// The four getters reload every backing field from the mask, including the one
				// passed by ref, so the comparison below is made against the device's current
				// value.
				_ = (HourlyArchiveDepth, DailyArchiveDepth, MonthlyArchiveDepth, EventLogDepth);
				if (field.Equals(value))
					return;
				field = value;
				ulong mask = ((ulong)_eventLogDepth << 48) | ((ulong)_monthlyArchiveDepth << 32) | ((ulong)_dailyArchiveDepth << 16) | _hourlyArchiveDepth;
				_driver.NetWriteParameter(28, mask);
				// Dropping the cache makes the next getter read back what the device actually
				// stored instead of the value just sent.
				_isMaskActual = false;
			}
		}

		#endregion

		/// <summary>
		/// Holds two float parameters of one pulse channel, at addresses fixed for each instance by
		/// PulseCablesParameters.
		/// </summary>
		public class PulseCableParameters
		{
			private readonly byte _weightAddress;
			private readonly byte _durationAddress;
			private readonly HeatMeterDriver _driver;

			public PulseCableParameters(byte weightAddress, byte durationAddress, HeatMeterDriver driver)
			{
				_weightAddress = weightAddress;

				_durationAddress = durationAddress;

				_driver = driver;
			}

			public float PulseWeight
			{
				get { return _driver.NetReadParameter<float>(_weightAddress); }
				set { _driver.NetWriteParameter(_weightAddress, value); }
			}

			public float PulseDuration
			{
				get { return _driver.NetReadParameter<float>(_durationAddress); }
				set { _driver.NetWriteParameter(_durationAddress, value); }
			}
		}

		public enum PulseOutputType
		{
			[Description("Энергия")]
			Energy,

			[Description("Объем")]
			Volume
		}

		/// <summary>
		/// Adds an output type and a pause duration to a pulse channel. It keeps its own driver
		/// reference because the base class field is private.
		/// </summary>
		public class PulseOutputParameters : PulseCableParameters
		{
			private readonly byte _outputTypeAddress;
			private readonly byte _pauseAddress;
			private readonly HeatMeterDriver _driver;

			public PulseOutputParameters(byte outputTypeAddress,
				byte pauseAddress,
				byte weightAddress,
				byte durationAddress,
				HeatMeterDriver driver) : base(weightAddress, durationAddress, driver)
			{
				_outputTypeAddress = outputTypeAddress;
				_pauseAddress = pauseAddress;
				_driver = driver;
			}

			public float PauseDuration
			{
				get { return _driver.NetReadParameter<float>(_pauseAddress); }
				set { _driver.NetWriteParameter(_pauseAddress, value); }
			}

			public PulseOutputType OutputType
			{
				// The stored byte is cast straight to the enum: 0 is Energy and 1 is Volume. Any
				// other byte gives an unnamed enum value.
				get { return (PulseOutputType)_driver.NetReadParameter<byte>(_outputTypeAddress); }
				set { _driver.NetWriteParameter(_outputTypeAddress, (byte)value); }
			}
		}

		public class PulseCablesParameters
		{
			private readonly HeatMeterDriver _driver;
			private const byte INPUTS_COUNT_PARAMETER_ADDRESS = 19;

			public PulseCableParameters Input1 { get; }

			public PulseCableParameters Input2 { get; }

			public PulseCableParameters Input3 { get; }

			public PulseCableParameters Input4 { get; }

			public PulseOutputParameters Output { get; }

			public PulseCablesParameters(HeatMeterDriver driver)
			{
				const byte BASE_WEIGHT_ADDRESS = 32;
				const byte BASE_DURATION_ADDRESS = BASE_WEIGHT_ADDRESS + 1;

				var weightAddress = BASE_WEIGHT_ADDRESS;
				var durationAddress = BASE_DURATION_ADDRESS;

				// Each channel takes a block of three addresses. The += inside each argument moves
				// both addresses on by 3 before use, giving weight/duration 32/33, 35/36, 38/39
				// and 41/42 for the inputs and 44/45 for the output, whose type is at 23 and pause
				// at 46.
				Input1 = new PulseCableParameters(weightAddress, durationAddress, driver);
				Input2 = new PulseCableParameters(weightAddress += 3, durationAddress += 3, driver);
				Input3 = new PulseCableParameters(weightAddress += 3, durationAddress += 3, driver);
				Input4 = new PulseCableParameters(weightAddress += 3, durationAddress += 3, driver);
				Output = new PulseOutputParameters(23, 46, weightAddress += 3, durationAddress += 3, driver);

				_driver = driver;
			}

			public byte InputsCount
			{
				get { return _driver.NetReadParameter<byte>(INPUTS_COUNT_PARAMETER_ADDRESS); }
				set { _driver.NetWriteParameter(INPUTS_COUNT_PARAMETER_ADDRESS, value); }
			}
		}

		/// <summary>
		/// Packs four display settings into the 16-bit parameter 26: language in bits 0–1, model in
		/// bits 2–7, energy unit in 8–11 and power unit in 12–15. For example, English, YDDC43135A,
		/// GCAL and KW encode as 3 &lt;&lt; 12 | 2 &lt;&lt; 8 | 1 &lt;&lt; 2 | 1 = 12805.
		/// </summary>
		public class DisplayConfiguration
		{
			public enum Language
			{
				Russian,
				English
			}

			public enum Model
			{
				EL00783TR3,
				YDDC43135A
			}

			public enum EnergyUnit
			{
				[Description("Ккал")]
				KCAL = 0,

				[Description("Мкал")]
				MCAL,

				[Description("Гкал")]
				GCAL,

				[Description("Квт/ч")]
				KWH,

				[Description("Мвт/ч")]
				MWH,

				[Description("Гдж")]
				GJ
			}

			public enum PowerUnit
			{
				[Description("Ккал/ч")]
				KCALH = 0,

				[Description("Мкал/ч")]
				MCALH,

				[Description("Гкал/ч")]
				GCALH,

				[Description("Квт")]
				KW,

				[Description("Мвт")]
				MW,

				[Description("Гдж/ч")]
				GJH,
			}

			private readonly HeatMeterDriver _driver;

			public DisplayConfiguration(HeatMeterDriver driver)
			{
				_driver = driver;
			}

			private short _mask;
			private bool _isMaskActual = false;

			private Language _language;

			public Language NetLanguage
			{
				get => _language = (Language)(GetActualMask() & 0b11);
				set => ChangeParameter(ref _language, value);
			}


			private Model _model;
			public Model NetModel
			{
				get => _model = (Model)((GetActualMask() >> 2) & 0b111111);
				set => ChangeParameter(ref _model, value);
			}

			private EnergyUnit _energyUnit;

			public EnergyUnit NetEnergyUnit
			{
				get => _energyUnit = (EnergyUnit)((GetActualMask() >> 8) & 0b1111);
				set => ChangeParameter(ref _energyUnit, value);
			}

			private PowerUnit _powerUnit;

			public PowerUnit NetPowerUnit
			{
				// Masking with 0b1111 after the shift also removes the sign bits that a negative
				// short carries into the shifted value.
				get => _powerUnit = (PowerUnit)((GetActualMask() >> 12) & 0b1111);
				set => ChangeParameter(ref _powerUnit, value);
			}


			/// <summary>
			/// Reads parameter 26 once and serves the cached value until the next write.
			/// </summary>
			private short GetActualMask()
			{
				if (_isMaskActual)
					return _mask;

				_isMaskActual = true;

				return _mask = _driver.NetReadParameter<short>(26);
			}

			private void ChangeParameter<T>(ref T field, T value)
			{
				// The settings not set keep what the device holds: all four are read first.
				_ = (NetLanguage, NetModel, NetEnergyUnit, NetPowerUnit);
				// The comparison comes after the refresh, so a value equal to what the device
				// holds writes nothing and keeps the cache.
				if (field.Equals(value))
					return;
				field = value;
				short mask = (short)((((int)_powerUnit) << 12) | (((int)_energyUnit) << 8) | (((int)_model) << 2) | ((int)_language));
				_driver.NetWriteParameter(26, mask);
				// The next getter reads parameter 26 again.
				_isMaskActual = false;
			}
		}

		/// <summary>
		/// Encodes one byte per serial interface at the constructor's address: speed in bits 0–3,
		/// data-bits flag in bit 4, stop-bits flag in bit 5 and even check in bits 6–7. For
		/// example, speed 5, data 1, stop 0 and even check 1 encode as 64 | 16 | 5 = 85.
		/// </summary>
		public class TransferInterfaceConfiguration
		{
			private readonly HeatMeterDriver _driver;
			private readonly byte _parameterAddress;

			private byte _mask;
			private bool _isMaskActual = false;

			public TransferInterfaceConfiguration(HeatMeterDriver driver, byte parameterAddress)
			{
				_driver = driver;
				_parameterAddress = parameterAddress;
			}

			public byte _receiveTransmitSpeed;

			public byte ReceiveTransmitSpeed
			{
				get => _receiveTransmitSpeed = (byte)(GetActualMask() & 0b1111);
				set => ChangeParameter(ref _receiveTransmitSpeed, value);
			}

			public byte _dataBitsCount;

			public byte DataBitsCount
			{
				get => _dataBitsCount = (byte)((GetActualMask() >> 4) & 1);
				set => ChangeParameter(ref _dataBitsCount, value);
			}

			public byte _stopBitsCount;

			public byte StopBitsCount
			{
				get => _stopBitsCount = (byte)((GetActualMask() >> 5) & 1);
				set => ChangeParameter(ref _stopBitsCount, value);
			}

			public byte _evenCheck;

			public byte EvenCheck
			{
				// There is no mask after the shift, so both top bits are returned and the result
				// ranges from 0 to 3.
				get => _evenCheck = (byte)(GetActualMask() >> 6);
				set => ChangeParameter(ref _evenCheck, value);
			}

			private byte GetActualMask()
			{
				if (_isMaskActual)
					return _mask;

				_isMaskActual = true;

				return _mask = _driver.NetReadParameter<byte>(_parameterAddress);
			}

			private void ChangeParameter<T>(ref T field, T value)
			{
				// The settings not set keep what the device holds: all four are read first.
				_ = (ReceiveTransmitSpeed, DataBitsCount, StopBitsCount, EvenCheck);
				if (field.Equals(value))
					return;
				field = value;
				// Speed, data bits and stop bits are masked to their widths. The even check is
				// shifted unmasked, so only its low two bits survive the byte cast; for example, 4
				// << 6 becomes 0.
				byte mask = (byte)(_evenCheck << 6 | (_stopBitsCount & 1) << 5 | (_dataBitsCount & 1) << 4 | _receiveTransmitSpeed & 0b1111);
				_driver.NetWriteParameter(_parameterAddress, mask);
				_isMaskActual = false;
			}
		}

		#region RadioParameters

		/// <summary>
		/// Each property reads or writes one parameter in the 0x1000 range on every access, with no
		/// caching.
		/// </summary>
		public class NarrowbandRadioParameters
		{
			private readonly HeatMeterDriver _driver;

			public NarrowbandRadioParameters(HeatMeterDriver driver)
			{
				_driver = driver;
			}

			public byte NetTransmitterPower
			{
				get => _driver.NetReadParameter<byte>(0x1000);
				set => _driver.NetWriteParameter(0x1000, value);
			}

			public byte NetNarrowbandMarkersRepeatCount
			{
				get => _driver.NetReadParameter<byte>(0x1001);
				set => _driver.NetWriteParameter(0x1001, value);
			}

			public byte NetNarrowbandMarkersEncodeMode
			{
				get => _driver.NetReadParameter<byte>(0x1002);
				set => _driver.NetWriteParameter(0x1002, value);
			}

			public short NetNarrowbandChannelsOffset
			{
				get => _driver.NetReadParameter<short>(0x1003);
				set => _driver.NetWriteParameter(0x1003, value);
			}

			/// <summary>
			/// Write-only. Any assigned value is ignored, and 0 is written to 0x10F1.
			/// </summary>
			public ushort RequestToUrgentTransferNarrowbandMarker { set => _driver.NetWriteParameter(0x10F1, 0); }
		}

		#endregion

		#region LoraParameters

		/// <summary>
		/// Groups the LoRa settings into five sub-objects, all sharing the same driver.
		/// </summary>
		public class LoraParameters
		{
			public LoraParameters(HeatMeterDriver driver)
			{
				Keys = new LoraKeys(driver);

				Region = new LoraRegion(driver);

				Marker = new LoraMarker(driver);

				ConnectionTest = new LoraConnectionTest(driver);

				AdaptiveRelaySpeed = new LoraAdaptiveRelaySpeed(driver);
			}

			public LoraKeys Keys { get; }

			public LoraRegion Region { get; }

			public LoraMarker Marker { get; }

			public LoraConnectionTest ConnectionTest { get; }

			public LoraAdaptiveRelaySpeed AdaptiveRelaySpeed { get; }

			public class LoraKeys
			{
				private readonly HeatMeterDriver _driver;

				public LoraKeys(HeatMeterDriver driver)
				{
					_driver = driver;
				}

				public string NetDeviceEUI
				{
					// Reads the parameter as raw bytes and returns them as uppercase hex with
					// BitConverter's dashes removed. For example, bytes 0x0A and 0xFF give "0AFF".
					get => ReadBytes(0x1100);
					set
					{
						// A string that is not exactly 16 characters is ignored and nothing is
						// written. Sixteen hex characters make 8 bytes.
						if (value.Length != 16)
							return;
						var bytes = GetBytes(value);
						_driver.NetWriteParameter(0x1100, bytes);
					}
				}

				public string NetAppEUI
				{
					get => ReadBytes(0x1101);
					set
					{
						if (value.Length != 16)
							return;
						var bytes = GetBytes(value);
						_driver.NetWriteParameter(0x1101, bytes);
					}
				}

				/// <summary>
				/// Write-only. A 32-character hex string gives 16 bytes: bytes 8–15 go to 0x1102
				/// and bytes 0–7 to 0x1103. For 00112233445566778899AABBCCDDEEFF, the first write
				/// carries 88 to FF and the second 00 to 77. Null or any other length writes
				/// nothing.
				/// </summary>
				public string NetAppKey
				{
					set
					{
						if (value == null || value.Length != 32)
							return;
						var bytes = GetBytes(value);
						_driver.NetWriteParameter(0x1102, bytes.Skip(8).Take(8).ToArray());
						_driver.NetWriteParameter(0x1103, bytes.Take(8).ToArray());
					}
				}

				private string ReadBytes(int address)
				{
					return BitConverter.ToString(_driver.NetReadParameter(address)).Replace("-", string.Empty);
				}

				/// <summary>
				/// Turns each pair of hex characters into one byte, left to right, so "1A2B" gives
				/// 0x1A then 0x2B. Convert.ToByte throws FormatException on a pair that is not hex.
				/// </summary>
				private byte[] GetBytes(string hex)
				{
					var keyByteArray = new byte[hex.Length / 2];
					for (int i = 0; i < hex.Length; i = i + 2)
					{
						keyByteArray[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
					}
					return keyByteArray;
				}
			}

			/// <summary>
			/// Each property passes straight through to parameter 0x1110, 0x1112 or 0x1113.
			/// </summary>
			public class LoraRegion
			{
				private readonly HeatMeterDriver _driver;

				public LoraRegion(HeatMeterDriver driver)
				{
					_driver = driver;
				}

				public byte NetFrequencyPlan
				{
					get => _driver.NetReadParameter<byte>(0x1110);
					set => _driver.NetWriteParameter(0x1110, value);
				}

				public byte NetDefaultPower
				{
					get => _driver.NetReadParameter<byte>(0x1112);
					set => _driver.NetWriteParameter(0x1112, value);
				}

				public byte NetJoinAcceptWindow
				{
					get => _driver.NetReadParameter<byte>(0x1113);
					set => _driver.NetWriteParameter(0x1113, value);
				}
			}

			public class LoraMarker
			{
				private readonly HeatMeterDriver _driver;

				public LoraMarker(HeatMeterDriver driver)
				{
					_driver = driver;
				}

				public byte NetTriesCount
				{
					get => _driver.NetReadParameter<byte>(0x1120);
					set => _driver.NetWriteParameter(0x1120, value);
				}

				public byte NetCountPerDay
				{
					get => _driver.NetReadParameter<byte>(0x1121);
					set => _driver.NetWriteParameter(0x1121, value);
				}

				public byte NetOfflineCacheDepth
				{
					get => _driver.NetReadParameter<byte>(0x1122);
					set => _driver.NetWriteParameter(0x1122, value);
				}
			}

			public class LoraConnectionTest
			{
				private readonly HeatMeterDriver _driver;

				public LoraConnectionTest(HeatMeterDriver driver)
				{
					_driver = driver;
				}

				public byte NetTriesCount
				{
					get => _driver.NetReadParameter<byte>(0x1130);
					set => _driver.NetWriteParameter(0x1130, value);
				}

				public byte NetMarkerPrescaler
				{
					get => _driver.NetReadParameter<byte>(0x1131);
					set => _driver.NetWriteParameter(0x1131, value);
				}
			}

			public class LoraAdaptiveRelaySpeed
			{
				private readonly HeatMeterDriver _driver;

				public LoraAdaptiveRelaySpeed(HeatMeterDriver driver)
				{
					_driver = driver;
				}

				public bool NetIsEnabled
				{
					// Reads as true only for a stored 1. The setter writes 1 or 0.
					get => _driver.NetReadParameter<byte>(0x1140) == 1;
					set => _driver.NetWriteParameter(0x1140, value ? 1 : 0);
				}

				public byte ManualControlThreshold
				{
					get => _driver.NetReadParameter<byte>(0x1141);
					set => _driver.NetWriteParameter(0x1141, value);
				}
			}
		}

		#endregion

		/// <summary>
		/// Packs the metering mode into the byte at parameter 15: accounting type in bits 0–2,
		/// return-pipe flag in bit 3, input and output virtual-thermometer flags in bits 4 and 5,
		/// and universal mode in bit 7. For example, Heat (2) on the return pipe with universal
		/// mode on encodes as 128 | 8 | 2 = 138.
		/// </summary>
		public class EnergyAndTemperatureMeteringInfo
		{
			private readonly HeatMeterDriver driver;

			public EnergyAndTemperatureMeteringInfo(HeatMeterDriver driver)
			{
				this.driver = driver;
			}

			private byte mask;
			private bool isMaskActual = false;

			/// <summary>
			/// Values count up from 0 in declaration order, so the three bits 0–2 cover all seven
			/// of them (0–6).
			/// </summary>
			public enum EnergyAccountingType
			{
				[Description("Счетчик воды")]
				WaterMeter,

				[Description("Холод")]
				Cold,

				[Description("Тепло")]
				Heat,

				[Description("Холод и тепло")]
				Mixed,

				[Description("Тепло с одним расходомером")]
				Heating,

				[Description("Тепло с двумя расходомерами")]
				Flowmeter2,

				[Description("Тепло с тремя расходомерами")]
				Flowmeter3
			}

			private EnergyAccountingType energyAccountingType;

			public EnergyAccountingType NetEnergyAccounting
			{
				get => energyAccountingType = (EnergyAccountingType)(GetActualMask() & 0b111);
				set => ChangeParameter(ref energyAccountingType, value);
			}

			private bool isInstallOnReturnPipe;

			public bool NetIsInstallOnReturnPipe
			{
				get => isInstallOnReturnPipe = (GetActualMask() & 0b1000) != 0;
				set => ChangeParameter(ref isInstallOnReturnPipe, value);
			}

			private byte inputThermometerIsVirtual;

			public byte NetInputThermometerIsVirtual
			{
				// Bit 4 is the input flag and bit 5 the output flag; CreateMask packs bit 0 of each
				// back into place.
				get => inputThermometerIsVirtual = (byte)((GetActualMask() >> 4) & 1);
				set => ChangeParameter(ref inputThermometerIsVirtual, value);
			}

			private byte outputThermometerIsVirtual;

			public byte NetOutputThermometerIsVirtual
			{
				get => outputThermometerIsVirtual = (byte)((GetActualMask() >> 5) & 1);
				set => ChangeParameter(ref outputThermometerIsVirtual, value);
			}

			protected bool isUniversalModeEnabled;

			/// <summary>
			/// This property is virtual, and GetActualMask, ChangeParameter and CreateMask are
			/// protected, so a derived type can decode or encode the mask differently.
			/// </summary>
			public virtual bool NetIsUniversalModeEnabled
			{
				get => isUniversalModeEnabled = (GetActualMask() & 0b10000000) != 0;
				set => ChangeParameter(ref isUniversalModeEnabled, value);
			}

			/// <summary>
			/// Reads parameter 15 once and serves the cached byte until ChangeParameter writes.
			/// </summary>
			protected byte GetActualMask()
			{
				if (isMaskActual)
					return mask;

				isMaskActual = true;

				return mask = driver.NetReadParameter<byte>(15);
			}

			/// <summary>
			/// Compares against the backing field as its getter last stored it. CreateMask then
			/// encodes all five backing fields as they currently stand.
			/// </summary>
			protected void ChangeParameter<T>(ref T field, T value)
			{
				if (field.Equals(value))
					return;
				field = value;
				byte mask = CreateMask();
				driver.NetWriteParameter(15, mask);
				isMaskActual = false;
			}

			protected virtual byte CreateMask()
			{
				// Bit 6 is not part of this encoding, so it is always written as 0.
				return (byte)((isUniversalModeEnabled ? 1 : 0) << 7 | (outputThermometerIsVirtual & 1) << 5 | (inputThermometerIsVirtual & 1) << 4 | (isInstallOnReturnPipe ? 1 : 0) << 3 | ((byte)energyAccountingType & 0b111));
			}
		}

		/// <summary>
		/// Each grouped settings object is created once here and keeps this driver for its reads
		/// and writes. The two transfer interfaces differ only in parameter address: 0x15 for RS485
		/// and 0x16 for the infrared port.
		/// </summary>
		public HeatMeterDriver()
		{
			NetPulseCables = new HeatMeterDriver.PulseCablesParameters(this);

			NetNarrowbandRadioParameters = new HeatMeterDriver.NarrowbandRadioParameters(this);

			NetLoraParameters = new HeatMeterDriver.LoraParameters(this);

			NetArchivingDepthInfo = new HeatMeterDriver.ArchivingDepthInfo(this);
			
			NetEnergyAndTemperatureMeteringInfo = new HeatMeterDriver.EnergyAndTemperatureMeteringInfo(this);

			NetDisplayConfiguration = new HeatMeterDriver.DisplayConfiguration(this);

			NetRS485Configuration = new HeatMeterDriver.TransferInterfaceConfiguration(this, 0x15);

			NetInfraRedPortConfiguration = new HeatMeterDriver.TransferInterfaceConfiguration(this, 0x16);

        }
	}
}
