/*
 * Pairs a sign choice with a mass choice as one selectable node. It makes itself the parent of
 * both, lists them as children in sign-then-mass order, and can copy both values into another
 * instance or render them as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class DifferenceMassSummand : SelectableParentViewModel, ICopyTo<DifferenceMassSummand>
    {
        public DifferenceMassSummand(string name, Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> signSummand,
            Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.DifferenceMassSummand> massSummand,
            ISelectableParent parent = null): base(parent)
        {
            this.Name = name;
            this.SignSummand = signSummand;
            this.MassSummand = massSummand;

            // Parent is set on the passed-in objects themselves, so both parts report to this node
            // in the selection tree.
            SignSummand.Parent = this;
            MassSummand.Parent = this;

            Children = new List<ISelectable>
            {
                SignSummand, MassSummand
            };
        }

        #region ICursorItem

        public override IEnumerable<ISelectable> Children { get; }
        #endregion
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement]
        public Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> SignSummand { get; set; }
        [XmlElement]
        public Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.DifferenceMassSummand> MassSummand { get; set; }

        /// <summary>
        /// Copies only the two Value properties; the target keeps its own Summand objects and its
        /// Name.
        /// </summary>
        public void CopyTo(DifferenceMassSummand target)
        {
            target.SignSummand.Value = SignSummand.Value;
            target.MassSummand.Value = MassSummand.Value;
        }

        /// <summary>
        /// A None sign renders alone and ignores the mass; any other sign is followed directly by
        /// the mass's friendly name.
        /// </summary>
        public override string ToString()
        {
            return SignSummand.Value == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None
                   ? SignSummand.Value.FriendlyName()
                   : SignSummand.Value.FriendlyName() + MassSummand.Value.FriendlyName();
        }
    }
}
