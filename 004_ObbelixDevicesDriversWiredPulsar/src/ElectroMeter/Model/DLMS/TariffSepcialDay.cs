/*
 * Special tariff day that adds a calendar Date to the DayId inherited from TariffDay.
 */
using System.Xml.Serialization;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public sealed class TariffSepcialDay : TariffDay, IAssignable<TariffSepcialDay>, System.IEquatable<TariffSepcialDay>
    {
        [XmlElement]
        public TariffDate Date = TariffDate.Default;

        #region IAssignable<TariffSepcialDay> Members

        /// <summary>
        /// Copies only Date and DayId, the two fields that Equals looks at.
        /// </summary>
        public void Assign(TariffSepcialDay source)
        {
            Date = source.Date;
            DayId = source.DayId;
        }

        #endregion

        #region IEquatable<TariffSepcialDay> Members

        public bool Equals(TariffSepcialDay other)
        {
            return Date.Equals(other.Date) && (DayId == other.DayId);
        }

        #endregion

        /// <summary>
        /// Any object that is not a TariffSepcialDay, including a plain TariffDay, compares
        /// unequal; otherwise Date and DayId decide.
        /// </summary>
        public override bool Equals(object obj)
        {
            var t = obj as TariffSepcialDay;
            if (t == null)
            {
                return false;
            }
            if (ReferenceEquals(t, this))
            {
                return true;
            }
            return Equals(t);
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal special days give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return DayId.GetHashCode() ^ Date.GetHashCode();
        }
    }
}
