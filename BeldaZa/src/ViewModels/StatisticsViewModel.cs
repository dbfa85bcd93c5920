/*
 * Loads per-item income and expense statistics for a date range, either for one account or for all
 * accounts in one currency, and derives grouped lists from them for display. Changing the filter
 * mode or custom dates recomputes the private dateFrom and dateTo through SetDateLimits.
 * ApplyFilterCommand runs Generate, which checks the range, fills ItemStatistics from
 * App.Operations and then raises change notices for the derived lists. Those lists are recomputed
 * from ItemStatistics on every read and stay null until Generate has succeeded once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRix.MelveRio;
using AlviMex;

namespace BeldaZa.ViewModels
{
    internal class StatisticsViewModel : ViewModelBase
    {
        /// <summary>
        /// Upper bound on slices in CategoryItemStatistics; above this count the smallest items are
        /// folded into a single slice.
        /// </summary>
        private const int MaxPieChartEntries = 10;

        /// <summary>
        /// Effective range passed to GetStatistics, written only by the constructor and
        /// SetDateLimits and read by Generate.
        /// </summary>
        private DateTime dateFrom;
        private DateTime dateTo;
        /// <summary>
        /// Read once in the constructor and never refreshed; it is the start of the All mode range.
        /// </summary>
        private readonly DateTime minDate;
        /// <summary>
        /// Plain backing field, so the setter raises its notice even when the same list is assigned
        /// again.
        /// </summary>
        private List<StatisticsView> _itemStatistics;

        public string StatisticsDescription { get => Get(""); set => Set(value); }

        public bool ActiveAccountsOnly
        {
            get => Get(true); set
            {
                // Only the notices are raised; the current selections are kept even if the new
                // filter would hide them.
                if (Set(value))
                {
                    NotifyPropertyChanged(nameof(AccountList));
                    NotifyPropertyChanged(nameof(SelectedAccount));
                    NotifyPropertyChanged(nameof(CurrencyList));
                    NotifyPropertyChanged(nameof(SelectedCurrency));
                }
            }
        }

        /// <summary>
        /// Skips special accounts and, when ActiveAccountsOnly is set, inactive ones; a new
        /// name-sorted list is built on each read.
        /// </summary>
        public List<AccountWithValue> AccountList => App.Operations.AccountCache.Where(x => !x.IsSpecial && (!ActiveAccountsOnly || x.IsActive)).OrderBy(x => x.Name).ToList();

        /// <summary>
        /// Starts as the single account flagged IsDefault; Single throws if the cache holds none or
        /// more than one.
        /// </summary>
        public Account SelectedAccount { get => Get(App.Operations.AccountCache.Single(x => x.IsDefault)); set => Set(value); }

        /// <summary>
        /// Uses the same account filter as AccountList; Distinct compares currency codes
        /// case-sensitively, unlike the lookup in CurrentDecimalDigits.
        /// </summary>
        public List<string> CurrencyList => App.Operations.AccountCache.Where(x => !x.IsSpecial && (!ActiveAccountsOnly || x.IsActive)).Select(x => x.Currency).Distinct().OrderBy(x => x).ToList();

        public string SelectedCurrency { get => Get(App.Operations.AccountCache.Single(x => x.IsDefault).Currency); set => Set(value); }


        /// <summary>
        /// A change recomputes the limits in every mode, but outside Custom the mode's own range
        /// overwrites these values.
        /// </summary>
        public DateTime CustomDateFrom
        {
            get => Get(DateTime.Today.AddMonths(-1));
            set
            {
                if (Set(value))
                    SetDateLimits();
            }
        }

        public DateTime CustomDateTo
        {
            get => Get(DateTime.Today);
            set
            {
                if (Set(value))
                    SetDateLimits();
            }
        }


        public List<StatisticsView> ItemStatistics
        {
            get => _itemStatistics;
            set
            {
                _itemStatistics = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The class shown for a category is taken from its first item, so items of one category
        /// with different classes report only the first.
        /// </summary>
        public List<StatisticsView> CategoryStatistics => ItemStatistics?.GroupBy(x => x.Category).Select(g => new StatisticsView
        {
            Category = g.Key,
            Class = (from e in ItemStatistics where string.Equals(e.Category, g.Key) select e.Class).First(),
            FromValue = g.Sum(e => e.FromValue),
            ToValue = g.Sum(e => e.ToValue),
        }).OrderBy(x => x.Category).ToList();

        public List<StatisticsView> ClassStatistics => ItemStatistics?.GroupBy(x => x.Class).Select(g => new StatisticsView
        {
            Class = g.Key,
            FromValue = g.Sum(e => e.FromValue),
            ToValue = g.Sum(e => e.ToValue),
        }).OrderBy(x => x.Class).ToList();

        public bool AccountStatistics { get => Get(false); set => Set(value); }

        /// <summary>
        /// In currency mode the decimals come from the first listed account whose currency matches
        /// ignoring case; if none matches or Decimals is null the result is 2.
        /// </summary>
        public int CurrentDecimalDigits => (AccountStatistics ? SelectedAccount?.Decimals : AccountList.FirstOrDefault(x => string.Equals(x.Currency, SelectedCurrency, StringComparison.OrdinalIgnoreCase))?.Decimals)
            ?? 2;


        /// <summary>
        /// The default of LastMonth matches the range the constructor sets.
        /// </summary>
        public ListFilterMode TransactionFilterMode
        {
            get => Get(ListFilterMode.LastMonth);
            set
            {
                if (Set(value))
                    SetDateLimits();
            }
        }

        public RelayCommand ApplyFilterCommand => Get(Generate);



        #region Cat

        /// <summary>
        /// Categories are sorted by their cache key, which becomes the display name, with the
        /// entry's Id as the value.
        /// </summary>
        public List<NameId<long>> CategoryList => App.Operations.CategoryCache.OrderBy(x => x.Key).Select(x => new NameId<long>(x.Key, x.Value.Id)).ToList();

        public NameId<long> SelectedCategory
        {
            // First throws when the category cache is empty.
            get => Get(CategoryList.First());
            set
            {
                if (Set(value))
                    NotifyPropertyChanged(nameof(CategoryItemStatistics));
            }
        }


        // Top 9 items + others
        public List<StatisticsView> CategoryItemStatistics
        {
            get
            {
                // Items match on category name and are ranked by FromValue plus ToValue, so the
                // folded tail holds the smallest combined totals.
                var items = ItemStatistics?.Where(x => x.Category == SelectedCategory.Name)
                    .OrderByDescending(x => x.FromValue + x.ToValue).ToList();

                // When a category has more than 10 items, the pie shows the 9 largest plus one "*"
                // slice holding the rest, so at most 10 slices appear. The "*" slice sums both
                // FromValue and ToValue of the folded items. With 14 items, items 10 to 14 are
                // summed into "*".
                return items?.Count > MaxPieChartEntries
                    ? items.Take(MaxPieChartEntries - 1)
                        .Union(new[]
                        {
                            new StatisticsView { Item = "*", FromValue = items.Skip(MaxPieChartEntries - 1).Sum(x => x.FromValue), ToValue = items.Skip(MaxPieChartEntries - 1).Sum(x => x.ToValue) },
                        })
                        .ToList()
                    : items;
            }
        }

        #endregion


        #region Clas

        public List<NameId<long>> ClassList => App.Operations.ClassCache.OrderBy(x => x.Key).Select(x => new NameId<long>(x.Key, x.Value)).ToList();

        public NameId<long> SelectedClass
        {
            get => Get(ClassList.First());
            set
            {
                if (Set(value))
                    NotifyPropertyChanged(nameof(ClassCategoryStatistics));
            }
        }


        /// <summary>
        /// Per-category totals inside the selected class, largest combined total first; unlike the
        /// category pie, no cap or folding is applied.
        /// </summary>
        public List<StatisticsView> ClassCategoryStatistics => ItemStatistics?.Where(x => x.Class == SelectedClass.Name)
            .GroupBy(x => x.Category)
            .Select(g => new StatisticsView
            {
                Category = g.Key,
                FromValue = g.Sum(e => e.FromValue),
                ToValue = g.Sum(e => e.ToValue),
            })
            .OrderByDescending(x => x.FromValue + x.ToValue).ToList();

        #endregion

        /// <summary>
        /// The database description is fetched again on each read of this property.
        /// </summary>
        public List<InfoStruct> Info => App.Operations.GetDbDescription().Select(x => new InfoStruct(x.Key, x.Value)).ToList();


        #region info struct

        /// <summary>
        /// Read-only name and value pair used to list the entries of Info.
        /// </summary>
        public class InfoStruct
        {
            public string Property { get; }

            public object Value { get; }

            public InfoStruct(string p, object v)
            {
                Property = p;
                Value = v;
            }
        }

        #endregion
        public StatisticsViewModel()
        {
            var now = DateTime.Today;
            // These match the default LastMonth mode of SetDateLimits. SetDateLimits runs only when
            // a filter property changes, so until then these values are used.
            dateFrom = now.AddMonths(-1).AddDays(1);
            dateTo = now;
            // An App.Operations query, run once per instance.
            minDate = App.Operations.GetOldestTransactionDate();
        }

        /// <summary>
        /// Rolling modes end today and start the day after the same date one month or one year
        /// back. For example, when today is the 15th, LastMonth runs from the 16th of the previous
        /// month to the 15th.
        /// </summary>
        private void SetDateLimits()
        {
            var now = DateTime.Today;

            switch (TransactionFilterMode)
            {
                case ListFilterMode.All:
                    dateFrom = minDate;
                    dateTo = now;
                    break;
                case ListFilterMode.Last12Month:
                    dateFrom = now.AddYears(-1).AddDays(1);
                    dateTo = now;
                    break;
                case ListFilterMode.ThisYear:
                    dateFrom = new DateTime(now.Year, 1, 1);
                    dateTo = now;
                    break;
                case ListFilterMode.LastMonth:
                    dateFrom = now.AddMonths(-1).AddDays(1);
                    dateTo = now;
                    break;
                case ListFilterMode.ThisMonth:
                    dateFrom = new DateTime(now.Year, now.Month, 1);
                    dateTo = now;
                    break;
                case ListFilterMode.Custom:
                    // Custom dates are copied without checking their order; Generate rejects an
                    // inverted range.
                    dateFrom = CustomDateFrom;
                    dateTo = CustomDateTo;
                    break;
                default:
                    // A mode without a case here throws instead of leaving the previous range in
                    // place.
                    throw new NotImplementedException($"{TransactionFilterMode} not implemented");
            }
        }

        private void Generate()
        {
            // An inverted range shows an error and returns before loading, so the previous
            // statistics and description stay on screen.
            if (dateFrom > dateTo)
            {
                Alerts.Error("Invalid custom interval");
                return;
            }

            if (AccountStatistics)
            {
                // Account mode passes the account Id and no currency; currency mode below passes
                // the reverse.
                ItemStatistics = App.Operations.GetStatistics(SelectedAccount.Id, null, dateFrom, dateTo);
                StatisticsDescription = SelectedAccount.Name + ": " + dateFrom.ToLongDateString() + " - " + dateTo.ToLongDateString();
            }
            else
            {
                ItemStatistics = App.Operations.GetStatistics(null, SelectedCurrency, dateFrom, dateTo);
                StatisticsDescription = SelectedCurrency + ": " + dateFrom.ToLongDateString() + " - " + dateTo.ToLongDateString();
            }
            // The derived lists are computed properties with no notices of their own, so they are
            // announced here once the new ItemStatistics is in place. CurrentDecimalDigits is
            // included because the mode or the selection may have changed since the last run.
            NotifyPropertyChanged(nameof(ClassStatistics));
            NotifyPropertyChanged(nameof(CategoryStatistics));
            NotifyPropertyChanged(nameof(ClassCategoryStatistics));
            NotifyPropertyChanged(nameof(CategoryItemStatistics));
            NotifyPropertyChanged(nameof(CurrentDecimalDigits));
        }

    }
}
