/*
 * Weekly tariff pattern made of a name and seven day-profile ids, one per weekday slot.
 */
using System.Xml.Serialization;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public sealed class TariffWeek : IAssignable<TariffWeek>, System.IEquatable<TariffWeek>
    {
        /// <summary>
        /// Marks a slot without a day profile. The constructor fills every slot with it, and
        /// CheckUserErrors reports any week that still contains it.
        /// </summary>
        public const int NullDayId = int.MinValue;

        [XmlAttribute]
        public string Name = string.Empty;

        [XmlArray]
        [XmlArrayItem("Id")]
        public readonly int[] DayId = new int[7];

        public TariffWeek()
        {
            DayId.Fill(NullDayId);
        }

        #region IAssignable<TariffWeek> Members

        /// <summary>
        /// Copies the ids into the existing readonly array, which always holds 7 entries.
        /// </summary>
        public void Assign(TariffWeek source)
        {
            Name = source.Name;
            System.Array.Copy(source.DayId, DayId, DayId.Length);
        }

        #endregion

        #region IEquatable<TariffWeek> Members

        public bool Equals(TariffWeek other)
        {
            return (Name == other.Name) && DayId.ComapreLists(other.DayId);
        }

        #endregion
    }
}
