/*
 * Models a tariff schedule for seasons. Each day kind is split into 48 half-hour sectors, and each
 * sector carries a tariff from 0 to 3. A season holds one such day per DayKind value, plus the day
 * and month on which it ends. Assign and Equals pass down from season to day to sector and match
 * items by array position, so both sides must have the same shape. The sector and season models
 * raise property-change notifications; the day model does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    public sealed class SeasonTimeModel : BaseViewModel, IAssignable<SeasonTimeModel>, IEquatable<SeasonTimeModel>
    {
        /// <summary>
        /// 48 half-hour sectors per day; sector n starts at n × 30 minutes.
        /// </summary>
        public const Int32 SECTOR_COUNT = 24 * 2;
        /// <summary>
        /// One label per sector start plus one closing label, so TimeNext of the last sector can
        /// read index 48.
        /// </summary>
        private static readonly string[] TIME_LABELS = new string[49];

        static SeasonTimeModel()
        {
            var length = TIME_LABELS.Length - 1;
            for (var n = 0; n < length; n++)
            {
                // Sector n starts at n/2 hours and (n%2)×30 minutes, so n = 13 gives "06:30".
                TIME_LABELS[n] = $"{n / 2:D2}:{(n % 2) * 30:D2}";
            }
            // The closing label is "00:00", so sector 47 runs from "23:30" to "00:00".
            TIME_LABELS[length] = $"{0:D2}:{0:D2}";
        }

        private Int32 tariff;
        private Boolean selected;

        public SeasonTimeModel(Int32 index)
        {
            if (index < 0 || index >= SECTOR_COUNT)
                throw new ArgumentOutOfRangeException(nameof(index));

            Index = index;
            // Each sector takes 7.5 degrees, so 48 sectors cover 360 degrees. Index 0 sits at -180
            // and index 24 (noon) sits at 0.
            Angle = index * 7.5 - 180.0;
        }

        public double Angle { get; private set; }
        public Int32 Index { get; private set; }

        [XmlAttribute]
        public string Time
        {
            get { return TIME_LABELS[Index]; }
        }
        public string TimeNext
        {
            get { return TIME_LABELS[Index + 1]; }
        }

        [XmlAttribute]
        public int Tariff
        {
            get { return tariff; }
            set
            {
                // Setting the current value returns before the range check and raises no
                // notification.
                if (tariff == value)
                    return;

                // Valid tariffs are 0 to 3, which ToShortString shows as T1 to T4.
                if (value < 0 || value > 3)
                    throw new ArgumentOutOfRangeException(nameof(value));

                tariff = value;
                DoPropertyChanged("Tariff");
            }
        }
        public Boolean Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;

                selected = value;
                DoPropertyChanged("Selected");
            }
        }

        public void Assign(SeasonTimeModel source)
        {
            // Only the tariff is copied; Index stays fixed and Selected is left as it is.
            Tariff = source.Tariff;
        }
        public bool Equals(SeasonTimeModel other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // Selected is not compared, so a selection change does not affect equality.
            return Index == other.Index
                && Tariff == other.Tariff;
        }
    }

    public static class SeasonTimeModelsHelper
    {
        /// <summary>
        /// Compares by position over a's length, so b must hold at least as many sectors or
        /// indexing throws.
        /// </summary>
        public static bool DayEquals(this SeasonTimeModel[] a, SeasonTimeModel[] b)
        {
            for (int n = 0; n < a.Length; n++)
            {
                if (!a[n].Equals(b[n]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a run-length summary with one "start time T tariff" item per stretch of equal
        /// tariffs. Sectors 0–13 at tariff 0 and 14–47 at tariff 1 give "00:00T1 07:00T2".
        /// </summary>
        public static string ToShortString(this SeasonTimeModel[] source)
        {
            var lastIndex = 0;
            var result = new List<string>();
            void Append()
            {
                var time = source[lastIndex];
                result.Add($"{time.Time}T{time.Tariff+1}");
            }

            // The first sector is always appended, so an empty array throws here.
            Append();

            for (int n = 0; n < source.Length; n++)
            {
                // Compares against the start of the current run, not the previous sector; at n = 0
                // the first sector meets itself and nothing is added.
                if (source[lastIndex].Tariff != source[n].Tariff)
                {
                    lastIndex = n;
                    Append();
                }
            }

            return string.Join(" ", result);
        }
    }

    public sealed class SeasonDayModel : IAssignable<SeasonDayModel>, IEquatable<SeasonDayModel>
    {
        public SeasonDayModel(DayKind dayKind)
        {
            // Each day owns its own 48 sectors, indexed 0 to 47.
            Times = new SeasonTimeModel[SeasonTimeModel.SECTOR_COUNT];
            for (var n = 0; n < Times.Length; n++)
            {
                Times[n] = new SeasonTimeModel(n);
            }

            Kind = dayKind;
        }

        [XmlArray]
        [XmlArrayItem("Time")]
        public SeasonTimeModel[] Times { get; private set; }
        public string Name
        {
            get { return EnumHelper<DayKind>.FriendlyName(Kind); }
        }

        [XmlAttribute]
        public DayKind Kind { get; private set; }

        public void Assign(SeasonDayModel source)
        {
            // Copies tariffs sector by sector; Kind is not copied.
            for (var n = 0; n < Times.Length; n++)
            {
                Times[n].Assign(source.Times[n]);
            }
        }
        public bool Equals(SeasonDayModel other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            if (Kind != other.Kind)
                return false;

            if (!SeasonTimeModelsHelper.DayEquals(Times, other.Times))
                return false;

            return true;
        }
    }

    public sealed class SeasonDaysModel : BaseViewModel, IAssignable<SeasonDaysModel>, IEquatable<SeasonDaysModel>
    {
        private Int32 dayEnd;
        private Int32 monthEnd;
        private bool valid;

        public SeasonDaysModel()
        {
            // Creates one day per DayKind value in EnumHelper's order; Assign and Equals pair days
            // by this position.
            Days = EnumHelper<DayKind>.Values.Select(t => new SeasonDayModel(t)).ToArray();

            // The fields are set directly, so no change events fire during construction;
            // Validation then sets IsValid for 1 January.
            dayEnd = 1;
            monthEnd = 1;

            Validation();
        }

        private void Validation()
        {
            if (MonthEnd < 1 || MonthEnd > 12)
            {
                IsValid = false;
                return;
            }

            // 2000 is a leap year, so February accepts day 29. MonthEnd 2 with DayEnd 29 is valid;
            // DayEnd 30 is not.
            var daysInMonth = System.DateTime.DaysInMonth(2000, MonthEnd);

            IsValid = DayEnd > 0 && DayEnd <= daysInMonth;
        }

        [XmlArray]
        [XmlArrayItem("Day")]
        public SeasonDayModel[] Days { get; private set; }

        [XmlAttribute]
        public Int32 DayEnd
        {
            get { return dayEnd; }
            set
            {
                if (dayEnd == value)
                    return;

                dayEnd = value;
                DoPropertyChanged("DayEnd");
                // IsValid is recomputed after each change of DayEnd or MonthEnd.
                Validation();
            }
        }
        [XmlAttribute]
        public Int32 MonthEnd
        {
            get { return monthEnd; }
            set
            {
                if (monthEnd == value)
                    return;

                monthEnd = value;
                DoPropertyChanged("MonthEnd");
                Validation();
            }
        }

        public bool IsValid
        {
            get { return valid; }
            set
            {
                if (valid == value)
                    return;

                valid = value;
                DoPropertyChanged("IsValid");
            }
        }
        public bool IsFinal
        {
            // A season ending on 31 December closes the year.
            get { return DayEnd == 31 && MonthEnd == 12; }
        }

        public void Assign(SeasonDaysModel source)
        {
            // DayEnd is set before MonthEnd, so IsValid may be false in between. Copying 31/12
            // onto 1/2 first gives day 31 of February.
            DayEnd = source.DayEnd;
            MonthEnd = source.MonthEnd;

            for (var n = 0; n < Days.Length; n++)
            {
                Days[n].Assign(source.Days[n]);
            }
        }
        public bool Equals(SeasonDaysModel other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // IsValid is not compared, because it follows from DayEnd and MonthEnd.
            if (DayEnd != other.DayEnd || MonthEnd != other.MonthEnd)
                return false;

            for (int n = 0; n < Days.Length; n++)
            {
                if (!Days[n].Equals(other.Days[n]))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Orders seasons by end date, month first and then day, so 30/4 comes before 1/5.
        /// </summary>
        public static Int32 Compare(SeasonDaysModel a, SeasonDaysModel b)
        {
            var result = a.MonthEnd.CompareTo(b.MonthEnd);

            if (result != 0)
                return result;

            return a.DayEnd.CompareTo(b.DayEnd);
        }
    }
}
