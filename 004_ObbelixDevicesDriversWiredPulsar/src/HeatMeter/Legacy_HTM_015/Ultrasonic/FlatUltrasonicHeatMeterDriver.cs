/*
 * Adds parameter 80 as a read-write virtual temperature, plus a float cooling energy channel
 * numbered 20, to the ultrasonic driver.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic
{
	public class FlatUltrasonicHeatMeterDriver : UltrasonicHeatMeterDriver
	{
		public float NetVirtualTemperature
		{
			get { return NetReadParameter<float>(80); }
			set { NetWriteParameter(80, value); }
		}

		public static readonly ChannelInfo CoolingEnergyChannelInfo =
			new ChannelInfo<float>(20);
	}
}
