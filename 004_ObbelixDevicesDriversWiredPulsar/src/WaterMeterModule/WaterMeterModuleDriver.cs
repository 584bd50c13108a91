/*
 * Water meter module driver. Each property reads or writes one device parameter with a fixed id
 * and value type through NetReadParameter and NetWriteParameter, with no caching. A static
 * ChannelInfo gives the volume channel.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar.Common;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeterModule
{
	public class WaterMeterModuleDriver : PulsarIotDeviceDriver
	{
		#region открытые сетевые команды

		public int NetVolumePerDiskRotation
		{
			get
			{
				return NetReadParameter<int>(3);
			}
			set
			{
				NetWriteParameter(3, value);
			}
		}

		public bool NetIsWriteLock
		{
			get
			{
				// Only the byte value 1 means locked. The lock can only be read here.
				return NetReadParameter<byte>(5) == 1;
			}
		}

		public ushort NetMcuResetsCount
		{
			get
			{
				return NetReadParameter<ushort>(6);
			}
			set
			{
				NetWriteParameter(6, value);
			}
		}

		public ushort NetErrors
		{
			get
			{
				return NetReadParameter<ushort>(7);
			}
		}

		public ushort NetAccumulatedErrors
		{
			get
			{
				return NetReadParameter<ushort>(8);
			}
			set
			{
				NetWriteParameter(8, value);
			}
		}

		public ushort NetOutputErrors
		{
			get
			{
				return NetReadParameter<ushort>(9);
			}
			set
			{
				NetWriteParameter(9, value);
			}
		}

		public byte NetPulseOutputDivider
		{
			get
			{
				return NetReadParameter<byte>(13);
			}
			set
			{
				NetWriteParameter(13, value);
			}
		}

		/// <summary>
		/// Channel id 0 carries the volume as int values. It is static, so it is shared by all
		/// driver instances.
		/// </summary>
		public static readonly ChannelInfo Volume = new ChannelInfo<int>(0);

		public byte NetMBusNetworkAddress
		{
			get
			{
				return NetReadParameter<byte>(17);
			}
			set
			{
				NetWriteParameter(17, value);
			}
		}

		#endregion
	}
}
