/*
 * Legacy tariff schedule: one TariffBlockModel per TariffBlockKind plus an optional next date,
 * with deep copy, equality, and a combined validation report built from each block's messages.
 */
using System;
using System.Linq;
using System.Xml;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    [XmlRoot("Tariff")]
    public class TariffScheduleModel : BaseViewModel, IAssignable<TariffScheduleModel>, IEquatable<TariffScheduleModel>
    {
        public const string RootXmlNodeName = "Tariff";
        [XmlArray]
        [XmlArrayItem("Block")]
        public TariffBlockModel[] Blocks { get; private set; }
        public TariffScheduleModel()
        {
            // One block per kind in EnumHelper order; Assign and Equals match blocks by index, so
            // both sides rely on this same order.
            Blocks = EnumHelper<TariffBlockKind>.Values
            .Select(t => new TariffBlockModel(t))
            .ToArray();
        }
        private DateTime? dateNext;
        [XmlElement]
        public DateTime? DateNext
        {
            get { return dateNext; }
            set
            {
                // An unchanged value raises no DateNext notification.
                if (dateNext == value)
                    return;
                dateNext = value;
                DoPropertyChanged("DateNext");
            }
        }
        public void Clear()
        {
            foreach (var b in Blocks)
                b.Clear();
            DateNext = null;
        }
        public void Assign(TariffScheduleModel source)
        {
            DateNext = source.DateNext;
            // Copies block by block by index, so the source needs at least as many blocks, which
            // any instance built by this constructor has.
            for (int i = 0; i < Blocks.Length; i++)
                Blocks[i].Assign(source.Blocks[i]);
        }
        public bool Equals(TariffScheduleModel other)
        {
            if (object.ReferenceEquals(other, null))
                return false;
            if (object.Equals(other, this))
                return true;
            if (DateNext != other.DateNext)
                return false;
            for (int i = 0; i < Blocks.Length; i++)
            {
                if (Blocks[i].Equals(other.Blocks[i]) == false)
                    return false;
            }
            return true;
        }
        public string Validation()
        {
            string s = string.Empty;
            foreach (var b in Blocks)
            {
                var v = b.Validation();
                if (v != null)
                    s += v;
            }
            // Each block message already ends with a newline, so concatenating them gives one line
            // per failing block; null means every block passed.
            return string.IsNullOrEmpty(s) ? null : s;
        }
    }
}
