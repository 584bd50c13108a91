/*
 * View models for a tariff schedule. The panel model wraps a schedule and builds one block view
 * model per schedule block. Each block view model keeps a page list in step with its block's
 * season collection: page 0 is always the special-year page, and season i sits at page i+1. Every
 * add, remove, replace, move or reset in the season collection is mirrored into the pages. After
 * each change, the start dates of the season pages are recomputed, and the flag that allows adding
 * a season is refreshed where seasons were added or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy {
	/// <summary>
    /// Модель представления схемы тарифов.
    /// </summary>
	public sealed class TariffPanelModel : LoadingViewModel, IAssignable<TariffPanelModel>, IEquatable<TariffPanelModel> {
		/// <summary>
		/// Инициализирует экземпляр <see cref="TariffPanelModel"/>
		/// </summary>
		/// <param name="sourceSchedule"><see cref="TariffScheduleModel"/>, в который помещен тариф</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="sourceSchedule"/> равен null.</exception>
        public TariffPanelModel(TariffScheduleModel sourceSchedule) {
			if(sourceSchedule == null) throw new ArgumentNullException("sourceSchedule");
			
			this.SourceSchedule = sourceSchedule;

            // The block view models are built once here, so later changes made through Assign
            // reach the schedule itself but not the Blocks array.
            var blocks = sourceSchedule.Blocks;
            int count = blocks.Length;
            this.Blocks = new TariffBlockViewModel[count];
            for(int i = 0; i < count; i++) {
                this.Blocks[i] = new TariffBlockViewModel(blocks[i]);
			}
		}

		/// <summary>
		/// Инициализирует экземпляр <see cref="TariffPanelModel"/>
		/// </summary>
		public TariffPanelModel() : this(new TariffScheduleModel()) { }

        /// <summary>
        /// Возвращает исходное расписание тарифов.
        /// </summary>
        public TariffScheduleModel SourceSchedule { get; private set; }

        /// <summary>
        /// Возвращает список модели представления блоков тарифов.
        /// </summary>
        public TariffBlockViewModel[] Blocks { get; private set; }

        /// <summary>
        /// Копирует значения источника.
        /// Если не указано, что необходимо подгрузить зависимости, то зависимости не будут скопированы.
        /// В последнем случае спомощью этого метода можно только обновить значения в форме,
        /// но не обновить на форме содержимое зависимостей.
        /// </summary>
        /// <param name="source">Исходная модель, откуда необходимо взять значения.</param>
        public void Assign(TariffPanelModel source) {
            this.SourceSchedule.Assign(source.SourceSchedule);
        }

        /// <summary>
        /// Возвращает true, если значения этого экземпляра равно значениям другому экземпляру; иначе - false.
        /// </summary>
        /// <param name="other">Другое значение, с которым необходимо провести сравнение.</param>
        /// <returns>True или false.</returns>
        public bool Equals(TariffPanelModel other) {
            // A null argument is never equal; otherwise the result comes from comparing the two
            // source schedules.
            if(other == null) return false; else if(Object.Equals(other, this)) return true;

            return this.SourceSchedule.Equals(other.SourceSchedule);
        }
        #region TariffBlockViewModel class
        /// <summary>
        /// Модель представления блока тарифов.
        /// </summary>
        public sealed class TariffBlockViewModel : BaseViewModel {
            public sealed class SpecialPage : Page {
                public SpecialPage(TariffBlockViewModel parent, SpecialYearModel context) : base(parent, context) { }

                public override PageKind Kind {
                    get { return PageKind.Special; }
                }
            }
            public sealed class SeasonPage : Page {
                public SeasonPage(TariffBlockViewModel parent, SeasonDaysModel context) : base(parent, context) { }

                /// <summary>
                /// Derives this season's start from the end of the season just before it. A
                /// season's own model stores only its end date.
                /// </summary>
                internal void RefreshDateStart() {
                    SeasonDaysModel target = (SeasonDaysModel)this.Context;

                    SeasonDaysModel previous = null;
                    // Among all seasons that compare lower than this one, keeps the highest, which
                    // is the immediate predecessor.
                    foreach(var i in Parent.SourceBlock.Seasons)
                        if(SeasonDaysModel.Compare(target, i) > 0)
                            if(previous == null)
                                previous = i;
                            else if(SeasonDaysModel.Compare(previous, i) < 0)
                                previous = i;

                    // With no predecessor, the season starts on 1 January.
                    if(previous == null) {
                        this.DayStart = 1;
                        this.MonthStart = 1;
                        return;
                    }
                    // Start is the day after the predecessor's end. For example, an end of 31
                    // March gives dNext 32, which exceeds the 31 days of March, so the start
                    // becomes 1 April. The fixed year 2000 is only used to look up month lengths.
                    int mNext = previous.MonthEnd;
                    int dNext = previous.DayEnd + 1;
                    int daysInCurrentMonth = DateTime.DaysInMonth(2000, mNext);
                    if(dNext > daysInCurrentMonth) {
                        dNext = 1;
                        mNext++;
                    }

                    this.DayStart = dNext;
                    this.MonthStart = mNext;
                }

                public override PageKind Kind {
                    get { return PageKind.Season; }
                }


                private int dayStart = 1;
                public int DayStart {
                    get { return this.dayStart; }
                    private set {
                        if(this.dayStart == value) return;
                        // Only negative values are rejected. The setter is private and fed only by
                        // RefreshDateStart.
                        if(value < 0) throw new ArgumentOutOfRangeException("value");

                        this.dayStart = value;
                        this.DoPropertyChanged("DayStart");
                    }
                }

                private int monthStart = 1;
                public int MonthStart {
                    get { return this.monthStart; }
                    private set {
                        if(this.monthStart == value) return;
                        if(value < 0) throw new ArgumentOutOfRangeException("value");

                        this.monthStart = value;
                        this.DoPropertyChanged("MonthStart");
                    }
                }
            }
            public abstract class Page : BaseViewModel<TariffBlockViewModel> {
                public enum PageKind {
                    Special = 0,
                    Season
                }

                public abstract PageKind Kind {
                    get;
                }

                /// <summary>
                /// Context holds the wrapped model, either the special year or a season. SortPages
                /// uses it to find a page again after its page object has been recreated.
                /// </summary>
                protected Page(TariffBlockViewModel parent, object context) : base(parent) {
                    if(context == null) throw new ArgumentNullException("context");

                    this.Context = context;
                }

                public object Context { get; private set; }
            }

            /// <summary>
            /// Инициализирует экземпляр <see cref="TariffBlockViewModel"/>
            /// </summary>
            /// <param name="sourceBlock">Исходный блок</param>
            /// <exception cref="System.ArgumentNullException"><paramref name="sourceBlock"/> равен null.</exception>
            public TariffBlockViewModel(TariffBlockModel sourceBlock) {
                if (sourceBlock == null) throw new ArgumentNullException("sourceBlock");

                this.SourceBlock = sourceBlock;
                this.pages = new ObservableCollection<Page>();

                // The field is set directly, so no change notification fires during construction.
                // The special page is added first and stays at index 0.
                var selectedPage = this.selectedPage = new SpecialPage(this, sourceBlock.SpecialYear);
                this.pages.Add(selectedPage);

                var seasons = sourceBlock.Seasons;
                // Walks pages from index 1 and casts each one to SeasonPage. This relies on index
                // 0 being the only non-season page.
                var updateSeasonsStartDate = new Action(() => {
                    for(int i = 1; i < this.pages.Count; i++)
                        ((SeasonPage)this.pages[i]).RefreshDateStart();
                });
                var isAllowAddSeasonRefresh = new Action(() => {
                    // A block allows at most 12 seasons. Adding is enabled only while fewer are
                    // present.
                    this.IsAllowAddSeason = seasons.Count < 12;
                    updateSeasonsStartDate();
                });
                // Rebuilds every season page from the collection and resets the selection to the
                // special page. It is used at construction and on Reset.
                var rebuildSeasons = new Action(() => {
                    this.pages.RemoveRange(1);
                    foreach(var i in seasons)
                        this.pages.Add(new SeasonPage(this, i));
                    isAllowAddSeasonRefresh();
                    this.SelectedPage = this.pages.First();
                });

                rebuildSeasons();

                ((INotifyCollectionChanged)sourceBlock.Seasons).CollectionChanged += delegate(object s, NotifyCollectionChangedEventArgs e) {
                    // Each season index i maps to page i+1, because page 0 is the special page.
                    // For example, a season added at index 2 is inserted at page 3.
                    switch(e.Action) {
                        default: break;

                        case NotifyCollectionChangedAction.Add: {
                                if(e.NewItems != null) {
                                    for(int i = 0; i < e.NewItems.Count; i++)
                                        this.pages.Insert(e.NewStartingIndex + i + 1, new SeasonPage(this, (SeasonDaysModel)e.NewItems[i]));

                                    // If the special page was selected, the selection moves to the
                                    // last page, which is the new season when it was appended.
                                    if(this.SelectedPage == this.pages.First())
                                        this.SelectedPage = this.pages.Last();

                                    isAllowAddSeasonRefresh();
                                    break;
                                }
                            } break;

                        case NotifyCollectionChangedAction.Remove: {
                                if(e.OldItems != null) {
                                    // Removes the same count of pages starting one past the old
                                    // season index.
                                    this.pages.RemoveRange(e.OldStartingIndex + 1, e.OldItems.Count);
                                    isAllowAddSeasonRefresh();
                                    break;
                                }
                            } break;

                        case NotifyCollectionChangedAction.Replace: {
                                if(e.NewItems != null) {
                                    for(int i = 0; i < e.NewItems.Count; i++) {
                                        int index = e.NewStartingIndex + i + 1;
                                        // The page at this position is replaced by a new object,
                                        // so the selection is moved onto the new page if the old
                                        // one was selected.
                                        var selected = this.pages[index] == this.SelectedPage;

                                        this.pages[index] = new SeasonPage(this, (SeasonDaysModel)e.NewItems[i]);

                                        if(selected)
                                            this.SelectedPage = this.pages[index];
                                    }

                                    updateSeasonsStartDate();
                                    break;
                                }
                            } break;

                        case NotifyCollectionChangedAction.Move: {
                                // Each moved season shifts its page by the same +1 offset. Start
                                // dates are then recomputed because the predecessors have changed.
                                if(e.NewItems != null && e.OldItems != null) {
                                    for(int i = 0; i < e.NewItems.Count; i++)
                                        ((ObservableCollection<Page>)this.pages).Move(e.OldStartingIndex + i + 1, e.NewStartingIndex + i + 1);

                                    updateSeasonsStartDate();
                                    break;
                                }
                            } break;

                        // A reset carries no item details, so all season pages are rebuilt and the
                        // selection goes back to the special page.
                        case NotifyCollectionChangedAction.Reset: {
                                rebuildSeasons();
                            } break;

                    }
                };
            }

            /// <summary>
            /// Возвращает исходный блок тарифов.
            /// </summary>
            public TariffBlockModel SourceBlock { get; private set; }

            #region Pages (IList<Page>)
            /// <summary>
            /// Возвращает список страниц с сезонами.
            /// </summary>
            private readonly IList<Page> pages;

            /// <summary>
            /// Возвращает список страниц.
            /// </summary>
            public IList<Page> Pages {
                get{ return this.pages; }
            }

            private Page selectedPage;
            public Page SelectedPage {
                get { return this.selectedPage; }
                set {
                    // Notifies only on an actual change, and the value is compared by reference.
                    if(this.selectedPage == value) return;

                    this.selectedPage = value;
                    this.DoPropertyChanged("SelectedPage");
                }
            }

            private bool isAllowAddSeason;
            public bool IsAllowAddSeason {
                get { return this.isAllowAddSeason; }
                set {
                    if(this.isAllowAddSeason == value) return;
                    this.isAllowAddSeason = value;
                    this.DoPropertyChanged("IsAllowAddSeason");
                }
            }
            #endregion

            /// <summary>
            /// Сортирует список сезонов в порядке возрастания и сохраняет выбранный сезон.
            /// </summary>
            public void SortPages() {
                // The selection is remembered before sorting. If sorting triggers a reset, the
                // pages are recreated and the selection jumps to the special page.
                var selected = this.SelectedPage;
                this.SourceBlock.SortSeasons();
                // Restores the selection by finding the page that wraps the same model as before,
                // since the page object itself may have been replaced.
                if(selected != null) this.SelectedPage = this.pages.FirstOrDefault(p => p.Context == selected.Context);
            }
        }
        #endregion
    }
}
