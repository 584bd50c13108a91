/*
 * Represents thermal energy as two summands held as a selectable node. The constructor makes
 * itself their parent and lists them as children. Later replacement through the setters raises
 * property change but leaves Parent and Children untouched. CopyTo and ToString simply delegate to
 * the two summands in order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class ThermalEnergy : SelectableParentViewModel, ICopyTo<ThermalEnergy>
    {
        public ThermalEnergy(string name, ThermalEnergySummand summand1, ThermalEnergySummand summand2,
            ISelectableParent parent = null): base(parent)
        {
            this.Name = name;
            this.Summand1 = summand1;
            this.Summand2 = summand2;

            // Dereferences both arguments, so construction needs non-null summands even though the
            // properties allow null on serialization.
            Summand1.Parent = this;
            Summand2.Parent = this;

            Children = new List<ISelectable>
            {
                Summand1, Summand2
            };
        }

        #region ICursorItem

        public override IEnumerable<ISelectable> Children { get; }
        #endregion

        [XmlAttribute]
        public string Name { get; set; }

        private ThermalEnergySummand summand1;
        [XmlElement, Obbelix.Helpers.XmlAllowNull]
        public ThermalEnergySummand Summand1
        {
            get => summand1;
            set
            {
                summand1 = value;
                base.DoPropertyChanged(nameof(Summand1));
            }
        }
        private ThermalEnergySummand summand2;
        
        [XmlElement, Obbelix.Helpers.XmlAllowNull]
        public ThermalEnergySummand Summand2
        {
            get => summand2;
            set
            {
                summand2 = value;
                base.DoPropertyChanged(nameof(Summand2));
            }
        }
        private bool isSelectedOperand = false;
        public bool IsSelectedOperand
        {
            get => isSelectedOperand;
            set
            {
                isSelectedOperand = value;
                base.DoPropertyChanged(nameof(IsSelectedOperand));
            }
        }

        /// <summary>
        /// Delegates to each summand's own CopyTo, so both summands on both sides must be non-null.
        /// </summary>
        public void CopyTo(ThermalEnergy target)
        {
            Summand1.CopyTo(target.Summand1);
            Summand2.CopyTo(target.Summand2);
        }

        /// <summary>
        /// Concatenates the two summands' text with no separator; a null summand contributes an
        /// empty string in the interpolation.
        /// </summary>
        public override string ToString()
        {
            return $"{Summand1}{Summand2}";
        }
    }
}
