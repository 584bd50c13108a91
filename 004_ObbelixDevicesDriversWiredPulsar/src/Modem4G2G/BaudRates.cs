/*
 * Stores each serial speed as a byte index from 0 to 7, not as the rate itself, so B9600 is stored
 * as 3; the Description text shows the rate and marks the default.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G
{
    public enum BaudRates : byte
    {
        [Description("1200 бод/с")]
        B1200 = 0,
        [Description("2400 бод/с")]
        B2400 = 1,
        [Description("4800 бод/с")]
        B4800 = 2,
        [Description("9600 бод/с (по умолчанию)")]
        B9600 = 3,
        [Description("19200 бод/с")]
        B19200 = 4,
        [Description("38400 бод/с")]
        B38400 = 5,
        [Description("57600 бод/с")]
        B57600 = 6,
        [Description("115200 бод/с")]
        B115200 = 7
    }
}
