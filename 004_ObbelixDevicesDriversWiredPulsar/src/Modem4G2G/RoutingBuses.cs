/*
 * Chooses one of three buses by a zero-based byte code, so Bus1 is 0.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G
{
    public enum RoutingBuses : byte
    {
        [Description("Шина 1")]
        Bus1 = 0,
        [Description("Шина 2")]
        Bus2 = 1,
        [Description("Шина 3")]
        Bus3 = 2
    }
}
