/*
 * Keeps one effective sign across an ordered list of mass summands, each combining a sign, a
 * density and a volume, and carries a name, a number and a description. One handler per summand
 * feeds the summand's sign into the signStates slot with the same index. Each change reruns the
 * first-Plus-or-Minus rule, writes SelectedSign and raises OnSignChanged. Children, CopyTo,
 * Dispose and ToString all work over the same MassSummands array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class MassCoolantModel: SelectableParentViewModel, IMassSignProvider, IDisposable, ICopyTo<MassCoolantModel>
    {
        /// <summary>
        /// Parallel to MassSummands by index. Every slot starts as None regardless of the summands'
        /// values, so the sign stays Minus until a change event updates a slot.
        /// </summary>
        private readonly List<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> signStates = new List<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand>();
        /// <summary>
        /// Stores the attached delegates so Dispose can remove the very same instances from each
        /// sign's OnValueChanged.
        /// </summary>
        private readonly List<EventHandler<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand>> _signHandlers = new List<EventHandler<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand>>();

        public MassCoolantModel(string name, int number, string description, MassSummand[] massSummands, ISelectableParent parent = null) : base(parent)
        {
            this.Name = name;
            this.Number = number;
            this.Description = description;
            this.MassSummands = massSummands;

            for (var i = 0; i < MassSummands.Length; i++)
            {
                // Gives each lambda its own copy of the index; without it every handler would
                // write to the slot after the last one.
                var index = i;
                signStates.Add(Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None);

                EventHandler<Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand> handler = (_, e) => OnSignChangedHandler(index, e);
                _signHandlers.Add(handler);
                MassSummands[i].SignSummand.OnValueChanged += handler;
                MassSummands[i].Parent = this;
            }

            // Called once all slots exist, so SelectedSign starts as Minus; OnSignChanged uses ?.
            // and is harmless with no subscribers yet.
            UpdateActualSign();

            Children = new List<ISelectable>(MassSummands);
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
        /// The earlier of the first Plus and the first Minus decides the result, and Minus is the
        /// fallback. For example, [Minus, Plus] gives Minus, [None, Plus] gives Plus, and [None,
        /// None] gives Minus.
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
        public int Number { get; set; }
        public string Description { get; set; }
        private string selectedSign;
        /// <summary>
        /// Raises a property change on every assignment, including a repeat of the same text.
        /// </summary>
        public string SelectedSign
        {
            get => selectedSign;
            set
            {
                selectedSign = value;
                base.DoPropertyChanged(nameof(SelectedSign));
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
        [XmlArray]
        public MassSummand[] MassSummands { get; set; }

        public event EventHandler<string> OnSignChanged;

        /// <summary>
        /// Pairs summands by index up to the target's length, so the source must be at least as
        /// long.
        /// </summary>
        public void CopyTo(MassCoolantModel target)
        {
            for (var i = 0; i < target.MassSummands.Length; i++)
            {
                MassSummands[i].CopyTo(target.MassSummands[i]);
            }
        }

        /// <summary>
        /// Stops after the shorter of the summand array and the handler list, then clears the list
        /// so a second call detaches nothing.
        /// </summary>
        public void Dispose()
        {
            for (var i = 0; i < MassSummands.Length && i < _signHandlers.Count; i++)
            {
                MassSummands[i].SignSummand.OnValueChanged -= _signHandlers[i];
            }
            _signHandlers.Clear();
        }

        /// <summary>
        /// If every summand renders as None's friendly name, that name is the whole result.
        /// Otherwise the non-None summands' texts are concatenated in array order with no
        /// separator.
        /// </summary>
        public override string ToString()
        {
            if (MassSummands.All(summand => summand.ToString() == Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None.FriendlyName()))
            {
                return Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.SignSummand.None.FriendlyName();
            }

            var resultSummands = new StringBuilder();

            foreach (var massSummand in MassSummands)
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
