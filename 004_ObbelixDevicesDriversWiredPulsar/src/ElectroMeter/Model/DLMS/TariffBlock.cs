/*
 * Holds one tariff block of the DLMS model: a name plus lists of profile days, weeks and seasons,
 * tagged with a fixed kind. Assign copies content from another block and Equals compares it, both
 * handing the list work to DataHelper.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public sealed class TariffBlock : IAssignable<TariffBlock>, IEquatable<TariffBlock>
    {
        /// <summary>
        /// Set only by the internal constructor, so a block cannot change kind after it is created.
        /// </summary>
        public readonly TariffBlockKind Kind;
        [XmlAttribute]
        public string Name = string.Empty;
        [XmlArray]
        [XmlArrayItem("Week")]
        public readonly List<TariffWeek> Weeks = new List<TariffWeek>();
        [XmlArray]
        [XmlArrayItem("Season")]
        public readonly List<TariffSeason> Seasons = new List<TariffSeason>();
        [XmlArray]
        [XmlArrayItem("Day")]
        public readonly List<TariffProfileDay> Days = new List<TariffProfileDay>();
        internal TariffBlock(TariffBlockKind kind)
        {
            Kind = kind;
        }
        /// <summary>
        /// Copies the name and the three lists but not Kind, so the target keeps its own kind and
        /// can still be unequal afterwards.
        /// </summary>
        public void Assign(TariffBlock source)
        {
            Name = source.Name;
            DataHelper.Assign(Days, source.Days);
            DataHelper.Assign(Weeks, source.Weeks);
            DataHelper.Assign(Seasons, source.Seasons);
        }
        /// <summary>
        /// Unlike Assign, Kind takes part here, so two blocks with identical content but different
        /// kinds are unequal.
        /// </summary>
        public bool Equals(TariffBlock other)
        {
            return (Name == other.Name)
            && (Kind == other.Kind)
            && DataHelper.EqualsLists(Days, other.Days)
            && DataHelper.EqualsLists(Weeks, other.Weeks)
            && DataHelper.EqualsLists(Seasons, other.Seasons);
        }
    }
}
