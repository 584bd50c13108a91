/*
 * Edits a meter tariff schedule as a tree of bindable view models and converts it to and from a
 * TariffSchedule. TariffPanelModel holds one BlockModel per TariffBlockKind. Each block owns day
 * profiles (DayModel with TimeZoneModel entries) and weeks (WeekModel, which maps every weekday
 * slot to a day profile and carries dated SeasonModel entries). Special dates sit in one
 * SpecialDayStoragePool, keyed by day id and shared by all blocks. The Source getter flattens the
 * tree into a new TariffSchedule, its setter rebuilds the tree from one and then runs Sort, and
 * the Load and Save commands move that schedule through XML files or through JSON converted to and
 * from an XML document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;

using Newtonsoft.Json;

using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.DLMS
{
    /// <summary>
    /// Root of the tree. Children reach it through Parent chains; for example, DayModel.Special
    /// goes through Parent.Parent to the private specialDays pool, so each child must be built with
    /// its real parent.
    /// </summary>
    public sealed class TariffPanelModel : LoadingViewModel, IAssignable<TariffPanelModel>, IEquatable<TariffPanelModel>
    {
        /// <summary>
        /// Holds a tariff date as four separately bindable fields. Struct packs them into a
        /// TariffDate and unpacks one, and copying and ordering both go through that struct.
        /// </summary>
        public sealed class DateModel : BaseViewModel, IAssignable<DateModel>, IComparable<DateModel>
        {
            /// <summary>
            /// Current year minus 2000, set directly on the field, so it skips the Year setter's
            /// check against TariffYear.Values.
            /// </summary>
            private int year = DateTime.Now.Year - 2000;
            private TariffMonth month = TariffMonth.January;
            private TariffDayOfWeek dayOfWeek = TariffDayOfWeek.Every;
            private TariffDayOfMonth dayOfMonth = TariffDayOfMonth.DayOne;

            /// <summary>
            /// Copies through Struct, so every field passes its own setter and raises its
            /// notifications.
            /// </summary>
            public void Assign(DateModel source)
            {
                Struct = source.Struct;
            }

            /// <summary>
            /// Order is whatever TariffDate.CompareTo defines; Sort uses it for special days and
            /// seasons.
            /// </summary>
            public int CompareTo(DateModel other)
            {
                return Struct.CompareTo(other.Struct);
            }

            /// <summary>
            /// Both computed flags read all four fields, so each field setter raises them before
            /// its own notification.
            /// </summary>
            private void DoFieldsChanged()
            {
                DoPropertyChanged("IsAllWildcards");
                DoPropertyChanged("IsAllNotSpecified");
            }

            public int Year
            {
                get => year;
                set
                {
                    // A value outside TariffYear.Values throws before anything is changed.
                    if (!TariffYear.Values.ContainsValue(value))
                        throw new ArgumentOutOfRangeException();

                    if (year == value)
                        return;

                    year = value;

                    DoFieldsChanged();

                    DoPropertyChanged("Year");
                }
            }
            /// <summary>
            /// Choice lists for the editor; the setters above accept these values.
            /// </summary>
            public NamedValue<int>[] YearValues => TariffYear.Values;

            public TariffMonth Month
            {
                get => month;
                set
                {
                    if (month == value)
                        return;

                    month = value;

                    DoFieldsChanged();

                    DoPropertyChanged("Month");
                }
            }
            public NamedValue<TariffMonth>[] MonthValues => EnumHelper<TariffMonth>.NamedValues;

            public TariffDayOfWeek DayOfWeek
            {
                get => dayOfWeek;
                set
                {
                    if (dayOfWeek == value)
                        return;

                    dayOfWeek = value;

                    DoFieldsChanged();

                    DoPropertyChanged("DayOfWeek");
                }
            }
            public NamedValue<TariffDayOfWeek>[] DayOfWeekValues => EnumHelper<TariffDayOfWeek>.NamedValues;

            public TariffDayOfMonth DayOfMonth
            {
                get => dayOfMonth;
                set
                {
                    if (dayOfMonth == value)
                        return;

                    dayOfMonth = value;

                    DoFieldsChanged();

                    DoPropertyChanged("DayOfMonth");
                }
            }
            public NamedValue<TariffDayOfMonth>[] DayOfMonthValues => EnumHelper<TariffDayOfMonth>.NamedValues;

            /// <summary>
            /// The getter builds a new TariffDate on every read. The setter assigns Year first, so
            /// a year outside the list throws before Month or the day fields change.
            /// </summary>
            public TariffDate Struct
            {
                get => new TariffDate { Year = Year, Month = Month, DayOfWeek = DayOfWeek, DayOfMonth = DayOfMonth };
                set
                {
                    Year = value.Year;
                    Month = value.Month;
                    DayOfWeek = value.DayOfWeek;
                    DayOfMonth = value.DayOfMonth;
                }
            }
            /// <summary>
            /// Both flags are recomputed from Struct on every read; DoFieldsChanged tells bindings
            /// to reread them.
            /// </summary>
            public bool IsAllNotSpecified => TariffDateHelper.IsAllNotSpecified(Struct);
            public bool IsAllWildcards => TariffDateHelper.IsAllWildcards(Struct);
        }

        /// <summary>
        /// Groups the special-date entries that share one day id. The pool's RequireStorage makes
        /// at most one storage per id.
        /// </summary>
        public sealed class SpecialDayStorage
        {
            public SpecialDayStorage(SpecialDayStoragePool pool, int dayId)
            {
                if (pool == null)
                    throw new ArgumentNullException(nameof(pool));
                // dayId must be one of TariffDay.DayIdValues, or the constructor throws.
                if (!TariffDay.DayIdValues.ContainsValue(dayId))
                    throw new ArgumentOutOfRangeException(nameof(dayId));

                Pool = pool;
                DayId = dayId;

                // New entries start with the DateModel defaults.
                AddDay = new RelayCommand(() => Days.Add(new SpecialDayModel(this)));
            }

            public SpecialDayStoragePool Pool { get; }

            public int DayId { get; }
            public ObservableCollection<SpecialDayModel> Days { get; } = new ObservableCollection<SpecialDayModel>();

            public ICommand AddDay { get; }
        }

        /// <summary>
        /// Owned by TariffPanelModel and shared by both blocks, so a day id used in the Active and
        /// the Passive block maps to the same storage.
        /// </summary>
        public sealed class SpecialDayStoragePool
        {
            public SpecialDayStoragePool(TariffPanelModel parent)
            {
                if (parent == null)
                    throw new ArgumentNullException(nameof(parent));
                Parent = parent;
            }

            public TariffPanelModel Parent { get; }
            public List<SpecialDayStorage> Storages { get; } = new List<SpecialDayStorage>();

            /// <summary>
            /// Lookup-or-create by linear search. Every call with an unseen id adds a storage, so
            /// reading DayModel.Special or Source can grow Storages.
            /// </summary>
            public SpecialDayStorage RequireStorage(int dayId)
            {
                var result = Storages.FirstOrDefault(s => s.DayId == dayId);
                if (result != null)
                    return result;

                result = new SpecialDayStorage(this, dayId);
                Storages.Add(result);
                return result;
            }
        }

        /// <summary>
        /// One special date inside a storage; Remove takes it out of that storage's Days.
        /// </summary>
        public sealed class SpecialDayModel : BaseViewModel<SpecialDayStorage>, IComparable<SpecialDayModel>
        {
            public SpecialDayModel(SpecialDayStorage parent, TariffDate? date = null) : base(parent)
            {
                if (parent == null)
                    throw new ArgumentNullException(nameof(parent));

                Remove = new RelayCommand(() => parent.Days.Remove(this));

                // When a date is given it is applied through Struct; when it is null the DateModel
                // defaults stay.
                if (date != null)
                    Date.Struct = date.Value;
            }

            public DateModel Date { get; } = new DateModel();

            public ICommand Remove { get; }

            public int CompareTo(SpecialDayModel other)
            {
                return Date.CompareTo(other.Date);
            }
        }

        /// <summary>
        /// One time-zone entry of a day profile: a start hour and minute plus a tariff number.
        /// </summary>
        public sealed class TimeZoneModel : BaseViewModel<DayModel>, IComparable<TimeZoneModel>
        {
            public TimeZoneModel(DayModel parent) : base(parent)
            {
                if (parent == null)
                    throw new ArgumentNullException(nameof(parent));

                Remove = new RelayCommand(() => parent.TimeZones.Remove(this));
            }

            private int tariff;
            public int Tariff
            {
                get => tariff;
                set
                {
                    // Tariff is limited to 0..3. A real change makes the parent DayModel recompute
                    // Draft; hour and minute edits do not, since Draft lists only tariffs.
                    if (value < 0 || value > 3)
                        throw new ArgumentOutOfRangeException();

                    if (tariff == value)
                        return;

                    tariff = value;

                    DoPropertyChanged("Tariff");

                    Parent.DoDraftChanged();
                }
            }
            public NamedValue<int>[] TariffValues => TariffProfileDay.TariffValues;

            private int hour;
            public int Hour
            {
                get => hour;
                set
                {
                    // Hours run 0..23. Unlike Tariff, this setter notifies even when the value is
                    // unchanged.
                    if (value < 0 || value > 23)
                        throw new ArgumentOutOfRangeException();
                    hour = value;
                    DoPropertyChanged("Hour");
                }
            }
            public IList<NamedValue<int>> HourValues => TariffProfileDay.HourValues;

            private int minute;
            public int Minute
            {
                get => minute;
                set
                {
                    // Minutes run 0..59; out-of-range values throw.
                    if (value < 0 || value > 59)
                        throw new ArgumentOutOfRangeException();
                    minute = value;
                    DoPropertyChanged("Minute");
                }
            }
            public IList<NamedValue<int>> MinuteValues => TariffProfileDay.MinuteValues;

            /// <summary>
            /// The setter assigns Hour, Minute, then Tariff; an out-of-range field throws after the
            /// earlier ones are already set.
            /// </summary>
            public TariffProfileDay.TimeZone Struct
            {
                get => new TariffProfileDay.TimeZone { Hour = Hour, Minute = Minute, Tariff = Tariff };
                set
                {
                    Hour = value.Hour;
                    Minute = value.Minute;
                    Tariff = value.Tariff;
                }
            }

            public ICommand Remove { get; }

            /// <summary>
            /// Order comes from TimeZone.CompareTo; Sort uses it to put zones in order within each
            /// day.
            /// </summary>
            public int CompareTo(TimeZoneModel other) => Struct.CompareTo(other.Struct);
        }

        /// <summary>
        /// A day profile in a block, identified by DayId, with its time zones, its Draft tariff
        /// list and a lazily found special-day storage.
        /// </summary>
        public sealed class DayModel : BaseViewModel<BlockModel>
        {
            private int dayId;
            /// <summary>
            /// Cached storage for the current DayId. It is reset when DayId changes, so the next
            /// read of Special fetches the storage for the new id.
            /// </summary>
            private SpecialDayStorage special = null;

            public DayModel(BlockModel parent) : base(parent)
            {
                if (parent == null)
                    throw new ArgumentNullException(nameof(parent));

                // Draft follows every add, remove or replace in TimeZones; tariff edits inside
                // existing zones arrive through TimeZoneModel.Tariff.
                TimeZones.CollectionChanged += (s, e) => DoDraftChanged();

                // Removes this day and repoints weekday slots. Slots that used it are cleared,
                // then every empty slot takes the day now at the removed index, or the last day.
                // Example: with days [A,B,C], removing B (index 1) gives its slots C; removing C
                // (index 2) finds index 2 equal to the count 2 and uses B.
                Remove = new RelayCommand(() =>
                {
                    var days = parent.Days;
                    var index = days.IndexOf(this);
                    if (index < 0)
                        return;

                    days.RemoveAt(index);

                    // The references are cleared before EqualSelect runs, so EqualSelect can find
                    // these slots by their null value.
                    foreach (var weekDay in parent.Weeks.SelectMany(w => w.Days).Where(d => d.Value == this))
                        weekDay.Value = null;

                    // When no day is left the slots stay null, and Source then writes int.MinValue
                    // for them.
                    DayModel newValue;
                    if (index < days.Count)
                        newValue = days[index];
                    else if (days.Count > 0)
                        newValue = days.Last();
                    else
                        return;

                    EqualSelect(newValue);
                });

                // Inserts a copy right after this day. The copy gets the first DayIdValues id that
                // no day in the block uses yet, and it copies every time zone. If every id is
                // taken the loop sets none and the copy keeps its initial DayId.
                Duplicate = new RelayCommand(() =>
                {
                    var newDay = new DayModel(parent);
                    parent.Days.Insert(parent.Days.IndexOf(this) + 1, newDay);

                    foreach (var id in DayIdValues.Select(d => d.Value))
                        if (parent.Days.All(d => d.DayId != id))
                        {
                            newDay.DayId = id;
                            break;
                        }

                    // Each copied zone passes the setters, and its Tariff setter updates newDay's
                    // Draft.
                    foreach (var s in TimeZones)
                        newDay.TimeZones.Add(new TimeZoneModel(newDay)
                        {
                            Hour = s.Hour,
                            Minute = s.Minute,
                            Tariff = s.Tariff
                        });
                });

                // A new zone starts at 00:00 with tariff 0.
                AddTimeZone = new RelayCommand(() => TimeZones.Add(new TimeZoneModel(this)));

                // Any weekday slot in the block with no day gets this new day. The constructor
                // runs before the day is added to parent.Days, so AddDay, Duplicate and the Source
                // setter all fill empty slots this way.
                EqualSelect(this);

                // Fills null weekday slots across all weeks of the captured block with the given
                // day; null input throws.
                void EqualSelect(DayModel value)
                {
                    if (value == null)
                        throw new ArgumentNullException(nameof(value));

                    foreach (var weekDay in parent.Weeks.SelectMany(w => w.Days).Where(d => d.Value == null))
                        weekDay.Value = value;
                }
            }

            public ObservableCollection<TimeZoneModel> TimeZones { get; } = new ObservableCollection<TimeZoneModel>();

            /// <summary>
            /// Lists each tariff used by the zones once, in ascending order; for example, zones
            /// with tariffs 2, 0, 2 give [0, 2].
            /// </summary>
            internal void DoDraftChanged()
            {
                Draft = TimeZones.Select(z => z.Tariff).Distinct().OrderBy(i => i).ToArray();
                DoPropertyChanged("Draft");
            }
            public int[] Draft { get; private set; } = new int[0];

            public IList<NamedValue<int>> DayIdValues => TariffDay.DayIdValues;

            public int DayId
            {
                get => dayId;
                set
                {
                    // Only ids from TariffDay.DayIdValues are accepted; any other value throws
                    // before the field changes.
                    if (!DayIdValues.ContainsValue(value))
                        throw new ArgumentOutOfRangeException();

                    if (dayId == value)
                        return;

                    dayId = value;

                    // Drops the cached storage so Special resolves again for the new id; Special
                    // and DayIdName are notified with DayId.
                    special = null;

                    DoPropertyChanged("DayId");
                    DoPropertyChanged("Special");
                    DoPropertyChanged("DayIdName");
                }
            }
            /// <summary>
            /// Display name looked up for the current DayId in DayIdValues.
            /// </summary>
            public string DayIdName => DayIdValues.First(d => d.Value == DayId).Name;

            public SpecialDayStorage Special
            {
                get
                {
                    // First read after construction or after an id change asks the shared pool and
                    // creates the storage if the id has none.
                    if (special == null)
                        special = Parent.Parent.specialDays.RequireStorage(DayId);
                    return special;
                }
            }

            public ICommand Remove { get; }
            public ICommand Duplicate { get; }
            public ICommand AddTimeZone { get; }
        }

        /// <summary>
        /// One weekday slot of a week, holding the day profile chosen for it; Value may be null.
        /// </summary>
        public sealed class WeekDayModel : BaseViewModel<WeekModel>
        {
            public WeekDayModel(WeekModel parent, TariffDayOfWeek kind) : base(parent)
            {
                Kind = kind;

                // Starts with the block's first day, or null when the block has no days.
                Value = Parent.Parent.Days.FirstOrDefault();
            }

            public TariffDayOfWeek Kind { get; }
            public string Name => EnumHelper<TariffDayOfWeek>.FriendlyName(Kind);

            private DayModel currentValue;
            public DayModel Value
            {
                get => currentValue;
                set
                {
                    if (currentValue == value)
                        return;
                    currentValue = value;
                    DoPropertyChanged("Value");
                }
            }
            /// <summary>
            /// The choice list is the block's current Days collection, read afresh on each access.
            /// </summary>
            public IList<DayModel> ValueValues => Parent.Parent.Days;
        }

        /// <summary>
        /// A named start date that belongs to its parent week.
        /// </summary>
        public sealed class SeasonModel : BaseViewModel<WeekModel>, IComparable<SeasonModel>
        {
            public SeasonModel(WeekModel parent, TariffDate? date = null) : base(parent)
            {
                Remove = new RelayCommand(() => parent.Seasons.Remove(this));

                // Picks the first free name of the form Season0, Season1, and so on, checked
                // against the week's seasons. This season is not yet in that list, so with Season0
                // and Season2 present it becomes Season1.
                var index = 0;
                for (;;)
                {
                    Name = "Season" + index;
                    if (parent.Seasons.All(w => w.Name != Name))
                        break;
                    ++index;
                }

                if (date != null)
                    Date.Struct = date.Value;
            }

            private string name;
            public string Name
            {
                get => name;
                set
                {
                    if (value == null)
                        throw new ArgumentNullException(nameof(value));
                    name = value;
                    DoPropertyChanged("Name");
                }
            }

            public DateModel Date { get; } = new DateModel();

            public ICommand Remove { get; }

            public int CompareTo(SeasonModel other)
            {
                return Date.CompareTo(other.Date);
            }
        }

        /// <summary>
        /// A week in a block: one slot per weekday, a name, and the seasons that start this week.
        /// </summary>
        public sealed class WeekModel : BaseViewModel<BlockModel>
        {
            public WeekModel(BlockModel parent) : base(parent)
            {
                if (parent == null)
                    throw new ArgumentNullException(nameof(parent));

                // One slot per TariffDayOfWeek value except Every, in enum order. Source and its
                // setter use this slot index to match TariffWeek.DayId entries.
                Days = EnumHelper<TariffDayOfWeek>.Values.Where(v => v != TariffDayOfWeek.Every).Select(v => new WeekDayModel(this, v)).ToArray();

                Remove = new RelayCommand(() => parent.Weeks.Remove(this));

                AddSeason = new RelayCommand(() => Seasons.Add(new SeasonModel(this)));

                // Copies the first slot's day into every slot, including null.
                EqualDays = new RelayCommand(() =>
                {
                    var first = Days.First().Value;
                    foreach (var d in Days)
                        d.Value = first;
                });

                // Inserts a copy right after this week. Slot values are copied by index and season
                // dates by Assign, while the copy and its seasons get fresh generated names.
                Duplicate = new RelayCommand(() =>
                {
                    var copy = new WeekModel(parent);
                    parent.Weeks.Insert(parent.Weeks.IndexOf(this) + 1, copy);

                    for (int index = 0; index < Days.Length; ++index)
                        copy.Days[index].Value = Days[index].Value;

                    foreach (var season in Seasons)
                    {
                        var seasonCopy = new SeasonModel(copy);
                        copy.Seasons.Add(seasonCopy);
                        seasonCopy.Date.Assign(season.Date);
                    }
                });

                // Runs last in the constructor and picks the first Week<n> name not used by the
                // block's weeks. Name matters, since Source links seasons to their week by name.
                var index = 0;
                for (;;)
                {
                    Name = "Week" + index;
                    if (parent.Weeks.All(w => w.Name != Name))
                        break;
                    ++index;
                }
            }

            private string name;
            public string Name
            {
                get => name;
                set
                {
                    if (value == null)
                        throw new ArgumentNullException(nameof(value));
                    name = value;
                    DoPropertyChanged("Name");
                }
            }

            public WeekDayModel[] Days { get; }

            public ICommand Remove { get; }
            public ICommand Duplicate { get; }
            public ICommand AddSeason { get; }

            public ICommand EqualDays { get; }
            public ObservableCollection<SeasonModel> Seasons { get; } = new ObservableCollection<SeasonModel>();
        }

        /// <summary>
        /// One schedule block: its day profiles and weeks, plus commands that add both.
        /// </summary>
        public sealed class BlockModel : BaseViewModel<TariffPanelModel>
        {
            private string name;

            public BlockModel(TariffPanelModel parent, TariffBlockKind kind) : base(parent)
            {
                if (parent == null)
                    throw new ArgumentNullException(nameof(parent));

                Kind = kind;

                // Only Active and Passive are accepted; any other kind throws.
                switch (kind)
                {
                    case TariffBlockKind.Active:
                        Name = "Active";
                        break;

                    case TariffBlockKind.Passive:
                        Name = "Passive";
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(kind));
                }

                // A new day gets one default time zone and keeps its initial DayId; its
                // constructor has already filled any empty weekday slots with it.
                AddDay = new RelayCommand(() =>
                {
                    var day = new DayModel(this);
                    day.TimeZones.Add(new TimeZoneModel(day));
                    Days.Add(day);
                });
                AddWeek = new RelayCommand(() => Weeks.Add(new WeekModel(this)));
            }

            public TariffBlockKind Kind { get; }
            public string KindName => EnumHelper<TariffBlockKind>.FriendlyName(Kind);

            public string Name
            {
                get => name;
                set
                {
                    if (value == null)
                        throw new ArgumentNullException(nameof(value));
                    name = value;
                    DoPropertyChanged("Name");
                }
            }
            public ObservableCollection<DayModel> Days { get; private set; } = new ObservableCollection<DayModel>();
            public ObservableCollection<WeekModel> Weeks { get; } = new ObservableCollection<WeekModel>();

            public ICommand AddDay { get; }
            public ICommand AddWeek { get; }

            /// <summary>
            /// Sorts a copy by DayId and swaps it in as Days, then raises the Days notification so
            /// bindings pick up the new collection instead of edits in place.
            /// </summary>
            public void SortDays()
            {
                var newDays = new ObservableCollection<DayModel>(Days);

                SortHelper.Sort(newDays, (a, b) => a.DayId.CompareTo(b.DayId));

                Days = newDays;
                DoPropertyChanged(nameof(Days));
            }
        }

        public TariffPanelModel()
        {
            // One block per TariffBlockKind, in enum order. Source pairs these with
            // TariffSchedule.Blocks by position.
            Blocks = EnumHelper<TariffBlockKind>.Values.Select((k) => new BlockModel(this, k)).ToArray();
            SelectedBlock = Blocks.First();

            // Created after the blocks. No block reads Special during construction, since Special
            // is resolved only on demand.
            specialDays = new SpecialDayStoragePool(this);

            // The returned type follows the filter order: 1 means XML, 2 means JSON, and any other
            // value is rejected with a message.
            Load = new RelayCommand(() =>
            {
                var path = AppHelper.ShowOpenFileDialog(out var type,
                    "XML файл расписания (*.belrinia.em.tsd.xml)|*.belrinia.em.tsd.xml" +
                    "|JSON файл расписания (*.json)|*.json");
                if (path == null)
                    return;
                var source = new TariffSchedule();
                switch (type)
                {
                    case 1:
                        // XML
                        if (source.LoadFromXmlFile(path) == null)
                        {
                            AppHelper.ShowMessage("Не удалось открыть файл тарифного расписания!", true);
                            return;
                        }
                        break;

                    case 2:
                        // JSON
                        if (!LoadFromJsonFile(path, source))
                        {
                            AppHelper.ShowMessage("Не удалось открыть файл тарифного расписания!", true);
                            return;
                        }
                        break;

                    default:
                        AppHelper.ShowMessage("Не поддерживаемый формат фала тарифного расписания!", true);
                        return;
                }
                // A schedule that TariffScheduleHelper reports as corrupt is dropped. Only a
                // loaded, unflagged schedule replaces the tree through the Source setter.
                if (TariffScheduleHelper.CheckCorruption(source))
                {
                    AppHelper.ShowMessage("Файл тарифного расписания битый!", true);
                    return;
                }
                Source = source;
            });
            // Sorts first so the saved order matches the sorted view, then builds Source once and
            // checks it for user errors before asking for a path.
            Save = new RelayCommand(() =>
            {
                RelayCommandHelper.SafeExecute(Sort);
                var source = Source;
                var userErrors = TariffScheduleHelper.CheckUserErrors(source);
                if (userErrors.Count > 0)
                {
                    // A header line goes first, and the messages are joined with newlines into one
                    // dialog.
                    userErrors.Insert(0, "В структуре тарифного расписания обнаружены следующие ошибки:"
                        + Environment.NewLine);
                    AppHelper.ShowMessage(string.Join(Environment.NewLine, userErrors.ToArray()), true);
                    return;
                }
                var path = AppHelper.ShowSaveFileDialog(out var type,
                    "XML файл расписания (*.belrinia.em.tsd.xml)|*.belrinia.em.tsd.xml" +
                    "|JSON файл расписания (*.json)|*.json",
                    null);
                if (path == null)
                    return;
                // A successful save returns at once. A failed save or an unknown type falls
                // through to the generic failure message, so an unknown type shows two messages.
                switch (type)
                {
                    case 1:
                        // XML
                        if (source.SaveToXmlFile(path))
                            return;
                        break;

                    case 2:
                        // JSON
                        if (SaveToJsonFile(source, path))
                            return;
                        break;

                    default:
                        AppHelper.ShowMessage("Не поддерживаемый формат фала тарифного расписания!", true);
                        break;
                }
                AppHelper.ShowMessage("Не удалсь сохранить файл тарифного расписания!", true);
            });

            // Sorts in place: special days by date, each block's days by DayId (through SortDays),
            // each day's zones by time, weeks by name, and each week's seasons by date.
            Sort = new RelayCommand(() =>
            {
                foreach (var s in specialDays.Storages)
                    SortHelper.Sort(s.Days, (a, b) => a.CompareTo(b));

                foreach (var block in Blocks)
                {
                    block.SortDays();

                    foreach (var day in block.Days)
                        SortHelper.Sort(day.TimeZones, (a, b) => a.CompareTo(b));

                    SortHelper.Sort(block.Weeks, (a, b) => a.Name.CompareTo(b.Name));

                    foreach (var week in block.Weeks)
                        SortHelper.Sort(week.Seasons, (a, b) => a.CompareTo(b));
                }
            });
        }

        /// <summary>
        /// Carried through Source and its setter unchanged.
        /// </summary>
        private DateTime? dateNext;
        public DateTime? DateNext
        {
            get => dateNext;
            set
            {
                if (dateNext == value)
                    return;
                dateNext = value;
                DoPropertyChanged("DateNext");
            }
        }

        /// <summary>
        /// Json.NET turns the JSON text into an XmlDocument, which then goes through the XML
        /// loader. Any exception yields false; Load then discards the partly filled schedule.
        /// </summary>
        private static bool LoadFromJsonFile(string path, TariffSchedule source)
        {
            try
            {
                var doc = JsonConvert.DeserializeXmlNode(File.ReadAllText(path));

                source.LoadFromXmlDocument(doc);

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// The reverse path: the schedule is written into an XmlDocument, then converted to
        /// indented JSON. Only the directory and file steps are inside the try, so failures there
        /// return false.
        /// </summary>
        private bool SaveToJsonFile(object content, string path)
        {
            var doc = new XmlDocument();
            content.SaveToXmlDocument(doc);

            string jsonText = JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented);
            try
            {
                // Creates the target folder; CreateDirectory does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, jsonText);
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Fixed when constructed; the Source getter and setter index it in parallel with the
        /// schedule's blocks.
        /// </summary>
        public BlockModel[] Blocks { get; }

        private BlockModel selectedBlock;
        public BlockModel SelectedBlock
        {
            get => selectedBlock;
            set
            {
                // SelectedBlock must be one of Blocks; null or a foreign block throws.
                if (value == null)
                    throw new ArgumentNullException();
                if (!Blocks.Contains(value))
                    throw new ArgumentOutOfRangeException();
                if (selectedBlock == value)
                    return;
                selectedBlock = value;
                DoPropertyChanged(nameof(SelectedBlock));
            }
        }

        public TariffSchedule Source
        {
            get
            {
                // Builds a fresh schedule on every read, so each call to Source costs a full walk
                // of the tree.
                var result = new TariffSchedule { DateNext = DateNext };

                var usedSpecialDays = new HashSet<int>();

                for (int blockIndex = 0; blockIndex < Blocks.Length; ++blockIndex)
                {
                    var block = Blocks[blockIndex];

                    // Blocks are paired by index, so the new schedule must hold at least as many
                    // blocks as Blocks.
                    var destBlock = result.Blocks[blockIndex];
                    destBlock.Name = block.Name;

                    foreach (var day in block.Days)
                    {
                        var destDay = new TariffProfileDay { DayId = day.DayId };
                        destBlock.Days.Add(destDay);
                        // Records every day id used in any block; only special dates for these ids
                        // are exported.
                        usedSpecialDays.Add(day.DayId);
                        destDay.TimeZones.AddRange(day.TimeZones.Select((sourceZone) => sourceZone.Struct));
                    }

                    foreach (var sourceWeek in block.Weeks)
                    {
                        var destWeek = new TariffWeek { Name = sourceWeek.Name };
                        destBlock.Weeks.Add(destWeek);

                        for (int index = 0; index < sourceWeek.Days.Length; ++index)
                        {
                            var value = sourceWeek.Days[index].Value;
                            // int.MinValue marks an empty slot. On load, the DayId lookup finds no
                            // day for it and leaves the slot null.
                            destWeek.DayId[index] = value != null ? value.DayId : int.MinValue;
                        }

                        // Seasons are flattened into the block's list, and WeekName records which
                        // week each one belongs to.
                        destBlock.Seasons.AddRange(
                            sourceWeek.Seasons.Select((sourceSeason) => new TariffSeason()
                        {
                            Name = sourceSeason.Name,
                            WeekName = sourceWeek.Name,
                            StartDate = sourceSeason.Date.Struct
                        }));
                    }
                }

                // For each used id, the storage is fetched, or created empty, and its dates become
                // special days. Distinct then drops repeated entries according to TariffSepcialDay
                // equality.
                result.SpecialDays.AddRange(usedSpecialDays
                    .Select((id) => specialDays.RequireStorage(id))
                    .SelectMany((storage) => storage.Days
                        .Select((day) => new TariffSepcialDay() { DayId = day.Parent.DayId, Date = day.Date.Struct }))
                    .Distinct());

                return result;
            }
            set
            {
                // Rebuilds the tree from a schedule; null throws before anything is touched.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                DateNext = value.DateNext;

                for (int blockIndex = 0; blockIndex < Blocks.Length; ++blockIndex)
                {
                    var destBlock = Blocks[blockIndex];
                    var source = value.Blocks[blockIndex];

                    // The old days and weeks are dropped. Because weeks are cleared first, new
                    // DayModel constructors find no slots to fill.
                    destBlock.Days.Clear();
                    destBlock.Weeks.Clear();

                    destBlock.Name = source.Name;

                    foreach (var sourceDay in source.Days)
                    {
                        // The DayId initializer goes through the validating setter, so an unknown
                        // id in the file throws here, after earlier blocks have already been
                        // rebuilt.
                        var destDay = new DayModel(destBlock) { DayId = sourceDay.DayId };
                        destBlock.Days.Add(destDay);
                        destDay.TimeZones.AddRange(
                            sourceDay.TimeZones
                            .Select((sourceZone) => new TariffPanelModel.TimeZoneModel(destDay) { Struct = sourceZone }));
                    }

                    foreach (var sourceWeek in source.Weeks)
                    {
                        // The constructor's generated name is overwritten with the stored one, and
                        // its slots start with the block's first day.
                        var destWeek = new WeekModel(destBlock) { Name = sourceWeek.Name };
                        destBlock.Weeks.Add(destWeek);

                        for (int index = 0; index < destWeek.Days.Length; ++index)
                        {
                            var dayId = sourceWeek.DayId[index];
                            // Slots are resolved by DayId against the days rebuilt above, which is
                            // why days load before weeks; an id with no matching day leaves the
                            // slot null.
                            destWeek.Days[index].Value = destBlock.Days.FirstOrDefault((d) => d.DayId == dayId);
                        }
                        // Seasons attach to every week whose name equals their WeekName; a season
                        // whose WeekName matches no week is not loaded.
                        destWeek.Seasons.AddRange(
                            source.Seasons.Where((w) => w.WeekName == sourceWeek.Name)
                            .Select((sourceSeason) =>
                                new TariffPanelModel.SeasonModel(destWeek, sourceSeason.StartDate) { Name = sourceSeason.Name }));
                    }
                }

                // The pool is emptied and regrouped by DayId. The new DayModels have not cached
                // Special yet, so they resolve to these new storages.
                specialDays.Storages.Clear();
                foreach (var special in value.SpecialDays)
                {
                    var storage = specialDays.RequireStorage(special.DayId);
                    storage.Days.Add(new SpecialDayModel(storage, special.Date));
                }

                // Sorts the rebuilt tree so the view shows the same order Save would write.
                RelayCommandHelper.SafeExecute(Sort);
            }
        }

        public ICommand Load { get; }
        public ICommand Save { get; }
        public ICommand Sort { get; }

        private readonly SpecialDayStoragePool specialDays;

        /// <summary>
        /// Copies by round-tripping through a schedule: the source's tree is flattened and then
        /// rebuilt here.
        /// </summary>
        public void Assign(TariffPanelModel source)
        {
            Source = source.Source;
        }
        /// <summary>
        /// Compares the schedules built by Source on both sides, so each call flattens both trees.
        /// </summary>
        public bool Equals(TariffPanelModel other)
        {
            if (other == null)
                return false;
            if (Equals(other, this))
                return true;
            return Source.Equals(other.Source);
        }
    }
}
