/*
 * Generic water meter driver exposing device parameters as properties. Each getter or setter is
 * one NetReadParameter or NetWriteParameter call with a fixed parameter id and value type, so
 * every access is a device transaction and nothing is cached. PulseCablesParameters and its nested
 * PulseInput and PulseOutput compute parameter ids from a base id. Channels holds static channel
 * ids with their value types.
 */
using System.ComponentModel;

using Obbelix.Devices.Drivers.Wired.Pulsar.Common;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base
{
	/// <summary>
	///  Универсальный драйвер водомера.
	/// </summary>
	public class GenericWaterMeterDriver : PulsarIotDeviceDriver
	{
		public GenericWaterMeterDriver()
		{
			// The helper objects keep a reference to this driver, so their properties read and
			// write through it.
			NetPusleCablesParameters = new PulseCablesParameters(this);
			NetArchivingDepthInfo = new ArchivingDepthInfo(this);
		}

		#region открытые сетевые команды

		/// <summary>
		/// Read-only: there is no setter, so the serial cannot be written through this driver.
		/// </summary>
		public uint NetSerialNumber
		{
			get
			{
				return NetReadParameter<uint>(3);
			}
		}

		public uint NetWorkingWithErrorsDuration
		{
			get
			{
				return NetReadParameter<uint>(7);
			}
			set
			{
				NetWriteParameter(7, value);
			}
		}

		public uint NetWorkingDuration
		{
			get
			{
				return NetReadParameter<uint>(10);
			}
			set
			{
				NetWriteParameter(10, value);
			}
		}

		public ushort NetBatteryVoltage
		{
			get
			{
				return NetReadParameter<ushort>(64);
			}
		}

		public EepromSize NetEepromSize
		{
			get
			{
				// The raw byte is cast without a range check, so an unknown value becomes an
				// undefined EepromSize.
				return (EepromSize)NetReadParameter<byte>(128);
			}
		}

		/// <summary>
		/// Битовая маска активных каналов архивирования.
		/// </summary>
		public uint NetArchiveChannelsMask
		{
			get
			{
				return NetReadParameter<uint>(129);
			}
			set
			{
				NetWriteParameter(129, value);
			}
		}

		public ArchivingDepthInfo NetArchivingDepthInfo { get; }

		public PulseCablesParameters NetPusleCablesParameters { get; }

		public byte NetMBusNetworkAddress
		{
			get
			{
				return NetReadParameter<byte>(224);
			}
			set
			{
				NetWriteParameter(224, value);
			}
		}

		/// <summary>
		/// Stored as one byte in both directions.
		/// </summary>
		public UartConfigurations NetUartConfig
		{
			get
			{
				return (UartConfigurations)NetReadParameter<byte>(240);
			}
			set
			{
				NetWriteParameter(240, (byte)value);
			}
		}

		public float NetConsumption
		{
			get
			{
				return NetReadParameter<float>(256);
			}
		}

		public float NetMinimumConsumption
		{
			get
			{
				return NetReadParameter<float>(259);
			}
		}

		public float NetMaximumConsumption
		{
			get
			{
				return NetReadParameter<float>(260);
			}
		}

		public float NetFlowSensitivity
		{
			get
			{
				return NetReadParameter<float>(261);
			}
		}

		public bool NetIsReverseFlowEnabled
		{
			get
			{
				// Only the byte value 1 counts as enabled. Zero and any other value read as false.
				return NetReadParameter<byte>(299) == 1;
			}
		}

		public short NetMicrocontrollerTemperature
		{
			get
			{
				return NetReadParameter<short>(305);
			}
		}

		/// <summary>
		/// Счетчик магнитов.
		/// </summary>
		public ulong NetMagnetSituationCounter
		{
			get
			{
				// The four situation counters use consecutive ids 1280–1283 and are each read as
				// 64-bit values.
				return NetReadParameter<ulong>(1280);
			}
		}

		/// <summary>
		/// Счетчик изменений направления потока.
		/// </summary>
		public ulong NetReversiveFlowSituationCounter
		{
			get
			{
				return NetReadParameter<ulong>(1281);
			}
		}

		/// <summary>
		/// Счетчик переходов расхода через <see cref="NetMaximumConsumption"/>.
		/// </summary>
		public ulong NetHighFlowSituationCounter
		{
			get
			{
				return NetReadParameter<ulong>(1282);
			}
		}

		/// <summary>
		/// Счетчик переходов расхода через <see cref="NetMinimumConsumption"/>.
		/// </summary>
		public ulong NetLowFlowSituationCounter
		{
			get
			{
				return NetReadParameter<ulong>(1283);
			}
		}

		#endregion

		/// <summary>
		/// Channel ids 0, 1, 6 and 7 hold totals and flags, and 8–11 the pulse inputs. The generic
		/// argument gives each channel's value type.
		/// </summary>
		public class Channels
		{
			public static readonly ChannelInfo InputPipeVolumeChannelInfo = new ChannelInfo<float>(0);
			public static readonly ChannelInfo InputPipeReverseVolumeChannelInfo = new ChannelInfo<float>(1);
			public static readonly ChannelInfo DurationNormalOperationChannelInfo = new ChannelInfo<uint>(6);
			public static readonly ChannelInfo ErrorFlagsChannelInfo = new ChannelInfo<uint>(7);

			public class PulseInputs
			{
				public static readonly ChannelInfo Input1 = new ChannelInfo<float>(8);
				public static readonly ChannelInfo Input2 = new ChannelInfo<float>(9);
				public static readonly ChannelInfo Input3 = new ChannelInfo<float>(10);
				public static readonly ChannelInfo Input4 = new ChannelInfo<float>(11);
			}
		}

		/// <summary>
		/// Output parameters start at 160. The four inputs start at 192, 195, 198 and 201, three
		/// ids apart. The output and input counts are read from ids 191 and 223.
		/// </summary>
		public class PulseCablesParameters
		{
			protected readonly GenericWaterMeterDriver driver;

			public PulseCablesParameters(GenericWaterMeterDriver driver)
			{
				this.driver = driver;

				// For Output1 the ids are weight 161, duration 162 and direction 163. The base id
				// 160 itself is not accessed.
				Output1 = new PulseOutput(driver, 160);

				// Each input uses its base id for weight and the next id for minimal pulse, so
				// Input2 uses 195 and 196.
				Input1 = new PulseInput(driver, 192);
				Input2 = new PulseInput(driver, 195);
				Input3 = new PulseInput(driver, 198);
				Input4 = new PulseInput(driver, 201);
			}

			public byte OutputsCount
			{
				get
				{
					return driver.NetReadParameter<byte>(191);
				}
			}

			public byte InputsCount
			{
				get
				{
					return driver.NetReadParameter<byte>(223);
				}
			}

			/// <summary>
			/// The getters are virtual, so a derived class can return other objects. The base
			/// constructor still fills these backing fields.
			/// </summary>
			public virtual PulseOutput Output1 { get; }

			public virtual PulseInput Input1 { get; }
			public virtual PulseInput Input2 { get; }
			public virtual PulseInput Input3 { get; }
			public virtual PulseInput Input4 { get; }

			public class PulseInput
			{
				protected readonly GenericWaterMeterDriver driver;
				protected readonly ushort addressOffset;

				public PulseInput(GenericWaterMeterDriver driver, ushort addressOffset)
				{
					this.driver = driver;
					this.addressOffset = addressOffset;
				}

				public virtual float Weight
				{
					get { return driver.NetReadParameter<float>(addressOffset); }
					set { driver.NetWriteParameter(addressOffset, value); }
				}

				public virtual ushort MinimalPulse
				{
					get { return driver.NetReadParameter<ushort>((ushort)(addressOffset + 1)); }
					set { driver.NetWriteParameter((ushort)(addressOffset + 1), value); }
				}
			}

			public class PulseOutput
			{
				protected readonly GenericWaterMeterDriver driver;
				protected readonly ushort addressOffset;

				public PulseOutput(GenericWaterMeterDriver driver, ushort addressOffset)
				{
					this.driver = driver;
					this.addressOffset = addressOffset;
				}

				public float Weight
				{
					get { return driver.NetReadParameter<float>((ushort)(addressOffset + 1)); }
					set { driver.NetWriteParameter((ushort)(addressOffset + 1), value); }
				}

				public uint Duration
				{
					get { return driver.NetReadParameter<uint>((ushort)(addressOffset + 2)); }
					set { driver.NetWriteParameter((ushort)(addressOffset + 2), value); }
				}

				public FlowDirection Direction
				{
					// Stored as one byte; 0 is positive flow and 1 is negative.
					get { return (FlowDirection)driver.NetReadParameter<byte>((ushort)(addressOffset + 3)); }
					set { driver.NetWriteParameter((ushort)(addressOffset + 3), (byte)value); }
				}

				public enum FlowDirection
				{
					[Description("Прямой поток")]
					Positive = 0,

					[Description("Реверсивный поток")]
					Negative = 1
				}
			}
		}
	}
}
