/*
 * Tariff calendar with an optional switch date, a list of special days and one block per
 * TariffBlockKind, serialized under the XML root ScheduleDlms. Assign copies another schedule into
 * the existing list and blocks, and Equals compares the date, the blocks and the special days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    [XmlRoot(RootXmlNodeName)]
    public sealed class TariffSchedule : IAssignable<TariffSchedule>, System.IEquatable<TariffSchedule>
    {
        public const string RootXmlNodeName = "ScheduleDlms";

        [XmlElement]
        public DateTime? DateNext;

        [XmlArray]
        [XmlArrayItem("SpecialDay")]
        public readonly List<TariffSepcialDay> SpecialDays = new List<TariffSepcialDay>();

        [XmlArray]
        [XmlArrayItem("Block")]
        public readonly TariffBlock[] Blocks = EnumHelper<TariffBlockKind>.Values.Select(k => new TariffBlock(k)
        {
            Name = k.FriendlyName()
        }).ToArray();

        #region IAssignable<TariffSchedule> Members

        public void Assign(TariffSchedule source)
        {
            DateNext = source.DateNext;
            SpecialDays.Assign(source.SpecialDays);
            for (var i = 0; i < Blocks.Length; i++)
            {
                Blocks[i].Assign(source.Blocks[i]);
            }
        }

        #endregion

        #region IEquatable<TariffSchedule> Members

        public bool Equals(TariffSchedule other)
        {
            return (DateNext == other.DateNext) &&
                   Blocks.EqualsLists(other.Blocks) &&
                   SpecialDays.EqualsLists(other.SpecialDays);
        }

        #endregion
    }
}
