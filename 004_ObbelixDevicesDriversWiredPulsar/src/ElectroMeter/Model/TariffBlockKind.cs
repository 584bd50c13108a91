/*
 * Two tariff block kinds, Active 0 and Passive 1; TariffSchedule creates one block for each.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
    public enum TariffBlockKind
    {
        [Description("Текущий")]
        Active,
        [Description("Следующий")]
        Passive
    }
}
