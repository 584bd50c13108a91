/*
 * Abstract base for tariff day kinds, giving each an identifier and the list of 256 allowed
 * identifiers.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public abstract class TariffDay
    {
        [XmlAttribute]
        public int DayId;
        protected internal TariffDay() { }
        /// <summary>
        /// Ids 0 to 255, each labelled "День" plus its number for display.
        /// </summary>
        public static readonly NamedValue<int>[] DayIdValues = Enumerable.Range(0, 256)
        .Select(i => new NamedValue<int>("День " + i.ToString(), i))
        .ToArray();
    }
}
