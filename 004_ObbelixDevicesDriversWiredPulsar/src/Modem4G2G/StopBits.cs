/*
 * Byte code for stop bits: 0 gives one stop bit and 1 gives two.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G
{
    public enum StopBits : byte
    {
        [Description("1 стоп бит (по умолчанию)")]
        _1 = 0,
        [Description("2 стоп бита")]
        _2 = 1
    }
}
