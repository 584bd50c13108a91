/*
 * Sets out the common members of the electro water meter drivers: two float channels with indices
 * 0 and 1, and network parameters read or written through the inherited NetReadParameter and
 * NetWriteParameter calls.
 */
using Obbelix.Connections;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter
{
    /// <summary>Electro Water Meter device is a water flow meter, used to measure water consumption.</summary>
    public abstract class ElectroWaterMeterDriver : PulsarIotDeviceDriver
    {
        public static readonly ChannelInfo VolumeChannelInfo = new ChannelInfo<float>(0);
        public static readonly ChannelInfo ConsumptionChannelInfo = new ChannelInfo<float>(1);

        protected ElectroWaterMeterDriver() { }

        /// <summary>
        /// Each subclass maps these to its own parameter numbers, unlike the fixed numbers used
        /// below for errors and battery voltage.
        /// </summary>
        public abstract float NetMinimumFlowControlThreshold { get; set; }
        public abstract float NetMaximumFlowControlThreshold { get; set; }
        public abstract byte NetMBusAddress { get; set; }
        public uint NetCurrentErrors => NetReadParameter<uint>(16);
        public uint NetSavedErrors { get => NetReadParameter<uint>(17); set => NetWriteParameter(17, value); }
        public uint NetBatteryVoltage => NetReadParameter<uint>(64);
    }
}
