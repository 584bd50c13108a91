/*
 * Byte code for the data width: 0 means 7 bits and 1 means 8.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G
{
    public enum DataBits : byte
    {
        [Description("7 бит")]
        _7 = 0,
        [Description("8 бит (по умолчанию)")]
        _8 = 1
    }
}
