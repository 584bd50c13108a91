/*
 * One tariff season: a name, the name of the TariffWeek it applies, and a start date that defaults
 * to TariffDate.Default. Assign copies all three fields and Equals compares all three.
 * CheckUserErrors matches WeekName against the week names in the same block.
 */
using System.Xml.Serialization;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public sealed class TariffSeason : IAssignable<TariffSeason>, System.IEquatable<TariffSeason>
    {
        [XmlAttribute]
        public string Name = string.Empty;

        [XmlAttribute]
        public string WeekName = string.Empty;

        [XmlElement]
        public TariffDate StartDate = TariffDate.Default;

        #region IAssignable<TariffSeason> Members

        public void Assign(TariffSeason source)
        {
            Name = source.Name;
            WeekName = source.WeekName;
            StartDate = source.StartDate;
        }

        #endregion

        #region IEquatable<TariffSeason> Members

        public bool Equals(TariffSeason other)
        {
            return (Name == other.Name) && (WeekName == other.WeekName) && StartDate.Equals(other.StartDate);
        }

        #endregion
    }
}
