/*
 * Represents one term of a thermal energy formula: a mass-energy summand multiplied by up to two
 * energy summands, with the second one subtracted. The mass summand's ValueIndex picks a provider
 * from MassProviders. The model subscribes to that provider's OnSignChanged, mirrors its sign in
 * MassSign, and picks again whenever the mass summand's value changes. The three summands are
 * children for tri-state selection, ToString renders the term as text, and Dispose drops the
 * provider subscription.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class ThermalEnergySummand : SelectableParentViewModel, IDisposable, ICopyTo<ThermalEnergySummand>
    {
        /// <summary>
        /// The provider this object is subscribed to, kept so the handler can be removed when the
        /// choice changes or on Dispose.
        /// </summary>
        private IMassSignProvider currentProvider;

        public ThermalEnergySummand(string name, string description, Summand<HeatMeterCalcDriver.MassEnergySummand> massEnergySummand, Summand<HeatMeterCalcDriver.EnergySummand> energySummand1, Summand<HeatMeterCalcDriver.EnergySummand> energySummand2, IList<IMassSignProvider> massProviders = null, ISelectableParent parent = null) : base(parent)
        {
            Name = name;
            Description = description;
            MassEnergySummand = massEnergySummand;
            EnergySummand1 = energySummand1;
            EnergySummand2 = energySummand2;

            // The summands get this object as parent before it starts listening, so their
            // selection changes roll up here.
            MassEnergySummand.Parent = this;
            EnergySummand1.Parent = this;
            EnergySummand2.Parent = this;
            // May be null, in which case MassSign is set to empty.
            MassProviders = massProviders;

            // Each change of the mass summand's value runs provider selection again.
            MassEnergySummand.OnValueChanged += MassEnergySummand_OnValueChanged;

            // Sets the initial sign from the provider that the starting ValueIndex picks.
            UpdateMassSign();

            Children = new List<ISelectable>() { MassEnergySummand, EnergySummand1, EnergySummand2 };
        }

        public override IEnumerable<ISelectable> Children { get; }

        private void MassEnergySummand_OnValueChanged(object sender, HeatMeterCalcDriver.MassEnergySummand e)
        {
            UpdateMassSign();
        }

        private void UpdateMassSign()
        {
            // A null list or an index outside 0 to Count-1 sets the sign to empty; for example,
            // ValueIndex 3 with three providers.
            if (MassProviders == null ||
                MassEnergySummand.ValueIndex < 0 ||
                MassEnergySummand.ValueIndex >= MassProviders.Count)
            {
                MassSign = String.Empty;

                return;
            }

            // Отписываемся от предыдущего провайдера (если был)
            if (currentProvider != null)
            {
                // Removing the old handler before switching keeps a single subscription, so sign
                // changes from a previously chosen provider no longer reach this object.
                currentProvider.OnSignChanged -= OnProviderSignChanged;
            }

            // The index comes from the mass summand and has already been checked to lie within the
            // list.
            currentProvider = MassProviders[MassEnergySummand.ValueIndex];

            // Сразу берём текущее значение знака от провайдера
            MassSign = currentProvider.SelectedSign;

            // Подписываемся на изменение знака
            currentProvider.OnSignChanged += OnProviderSignChanged;
        }


        /// <summary>
        /// Обработчик: кто-то поменял знак у массового слагаемого. 
        /// Нам нужно оповестить связанную формулу 
        /// </summary>
        private void OnProviderSignChanged(object sender, string newSign)
        {
            // На всякий случай никаких логических проверок не делаем,
            // просто копируем.
            MassSign = newSign;
        }

        [XmlAttribute]
        public string Name { get; set; }


        public string Description { get; set; }

        /// <summary>
        /// Set from the provider or cleared to empty, and every assignment raises a change, even
        /// with the same text.
        /// </summary>
        private string massSign;
        public string MassSign
        {
            get => massSign;

            set
            {
                massSign = value;
                DoPropertyChanged();
            }
        }

        /// <summary>
        /// A plain flag separate from the tri-state IsSelected; its setter raises a change on every
        /// assignment.
        /// </summary>
        private bool isSelectedOperand;

        public bool IsSelectedOperand
        {
            get => isSelectedOperand; 

            set
            {
                isSelectedOperand = value;
                DoPropertyChanged();
            }
        }

        [XmlElement]
        public Summand<HeatMeterCalcDriver.MassEnergySummand> MassEnergySummand { get; set; }

        [XmlElement]
        public Summand<HeatMeterCalcDriver.EnergySummand> EnergySummand1 { get; set; }

        [XmlElement]
        public Summand<HeatMeterCalcDriver.EnergySummand> EnergySummand2 { get; set; }

        /// <summary>
        /// Indexed by the mass summand's ValueIndex; the private setter is used only in the
        /// constructor.
        /// </summary>
        public IList<IMassSignProvider> MassProviders { get; private set; }


        /// <summary>
        /// Copies only the three summand values and leaves the target's Name, Description,
        /// providers and sign as they are.
        /// </summary>
        public void CopyTo(ThermalEnergySummand target)
        {
            target.MassEnergySummand.Value = this.MassEnergySummand.Value;
            target.EnergySummand1.Value = this.EnergySummand1.Value;
            target.EnergySummand2.Value = this.EnergySummand2.Value;
        }

        /// <summary>
        /// Removes only the provider subscription.
        /// </summary>
        public void Dispose()
        {
            // Отписываемся от предыдущего провайдера (если был)
            if (currentProvider != null)
            {
                currentProvider.OnSignChanged -= OnProviderSignChanged;
            }
        }


        public override string ToString()
        {
            // A sign equal to the character with code point 10133 is left out. Any other sign,
            // including empty, is written before the mass summand's friendly name.
            string massPart = (MassSign == Char.ConvertFromUtf32(10133) ? String.Empty : MassSign) + 
                EnumHelper<HeatMeterCalcDriver.MassEnergySummand>.FriendlyName(MassEnergySummand.Value);

            // NotInscribed marks an energy summand as absent, which leaves four cases: none gives
            // just the mass part, and the first alone gives "M * E1". The second alone gives "M *
            // ( - E2)", and both give "M * ( E1 - E2)".
            bool firstEnergyDefined = EnergySummand1.Value != HeatMeterCalcDriver.EnergySummand.NotInscribed;
            bool secondEnergyDefined = EnergySummand2.Value != HeatMeterCalcDriver.EnergySummand.NotInscribed;
           
            // Первой и второй энергии нет:
            if (!firstEnergyDefined && !secondEnergyDefined)
            {
                return massPart;
            }


            // Присутствует только первая энергия
            if (firstEnergyDefined && !secondEnergyDefined)
            {
                // The first energy is multiplied as is, with no parentheses.
                return $"{massPart} * {EnumHelper<HeatMeterCalcDriver.EnergySummand>.FriendlyName(EnergySummand1.Value)}";
            }

            // Присутствует только вторая энергия
            if (!firstEnergyDefined && secondEnergyDefined)
            {
                // With only the second energy present, it is shown negated inside parentheses.
                return $"{massPart} * ( - {EnumHelper<HeatMeterCalcDriver.EnergySummand>.FriendlyName(EnergySummand2.Value)})";
            }

            // Присутствуют обе энергии
            return $"{massPart} * ( {EnumHelper<HeatMeterCalcDriver.EnergySummand>.FriendlyName(EnergySummand1.Value)} - {EnumHelper<HeatMeterCalcDriver.EnergySummand>.FriendlyName(EnergySummand2.Value)})";
        }

    }
}
