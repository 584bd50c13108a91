/*
 * Adds a read-write virtual temperature at parameter 80 and hides Channels with a subclass that
 * inherits every base channel and adds channels 6, 13 and 20.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015
{
	public class MechanicalHeatMeterDriver : HeatMeterDriver
	{
		public float NetVirtualTemperature
		{
			get { return NetReadParameter<float>(80); }
			set { NetWriteParameter(80, value); }
		}

		public new class Channels: HeatMeterDriver.Channels
		{
			public static readonly ChannelInfo HeatEnergyChannelInfo =
				new ChannelInfo<float>(6);

			public static readonly ChannelInfo EnergyConsumptionChannelInfo =
				new ChannelInfo<float>(13);

			public static readonly ChannelInfo ColdEnergyChannelInfo =
				new ChannelInfo<float>(20);
		}
	}
}
