/*
 * Byte code for serial parity, where 0 means none, which the description marks as the default.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G
{
    public enum Parities : byte
    {
        [Description("none (по умолчанию)")]
        None = 0,
        [Description("even")]
        Even = 1,
        [Description("odd")]
        Odd = 2
    }
}
