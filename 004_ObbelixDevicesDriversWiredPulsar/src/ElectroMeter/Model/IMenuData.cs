/*
 * Exposes a settable 64-bit mask and a Guid identifier.
 */
using System;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
    public interface IMenuData
    {
        ulong Mask { get; set; }
        Guid Id { get; set; }
    }
}
