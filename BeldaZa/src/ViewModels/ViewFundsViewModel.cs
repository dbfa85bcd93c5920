/*
 * Backs a funds view where the user picks either one account or a currency, plus a date filter.
 * Generate then loads the matching FundsView rows and a caption. The filter-mode and custom-date
 * setters call SetDateLimits, which recomputes the private dateFrom/dateTo range that Generate
 * actually uses. Account and currency lists are rebuilt from App.Operations.AccountCache on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlviMex;
using LorsaRix.MelveRio;

namespace BeldaZa.ViewModels
{
    class ViewFundsViewModel : ViewModelBase
    {
        public string StatisticsDescription
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool ActiveAccountsOnly
        {
            get { return Get(true); }
            set
            {
                if (Set(value))
                {
                    // These three are computed from the flag, so the view must be told to re-read
                    // them.
                    NotifyPropertyChanged(nameof(AccountList));
                    NotifyPropertyChanged(nameof(SelectedAccount));
                    NotifyPropertyChanged(nameof(CurrencyList));
                }
            }
        }

        /// <summary>
        /// Excludes special accounts, and also inactive ones while ActiveAccountsOnly is set,
        /// sorted by name.
        /// </summary>
        public List<AccountWithValue> AccountList => App.Operations.AccountCache.Where(x => !x.IsSpecial && (!ActiveAccountsOnly || x.IsActive)).OrderBy(x => x.Name).ToList();

        public Account SelectedAccount
        {
            // The Single call runs on every read, even after a value is set, so the cache must
            // hold exactly one default account or this getter throws; SelectedCurrency has the
            // same requirement.
            get { return Get<AccountWithValue>(App.Operations.AccountCache.Single(x => x.IsDefault)); }
            set { Set(value); }
        }

        /// <summary>
        /// Lists only the currencies of visible accounts, so hiding inactive accounts can drop a
        /// currency from the list.
        /// </summary>
        public List<string> CurrencyList => AccountList.Select(x => x.Currency).Distinct().OrderBy(x => x).ToList();

        public string SelectedCurrency
        {
            get { return Get(App.Operations.AccountCache.Single(x => x.IsDefault).Currency); }
            set { Set(value); }
        }

        public DateTime CustomDateFrom
        {
            get { return Get<DateTime>(DateTime.Today.AddMonths(-1)); }
            set
            {
                if (Set(value))
                    SetDateLimits();
            }
        }

        public DateTime CustomDateTo
        {
            get { return Get<DateTime>(DateTime.Today); }
            set
            {
                if (Set(value))
                    SetDateLimits();
            }
        }
        /// <summary>
        /// The range that Generate queries; it changes only in the constructor and in
        /// SetDateLimits.
        /// </summary>
        private DateTime dateFrom;
        private DateTime dateTo;
        private List<FundsView> _fundViewValues;
        public List<FundsView> FundViewValues
        {
            get => _fundViewValues;
            set
            {
                _fundViewValues = value;
                NotifyPropertyChanged(nameof(FundViewValues));
            }
        }

        public bool AccountStatistics
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public string CurrentCurrency => AccountStatistics ? SelectedAccount.Currency : SelectedCurrency;
        /// <summary>
        /// Falls back to 2 digits when no account is selected, or when no visible account's
        /// currency matches SelectedCurrency (compared ignoring case).
        /// </summary>
        public int CurrentDecimalDigits => AccountStatistics ? SelectedAccount?.Decimals ?? 2 : AccountList.FirstOrDefault(x => string.Equals(x.Currency,SelectedCurrency,StringComparison.OrdinalIgnoreCase))?.Decimals ?? 2;

        public ListFilterMode TransactionFilterMode
        {
            get { return Get(ListFilterMode.LastMonth); }
            set
            {
                if (Set(value))
                    SetDateLimits();
            }
        }
        public RelayCommand ApplyFilterCommand => Get(Generate);

        private readonly DateTime minDate;
        public ViewFundsViewModel()
        {
            DateTime today = DateTime.Today;
            dateFrom = today.AddMonths(-1);
            dateTo = today;
            // Read once, so the All filter keeps this lower bound for the life of the view model.
            minDate = App.Operations.GetOldestTransactionDate();
        }

        /// <summary>
        /// Every mode ends today. LastMonth and Last12Month start one day after the same date a
        /// month or a year back, so on the 15th LastMonth starts on the 16th of the previous month.
        /// </summary>
        private void SetDateLimits()
        {
            DateTime today = DateTime.Today;

            switch (TransactionFilterMode)
            {
                case ListFilterMode.All:
                    dateFrom = minDate;
                    dateTo = today;
                    break;
                case ListFilterMode.Last12Month:
                    dateFrom = today.AddYears(-1).AddDays(1);
                    dateTo = today;
                    break;
                case ListFilterMode.ThisYear:
                    dateFrom = new DateTime(today.Year, 1, 1);
                    dateTo = today;
                    break;
                case ListFilterMode.LastMonth:
                    dateFrom = today.AddMonths(-1).AddDays(1);
                    dateTo = today;
                    break;
                case ListFilterMode.ThisMonth:
                    dateFrom = new DateTime(today.Year, today.Month, 1);
                    dateTo = today;
                    break;
                // Custom copies the user's dates without checking their order; Generate rejects a
                // reversed range.
                case ListFilterMode.Custom:
                    dateFrom = CustomDateFrom;
                    dateTo = CustomDateTo;
                    break;
                default:
                    throw new NotImplementedException(string.Format("{0} not implemented", TransactionFilterMode));
            }
        }

        private void Generate()
        {
            // A reversed range shows an error and leaves FundViewValues as it was.
            if (dateFrom > dateTo)
            {
                Alerts.Error("Invalid custom interval");
            }
            else if (AccountStatistics)
            {
                // Account mode passes the account id and no currency, while currency mode passes
                // no id, so each query sets exactly one filter.
                FundViewValues = App.Operations.GetFundsViewList(SelectedAccount.Id, null, dateFrom, dateTo);
                StatisticsDescription = SelectedAccount.Name + ": " + dateFrom.ToLongDateString() + " - " + dateTo.ToLongDateString();
            }
            else
            {
                FundViewValues = App.Operations.GetFundsViewList(null, SelectedCurrency, dateFrom, dateTo);
                StatisticsDescription = SelectedCurrency + ": " + dateFrom.ToLongDateString() + " - " + dateTo.ToLongDateString();
            }
        }
    }
}
