/*
 * View model for one calendar day in the legacy special-days year, holding an optional day kind
 * and a weekend flag and exposing a display color derived from both. Changes notify this day's
 * view and the owning year's UsedDays.
 */
using System;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    public sealed class SpecialDayModel : BaseViewModel<SpecialMonthModel>
    {
        public int Number { get; private set; }
        public SpecialDayModel(SpecialMonthModel parent, int number)
            : base(parent)
        {
            if ((number < 1) || (number > 31))
                throw new ArgumentOutOfRangeException("number");
            Number = number;
        }
        private void DisplayColorChanged()
        {
            DoPropertyChanged("DisplayColor");
        }
        /// <summary>
        /// Returns Kind's numeric value when set; otherwise -2 for a holiday and -1 for an ordinary
        /// day.
        /// </summary>
        public int DisplayColor
        {
            get
            {
                if (Kind != null)
                    return (int)Kind.Value;
                return Holiday ? -2 : -1;
            }
        }
        private DayKind? kind;
        public DayKind? Kind
        {
            get { return kind; }
            set
            {
                if (kind == value)
                    return;
                // Giving a kind to an unset day is silently ignored once the year already has 32
                // used days; changing or clearing an existing kind is still allowed.
                if ((kind == null) && (Parent.Parent.UsedDays.Count >= 32))
                    return;
                kind = value;
                DisplayColorChanged();
                Parent.Parent.UsedDaysChanged();
            }
        }
        private bool holiday = false;
        public bool Holiday
        {
            get { return holiday; }
            set
            {
                if (holiday == value)
                    return;
                holiday = value;
                DisplayColorChanged();
            }
        }
    }
}
