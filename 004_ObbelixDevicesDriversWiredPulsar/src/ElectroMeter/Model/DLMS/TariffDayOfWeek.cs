using System.Xml.Serialization;
using Obbelix.Helpers.Model;
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    /// <summary>
    /// Monday is 1 and Sunday is 7, unlike System.DayOfWeek, where Sunday is 0. Every is 0xFF.
    /// </summary>
    public enum TariffDayOfWeek
    {
        [Description("Любой")]
        Every = 0xFF,
        [Description("Понедельник")]
        Monday = 1,
        [Description("Вторник")]
        Tuesday = 2,
        [Description("Среда")]
        Wednesday = 3,
        [Description("Четверг")]
        Thursday = 4,
        [Description("Пятница")]
        Friday = 5,
        [Description("Суббота")]
        Saturday = 6,
        [Description("Воскресенье")]
        Sunday = 7
    }
}
