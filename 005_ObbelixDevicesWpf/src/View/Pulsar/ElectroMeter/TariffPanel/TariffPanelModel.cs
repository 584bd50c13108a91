/*
 * Presents a tariff schedule for editing. Each block of the schedule gets a view model whose Pages
 * list holds a special-year page at index 0, followed by one page per season in the same order as
 * the block's Seasons list. The block view model listens to that list's change notifications and
 * mirrors each add, remove, replace, move and reset onto Pages, using an offset of one. After each
 * such change it recomputes the start date shown on each season page from the end of the season
 * before it. Assign and Equals work through the wrapped schedule.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel
{
    public sealed class TariffPanelModel : LoadingViewModel, IAssignable<TariffPanelModel>, IEquatable<TariffPanelModel>
    {
        public TariffScheduleModel SourceSchedule { get; private set; }
        public TariffBlockViewModel[] Blocks { get; private set; }

        public TariffPanelModel(TariffScheduleModel sourceSchedule)
        {
            if (sourceSchedule == null)
                throw new ArgumentNullException("sourceSchedule");
            SourceSchedule = sourceSchedule;

            TariffBlockModel[] srcBlocks = sourceSchedule.Blocks;
            // Blocks[i] wraps srcBlocks[i], so the indices match the schedule.
            int length = srcBlocks.Length;
            Blocks = new TariffBlockViewModel[length];
            for (int i = 0; i < length; i++)
                Blocks[i] = new TariffBlockViewModel(srcBlocks[i]);
        }

        public TariffPanelModel() : this(new TariffScheduleModel())
        {

        }

        public void Assign(TariffPanelModel source)
        {
            // Only the wrapped schedule's contents are copied; Blocks keeps the view models built
            // in the constructor.
            SourceSchedule.Assign(source.SourceSchedule);
        }
        public bool Equals(TariffPanelModel other)
        {
            // Null is unequal, and the same instance returns true before the schedules are
            // compared.
            if (other == null) return false;
            else if (object.Equals(other, this)) return true;
            
            return SourceSchedule.Equals(other.SourceSchedule);
        }

        public sealed class TariffBlockViewModel : BaseViewModel
        {
            #region Fields

            private Page selectedPage;
            private readonly IList<Page> pages;
            private bool isAllowAddSeason;

            #endregion
            #region Properties

            public TariffBlockModel SourceBlock { get; private set; }
            public IList<Page> Pages { get { return pages; } } // неизменяемый
            public Page SelectedPage
            {
                get { return selectedPage; }
                set
                {
                    if (selectedPage == value) return;
                    selectedPage = value;
                    DoPropertyChanged("SelectedPage");
                }
            }
            public bool IsAllowAddSeason
            {
                get { return isAllowAddSeason; }
                set
                {
                    if (isAllowAddSeason == value) return;
                    isAllowAddSeason = value;
                    DoPropertyChanged("IsAllowAddSeason");
                }
            }

            #endregion

            public TariffBlockViewModel(TariffBlockModel sourceBlock)
            {
                if (sourceBlock == null)
                    throw new ArgumentNullException("sourceBlock");
                SourceBlock = sourceBlock;

                pages = new ObservableCollection<Page>();
                // The special page sits at index 0, so season k of the source block is page k + 1
                // throughout this class.
                selectedPage = new SpecialPage(this, sourceBlock.SpecialYear);
                pages.Add(selectedPage);
                IList<SeasonDaysModel> seasons = sourceBlock.Seasons;
                /// Update seasons StartDateTime
                Action updateSeasonsStartDate = () =>
                    {
                        // Start dates depend on the other seasons, so every season page is
                        // recomputed. The cast holds because only SeasonPage objects are added
                        // after index 0.
                        for (int i = 1; i < pages.Count; i++)
                        {
                            var pg = (SeasonPage)pages[i];
                            pg.RefreshDateStart();
                        }
                    };
                Action isAllowAddSeasonRefresh = () =>
                    {
                        // Adding stays allowed below twelve seasons: with 11 this is true, and
                        // with 12 it turns false.
                        IsAllowAddSeason = seasons.Count < 12;
                        updateSeasonsStartDate();
                    };
                /// Rebuild seasons pages
                Action rebuildSeasons = () =>
                    {
                        // Drops the season pages from index 1 on, keeping the special page, before
                        // one page per season is added again.
                        DataHelper.RemoveRange(pages, 1);
                        foreach (var i in seasons)
                        {
                            pages.Add(new SeasonPage(this, i));
                        }
                        isAllowAddSeasonRefresh();
                        // After a rebuild, the selection returns to the special page.
                        SelectedPage = pages.First();
                    };
                rebuildSeasons();

                // The cast throws if the block's Seasons list does not raise change notifications.
                INotifyCollectionChanged notify = (INotifyCollectionChanged)sourceBlock.Seasons;
                notify.CollectionChanged += (s, e) =>
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                if (e.NewItems == null) return;
                                // For example, a season added at index 2 of Seasons becomes page
                                // 3, behind the special page.
                                for (int i = 0; i < e.NewItems.Count; i++)
                                    pages.Insert(e.NewStartingIndex + i + 1, new SeasonPage(this, (SeasonDaysModel)e.NewItems[i]));
                                isAllowAddSeasonRefresh();
                                break;
                            case NotifyCollectionChangedAction.Remove:
                                if (e.OldItems == null) return;
                                // The season count changes here, so both the add flag and all
                                // start dates are refreshed. Replace and Move keep the count and
                                // only refresh dates.
                                DataHelper.RemoveRange(pages, e.OldStartingIndex + 1, e.OldItems.Count);
                                isAllowAddSeasonRefresh();
                                break;
                            case NotifyCollectionChangedAction.Replace:
                                if (e.NewItems == null) return;
                                for (int i = 0; i < e.NewItems.Count; i++)
                                {
                                    int target = e.NewStartingIndex + i + 1;
                                    // A new page object takes the old one's slot, so the selection
                                    // is carried over by hand if it pointed at the replaced page.
                                    bool selected = pages[target] == SelectedPage;
                                    pages[target] = new SeasonPage(this, (SeasonDaysModel)e.NewItems[i]);
                                    if (selected) SelectedPage = pages[target];
                                }
                                updateSeasonsStartDate();
                                break;
                            case NotifyCollectionChangedAction.Move:
                                if (e.NewItems == null || e.OldItems == null) return;
                                /// Не потокобезопасно!
                                for (int i = 0; i < e.NewItems.Count; i++)
                                {
                                    // Items are moved one at a time from the old slot to the new
                                    // one, with both indices shifted by one for the special page.
                                    var moved = pages[e.OldStartingIndex + i + 1];
                                    pages.RemoveAt(e.OldStartingIndex + i + 1);
                                    pages.Insert(e.NewStartingIndex + i + 1, moved);
                                }
                                updateSeasonsStartDate();
                                break;
                            case NotifyCollectionChangedAction.Reset:
                                // Reset carries no item list, so all season pages are built again
                                // from Seasons.
                                rebuildSeasons();
                                break;
                        }
                    };
            }

            public void SortPages()
            {
                // Sorting the source list may rebuild pages through the change handler, so the
                // selection is found again by the model object it wraps rather than by the page
                // reference.
                var selected = SelectedPage;
                SourceBlock.SortSeasons();
                // Context is compared by reference, so this finds the page wrapping the same
                // season or special-year object. If none matches, the selection becomes null.
                if (selected != null) SelectedPage = pages.FirstOrDefault(p => p.Context == selected.Context);
            }

            #region Types

            public abstract class Page : BaseViewModel<TariffBlockViewModel>
            {
                public enum PageKind { Special, Season }
                public object Context { get; private set; }

                public abstract PageKind Kind { get; }

                protected Page(TariffBlockViewModel parent, object context) : base(parent) 
                {
                    // Context is the wrapped model object and must not be null; SortPages matches
                    // pages by it.
                    if (context == null) throw new ArgumentNullException("context");
                    Context = context;
                }
            }
            public sealed class SpecialPage : Page
            {
                public override PageKind Kind { get { return PageKind.Special; } }

                public SpecialPage(TariffBlockViewModel parent, SpecialYearModel context) : base(parent, context)
                {

                }
            }
            public sealed class SeasonPage : Page
            {
                #region Fields

                /// <summary>
                /// Both fields default to 1, the start used when no season comes before this one.
                /// </summary>
                private int dayStart = 1;
                private int monthStart = 1;

                #endregion
                #region Properties

                public override PageKind Kind { get { return PageKind.Season; } }

                public int DayStart
                {
                    get { return dayStart; }
                    private set
                    {
                        if (dayStart == value) return;
                        // Negative values throw, but the value is not checked against the month's
                        // length here.
                        if (value < 0) throw new ArgumentOutOfRangeException("value");
                        dayStart = value;
                        DoPropertyChanged("DayStart");
                    }
                }
                public int MonthStart
                {
                    get { return monthStart; }
                    private set
                    {
                        if (monthStart == value) return;
                        if (value < 0) throw new ArgumentOutOfRangeException("value");
                        monthStart = value;
                        DoPropertyChanged("MonthStart");
                    }
                }
                #endregion

                public SeasonPage(TariffBlockViewModel parent, SeasonDaysModel context) : base(parent, context)
                {
                    
                }

                internal void RefreshDateStart()
                {
                    var thisCtx = (SeasonDaysModel)Context;
                    SeasonDaysModel last = null;
                    // Finds the latest season that SeasonDaysModel.Compare places before this one.
                    // Seasons comparing equal to or after this one are skipped, and among the rest
                    // the greatest wins.
                    foreach (var i in Parent.SourceBlock.Seasons)
                    {
                        if (SeasonDaysModel.Compare(thisCtx, i) <= 0) continue;
                        if (last == null)
                        {
                            last = i;
                            continue;
                        }
                        if (SeasonDaysModel.Compare(last, i) < 0) last = i;
                    }
                    if (last == null)
                    {
                        // With no earlier season, this one starts on 1 January.
                        DayStart = 1;
                        MonthStart = 1;
                    }
                    else
                    {
                        int m = last.MonthEnd;
                        int d = last.DayEnd + 1;
                        // The year 2000 is a leap year, so February counts 29 days. A season
                        // ending 29 February gives day 30, which rolls over to 1 March; one ending
                        // 15 April gives 16 April.
                        int daysInMonth = DateTime.DaysInMonth(2000, m);
                        if (d > daysInMonth)
                        {
                            d = 1;
                            m++;
                        }
                        DayStart = d;
                        MonthStart = m;
                    }
                }
            }
            #endregion
        }
    }
}
