/*
 * Base class for driver data groups that address a block of parameters starting at paramOffset.
 */
using System;
namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    partial class PulsarDeviceDriver
    {
        public abstract class DataGroupVector<T> : NetworkDeviceDriver.DataGroup<T>
            where T : PulsarDeviceDriver
        {
            protected readonly int paramOffset;

            protected internal DataGroupVector(T driver, int paramOffset) : base(driver)
            {
                // The offset must fit in an unsigned 16-bit value, from 0 to 65535.
                if ((paramOffset < 0) || (paramOffset > UInt16.MaxValue))
                {
                    throw new ArgumentOutOfRangeException("paramOffset");
                }

                this.paramOffset = paramOffset;
            }
        }
    }
}
