/*
 * Keeps an activation moment as a month name, a day and an hour, and gives pickers the lists of
 * months, days and hours to choose from. Each setter raises change notice for itself and for
 * ActivationDateTime. The month setter also refreshes Days and pulls the day down to fit the new
 * month. ToDateTime joins the three with the current year, and Parse splits a DateTime back into
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers.Wpf;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class ActivateDate : SelectableViewModel
    {
        /// <summary>
        /// The names are in calendar order, so a name's index plus one is the month number used by
        /// NumberActivationMonth and Parse.
        /// </summary>
        public static IEnumerable<string> Months { get; } = new string[]
        {
            "Январь",
            "Февраль",
            "Март",
            "Апрель",
            "Май",
            "Июнь",
            "Июль",
            "Август",
            "Сентябрь",
            "Октябрь",
            "Ноябрь",
            "Декабрь"
        };

        /// <summary>
        /// Runs from 0 to 23, the range DateTime accepts for an hour.
        /// </summary>
        public static IEnumerable<int> Hours { get; } = Enumerable.Range(0, 24);

        private int activationDay;
        private string activationMonth;
        private int activationHour;

        public ActivateDate(ISelectableParent parent = null) : base(parent)
        {
        }

        [XmlAttribute]
        public int ActivationDay
        {
            get { return activationDay; }
            set
            {
                activationDay = value;
                DoPropertyChanged();
                DoPropertyChanged(nameof(ActivationDateTime));
            }
        }

        [XmlAttribute]
        public string ActivationMonth
        {
            get { return activationMonth; }
            // Days depends on the month, so its list is raised again here, and a day the new month
            // lacks (31 for April) becomes its last day.
            set
            {
                activationMonth = value;
                DoPropertyChanged();
                DoPropertyChanged(nameof(Days));
                ActivationDay = Math.Min(ActivationDay, Days.Count());
                DoPropertyChanged(nameof(ActivationDateTime));
            }
        }

        /// <summary>
        /// IndexOf gives -1 for a null or unknown name, so the result is then 0; the third name
        /// gives 2 + 1 = 3.
        /// </summary>
        public int NumberActivationMonth => Array.IndexOf(Months.ToArray(), ActivationMonth) + 1;

        /// <summary>
        /// Days are counted in the fixed year 2023, so February always lists 28 days here.
        /// </summary>
        public IEnumerable<int> Days => Enumerable.Range(1, DateTime.DaysInMonth(2023, NumberActivationMonth));

        [XmlAttribute]
        public int ActivationHour
        {
            get { return activationHour; }
            set
            {
                activationHour = value;
                DoPropertyChanged();
                DoPropertyChanged(nameof(ActivationDateTime));
            }
        }

        public DateTime ActivationDateTime => ToDateTime();

        public DateTime ToDateTime()
        {
            // Minutes and seconds are always zero, and the year is read from the clock at each
            // call.
            return new DateTime(DateTime.Now.Year, NumberActivationMonth, ActivationDay, ActivationHour, 0, 0);
        }

        public void Parse(DateTime dateTime)
        {
            var dt = dateTime;
            // The month goes first because its setter clamps the day; the real day is written
            // right after it.
            ActivationMonth = Months.ToArray()[dt.Month - 1];
            ActivationDay = dt.Day;
            ActivationHour = dt.Hour;
        }
    }
}
