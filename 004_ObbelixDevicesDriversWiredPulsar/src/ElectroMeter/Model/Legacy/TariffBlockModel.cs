/*
 * Legacy view model of one tariff block: a set of special days plus an ordered list of seasons,
 * tagged with a fixed block kind. Assign deep-copies both parts, Equals compares them, and
 * Validation sorts the seasons and reports the first rule they break, prefixed with the block's
 * name. TariffScheduleModel holds one of these per kind and joins their validation texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    public sealed class TariffBlockModel : BaseViewModel, IAssignable<TariffBlockModel>, IEquatable<TariffBlockModel>
    {
        [XmlElement("SpecialDays")]
        public SpecialYearModel SpecialYear { get; private set; }
        [XmlElement]
        [XmlArrayItem("Season")]
        public IList<SeasonDaysModel> Seasons { get; private set; }
        public TariffBlockKind Kind { get; private set; }
        /// <summary>
        /// The display name comes from the kind, so it cannot be set separately.
        /// </summary>
        public string Name { get { return EnumHelper<TariffBlockKind>.FriendlyName(Kind); } }
        public TariffBlockModel(TariffBlockKind kind)
        {
            Kind = kind;
            SpecialYear = new SpecialYearModel();
            // ObservableCollection lets bound views see seasons being added or removed.
            Seasons = new ObservableCollection<SeasonDaysModel>();
        }
        public void Clear()
        {
            SpecialYear.Clear();
            Seasons.Clear();
        }
        public void Assign(TariffBlockModel source)
        {
            // Kind is not copied; the target keeps its own.
            SpecialYear.Assign(source.SpecialYear);
            Seasons.Clear();
            foreach (var s in source.Seasons)
            {
                // Each season is copied into a new object, so later edits to the source do not
                // reach this block.
                var season = new SeasonDaysModel();
                season.Assign(s);
                Seasons.Add(season);
            }
        }
        public bool Equals(TariffBlockModel other)
        {
            if (object.ReferenceEquals(other, null))
                return false;
            if (object.Equals(other, this))
                return true;
            if (Kind != other.Kind)
                return false;
            if (SpecialYear.Equals(other.SpecialYear) == false)
                return false;
            // Seasons are compared by position, so the same seasons in a different order are
            // unequal until both blocks are sorted.
            if (Seasons.Count != other.Seasons.Count)
                return false;
            for (int i = 0; i < Seasons.Count; i++)
            {
                if (Seasons[i].Equals(other.Seasons[i]) == false)
                    return false;
            }
            return true;
        }
        public void SortSeasons()
        {
            // Sorts the collection in place with SeasonDaysModel.Compare.
            SortHelper.Sort(Seasons, new Comparison<SeasonDaysModel>(SeasonDaysModel.Compare));
        }
        /// <summary>
        /// Null passes through unchanged so callers can format without checking; any other text
        /// gets the block name prefix and a trailing newline.
        /// </summary>
        public string ErrorFormat(string text)
        {
            if (text == null)
                return null;
            return string.Format("[Блок {0}]: {1}{2}", Name, text, Environment.NewLine);
        }
        /// <summary>
        /// Returns null when valid, otherwise one formatted message for the first problem found;
        /// seasons are sorted as a side effect before any check.
        /// </summary>
        public string Validation()
        {
            string err = null;
            SortSeasons();
            int seasonCount = Seasons.Count;
            // Allowed counts are 1 to 12, and after sorting the last season must report IsFinal.
            if (seasonCount <= 0)
                err = "Должен быть минимум 1 сезон";
            else
            if (seasonCount > 12)
                err = "Допустимо максимум 12 сезонов";
            else
            if (Seasons[seasonCount - 1].IsFinal == false)
                err = "Дата последнего сезона не соответствует 31 декабря";
            else
            {
                for (int i = 0; i < seasonCount; i++)
                {
                    if (err != null)
                        break;
                    var a = Seasons[i];
                    // Season numbers in messages are one-based positions in the sorted order.
                    if (a.IsValid == false)
                    {
                        err = string.Format
                        (
                            "Не верно введна дата {0} сезона ({1:D2}:{2:D2})",
                            i + 1,
                            a.DayEnd,
                            a.MonthEnd
                        );
                        break;
                    }
                    // Поиск дубликатов сезонов по дате
                    for (int j = i + 1; j < seasonCount; j++)
                    {
                        var b = Seasons[j];
                        // Two seasons ending on the same day and month are duplicates; if seasons
                        // 2 and 3 share an end, the message names season 2 and season 3.
                        if ((a.DayEnd == b.DayEnd) && (a.MonthEnd == b.MonthEnd))
                        {
                            err = string.Format
                            (
                                "Обнаружен дубликат даты {0} сезона ({1:D2}:{2:D2}) с сезоном {3}",
                                i + 1,
                                a.DayEnd,
                                a.MonthEnd,
                                j + 1
                            );
                            // This break leaves only the inner loop; the check at the top of the
                            // outer loop then stops it.
                            break;
                        }
                    }
                }
            }
            return ErrorFormat(err);
        }
    }
}
