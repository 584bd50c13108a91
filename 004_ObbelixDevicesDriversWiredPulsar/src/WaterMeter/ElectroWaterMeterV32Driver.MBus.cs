using System;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter
{
    partial class ElectroWaterMeterV32Driver
    {
        /// <summary>
        /// Firmware version 32 has no M-Bus address, so both accessors throw.
        /// </summary>
        public override byte NetMBusAddress
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }
    }
}
