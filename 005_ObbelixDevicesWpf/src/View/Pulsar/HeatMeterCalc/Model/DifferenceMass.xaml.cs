/*
 * Keeps one effective sign for an ordered list of summands, each pairing a sign with a mass. The
 * constructor attaches one handler per summand to its sign's OnValueChanged. Each handler stores
 * the new sign in the signStates slot with the same index, then recomputes the result into
 * SelectedSign and raises OnSignChanged. Children exposes the same summands to the selection tree,
 * CopyTo pushes values into another instance by index, and Dispose detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class DifferenceMass: SelectableParentViewModel, IMassSignProvider, ICopyTo<DifferenceMass>
    {
        /// <summary>
        /// One entry per summand, in array order. Every slot starts as None whatever the summand
        /// holds, so the computed sign is the Minus default until a change event arrives.
        /// </summary>
        private readonly List<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> signStates = new List<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand>();
        /// <summary>
        /// Holds the exact delegates attached in the constructor, because Dispose needs the same
        /// references; a newly written lambda would not match, and -= would remove nothing.
        /// </summary>
        private readonly List<EventHandler<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand>> _signHandlers = new List<EventHandler<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand>>();

        public DifferenceMass(string name, string description, DifferenceMassSummand[] differenceMassSummands, ISelectableParent parent = null) : base(parent)
        {
            this.Name = name;
            this.Description = description;
            this.DifferenceMassSummands = differenceMassSummands;

            for (var i = 0; i < DifferenceMassSummands.Length; i++)
            {
                // Copies the counter so each closure keeps its own index; capturing i would make
                // every handler see the shared loop variable's final value.
                var index = i;
                signStates.Add(Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None);

                EventHandler<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> handler = (_, e) => OnSignChangedHandler(index, e);
                _signHandlers.Add(handler);
                DifferenceMassSummands[i].SignSummand.OnValueChanged += handler;
                DifferenceMassSummands[i].Parent = this;
            }

            UpdateActualSign();

            Children = new List<ISelectable>(DifferenceMassSummands);
        }

        #region ICursorItem

        public override IEnumerable<ISelectable> Children { get; }
        #endregion
        private void OnSignChangedHandler(int index, Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand newSign)
        {
            signStates[index] = newSign;
            UpdateActualSign();
        }

        /// <summary>
        /// Takes the sign of whichever of Plus and Minus appears first in signStates; all None, or
        /// no Plus or Minus at all, leaves Minus. For example, [None, Minus, Plus] gives Minus, and
        /// [Plus, None, Minus] gives Plus.
        /// </summary>
        private void UpdateActualSign()
        {
            var actualSign = Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Minus;

            if (signStates.All(s => s == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None))
            {
                SelectedSign = actualSign.FriendlyName();
                OnSignChanged?.Invoke(this, SelectedSign);
                return;
            }

            // Pairs each sign with its position so the first Plus and first Minus can be compared;
            // FirstOrDefault gives null when that sign is absent.
            var signsWithIndex = signStates.Select((sign, index) => new { sign, index });

            var firstPlus = signsWithIndex.FirstOrDefault(s => s.sign == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Plus);
            var firstMinus = signsWithIndex.FirstOrDefault(s => s.sign == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Minus);

            if (firstPlus != null && firstMinus != null)
            {
                actualSign = firstPlus.index < firstMinus.index ? Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Plus : Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Minus;
            }
            else if (firstPlus != null)
            {
                actualSign = Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Plus;
            }
            else if (firstMinus != null)
            {
                actualSign = Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.Minus;
            }

            SelectedSign = actualSign.FriendlyName();
            OnSignChanged?.Invoke(this, SelectedSign);
        }

        [XmlAttribute]
        public string Name { get; set; }
        public string Description { get; set; }

        public event EventHandler<string> OnSignChanged;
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
        [XmlArray]
        public DifferenceMassSummand[] DifferenceMassSummands { get; set; }
        public string SelectedSign { get => selectedSign; set => Set(ref selectedSign, value, nameof(SelectedSign), true); }

        private string selectedSign;

        /// <summary>
        /// Copies slot by slot, bounded by the target's array, so this instance needs at least as
        /// many summands as the target.
        /// </summary>
        public void CopyTo(DifferenceMass target)
        {
            for (var i = 0; i < target.DifferenceMassSummands.Length; i++)
            {
                DifferenceMassSummands[i].CopyTo(target.DifferenceMassSummands[i]);
            }
        }

        /// <summary>
        /// Detaches as many handlers as both the array and the stored list allow, then clears the
        /// list, so a repeated call does nothing; afterwards the sign stops tracking changes.
        /// </summary>
        public void Dispose()
        {
            for (var i = 0; i < DifferenceMassSummands.Length && i < _signHandlers.Count; i++)
            {
                DifferenceMassSummands[i].SignSummand.OnValueChanged -= _signHandlers[i];
            }
            _signHandlers.Clear();
        }

        /// <summary>
        /// Returns None's friendly name when every summand renders as that text. Otherwise it joins
        /// the other summands' text in order; with three summands where the second is None, the
        /// result is the first's text followed by the third's.
        /// </summary>
        public override string ToString()
        {
            if (DifferenceMassSummands.All(summand => summand.ToString() == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None.FriendlyName()))
            {
                return Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None.FriendlyName();
            }

            var resultSummands = new StringBuilder();

            foreach (var massSummand in DifferenceMassSummands)
            {
                if (massSummand.ToString() == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None.FriendlyName())
                {
                    continue;
                }

                resultSummands.Append(massSummand.ToString());
            }

            return resultSummands.ToString();
        }
    }
}
