/*
 * Binds the base driver's abstract thresholds and M-Bus address to this variant's parameter
 * numbers; every property reads and writes through the inherited parameter calls.
 */
using Obbelix.Protocols;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter
{
    public sealed class ElectroWaterMeterV16Driver : ElectroWaterMeterDriver
    {
        public override float NetMinimumFlowControlThreshold { get => NetReadParameter<float>(293); set => NetWriteParameter(293, value); }
        public override float NetMaximumFlowControlThreshold { get => NetReadParameter<float>(294); set => NetWriteParameter(294, value); }
        public override byte NetMBusAddress { get => NetReadParameter<byte>(265); set => NetWriteParameter(265, value); }

        public ElectroWaterMeterV16Driver() { }
    }
}
