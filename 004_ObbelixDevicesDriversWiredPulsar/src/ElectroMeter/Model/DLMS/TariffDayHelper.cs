/*
 * A day is valid when its DayId appears in TariffDay.DayIdValues, the range 0 to 255.
 */
using System.Xml.Serialization;
using Obbelix.Helpers;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public static class TariffDayHelper
    {
        public static bool IsValid(this TariffDay day)
        {
            return TariffDay.DayIdValues.ContainsValue(day.DayId);
        }
    }
}
