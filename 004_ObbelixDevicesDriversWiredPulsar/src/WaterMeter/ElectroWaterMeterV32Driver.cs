/*
 * Binds the two flow control thresholds to this variant's parameter numbers, 290 and 291, unlike
 * the V16 driver's 293 and 294.
 */
using Obbelix.Protocols;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter
{
    public sealed partial class ElectroWaterMeterV32Driver : ElectroWaterMeterDriver
    {
        public override float NetMinimumFlowControlThreshold { get => NetReadParameter<float>(290); set => NetWriteParameter(290, value); }
        public override float NetMaximumFlowControlThreshold { get => NetReadParameter<float>(291); set => NetWriteParameter(291, value); }

        public ElectroWaterMeterV32Driver() { }
    }
}
