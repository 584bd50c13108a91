/*
 * Groups a sign, a density choice and a volume choice into one selectable node of a mass
 * expression. Each part gets this node as parent and is listed in Children in that order. CopyTo
 * transfers the three values, and ToString renders them as one run of text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class MassSummand: SelectableParentViewModel, ICopyTo<MassSummand>
    {
        public MassSummand(string name, Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> signSummand,
            Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.DensitySummand> densitySummand,
            Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.VolumeSummand> volumeSummand,
            ISelectableParent parent = null): base(parent)
        {
            this.Name = name;
            this.SignSummand = signSummand;
            this.DensitySummand = densitySummand;
            this.VolumeSummand = volumeSummand;

            // All three parts point back here, so selection in the tree reaches them through this
            // node.
            SignSummand.Parent = this;
            DensitySummand.Parent = this;
            VolumeSummand.Parent = this;

            Children = new List<ISelectable>
            {
                SignSummand, DensitySummand, VolumeSummand,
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
        public Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.DensitySummand> DensitySummand { get; set; }
        [XmlElement]
        public Summand<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.VolumeSummand> VolumeSummand { get; set; }

        /// <summary>
        /// Only the three Value properties move; the target's Summand objects and Name stay its
        /// own.
        /// </summary>
        public void CopyTo(MassSummand target)
        {
            target.SignSummand.Value = SignSummand.Value;
            target.DensitySummand.Value = DensitySummand.Value;
            target.VolumeSummand.Value = VolumeSummand.Value;
        }

        /// <summary>
        /// When the sign is None, only the sign's friendly name is returned and density and volume
        /// are left out. Otherwise the three friendly names are joined as sign, density, volume.
        /// </summary>
        public override string ToString()
        {
            return SignSummand.Value == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None
                   ? SignSummand.Value.FriendlyName()
                   : SignSummand.Value.FriendlyName() + DensitySummand.Value.FriendlyName() + VolumeSummand.Value.FriendlyName();
        }
    }
}
