/*
 * Backs a transaction list view. It builds a TransactionFilter from the chosen filter mode, the
 * year count, the quick text or a custom filter, runs it through App.Operations.TransactionList,
 * and wraps the result in a Syncfusion GridVirtualizingCollectionView for the grid. Filter changes
 * and the Triggers events raised after data changes all lead to FillTransactionList, which swaps
 * in a new grid source. The current selection feeds three commands that total, edit or delete the
 * chosen rows. During bulk edits and deletes the _massOpInProgress flag makes FillTransactionList
 * do nothing, so the list is rebuilt once at the end.
 */
using LorsaRix.MelveRio;
using BeldaZa.Dialogs;
using AlviMex;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace BeldaZa.ViewModels
{
    class ListTransactionViewModel : ViewModelBase
    {
        /// <summary>
        /// Rebuilt on every read from AccountCache. Special accounts are always left out, inactive
        /// accounts appear only when ShowAllAccounts is on, and the result is sorted by name.
        /// </summary>
        public List<AccountWithValue> AccountList => (from x in App.Operations.AccountCache where x.IsSpecial == false && (ShowAllAccounts || x.IsActive) orderby x.Name select x).ToList();

        public bool ShowAllAccounts
        {
            get { return Get(false); }
            // Raising AccountList here makes the view read the list again with the new filter, but
            // only when Set reports a change.
            set { if (Set(value)) NotifyPropertyChanged(nameof(AccountList)); }
        }

        /// <summary>
        /// A new list is built on each read, ordered by cache key, and pairs each key with the Id
        /// of its cached entry.
        /// </summary>
        public List<NameId<long>> SubjectList => (from x in App.Operations.ItemCache orderby x.Key select new NameId<long>(x.Key, x.Value.Id)).ToList();

        public List<NameId<long>> CategoryList => (from x in App.Operations.CategoryCache orderby x.Key select new NameId<long>(x.Key, x.Value.Id)).ToList();

        /// <summary>
        /// Unlike the item and category lists, the ClassCache value is itself the id.
        /// </summary>
        public List<NameId<long>> ClassList => (from x in App.Operations.ClassCache orderby x.Key select new NameId<long>(x.Key, x.Value)).ToList();

        /// <summary>
        /// The filter in effect for the grid. FillTransactionList replaces it on every refresh, and
        /// the constructor sets its first range to the last month, matching the default LastMonth
        /// mode.
        /// </summary>
        private TransactionFilter TransactionFilter { get; set; } = new TransactionFilter();

        /// <summary>
        /// Built with App.Operations, unlike the other filters, and edited by the view. In Custom
        /// mode this same instance becomes the active filter, so later edits to it are seen on the
        /// next refresh.
        /// </summary>
        public TransactionFilter CustomTransactionFilter { get;  set; } = new TransactionFilter(App.Operations);

        private GridVirtualizingCollectionView _gridVirtualizingItemsSource;
        public GridVirtualizingCollectionView GridVirtualizingItemsSource
        {
            get
            {
                // Created lazily on the first read, using the filter the constructor set up.
                if (_gridVirtualizingItemsSource == null)
                {
                    _gridVirtualizingItemsSource = new GridVirtualizingCollectionView(App.Operations.TransactionList(TransactionFilter));
                }

                return _gridVirtualizingItemsSource;
            }
            set
            {
                // The previous view is disposed before it is replaced, so each refresh releases
                // the old source.
                _gridVirtualizingItemsSource?.Dispose();
                _gridVirtualizingItemsSource = value;
                NotifyPropertyChanged(nameof(GridVirtualizingItemsSource));
            }
        }

        public string TransactionListQuickFilter
        {
            get { return Get(""); }
            // In Custom mode the quick text is ignored, so changing it does not trigger a refresh.
            set { if (Set(value) && TransactionFilterMode != ListFilterMode.Custom) FillTransactionList(); }
        }

        /// <summary>
        /// Clearing goes through the setter, which refreshes the list when the text actually
        /// changed.
        /// </summary>
        public RelayCommand ClearTransactionListQuickFilterCommand => Get(() => TransactionListQuickFilter = "");

        public ListFilterMode TransactionFilterMode
        {
            get { return Get(ListFilterMode.LastMonth); }
            set { if (Set(value)) FillTransactionList(); }
        }

        public int YearsBackFilter
        {
            get { return Get(3); }
            // The year count only matters in LastNYears mode. With the default 3, the range starts
            // at today minus three years.
            set { if (Set(value) && TransactionFilterMode == ListFilterMode.LastNYears) FillTransactionList(); }
        }

        /// <summary>
        /// Re-runs the fill, which in Custom mode picks up the current state of
        /// CustomTransactionFilter.
        /// </summary>
        public RelayCommand ApplyCustomTransactionListFilterCommand => Get(FillTransactionList);

        public ObservableCollection<object> SelectedTransactions
        {
            get { return Get<ObservableCollection<object>>(); }
            // The sum, edit and delete commands are passed here so their can-execute state is
            // raised again when the selection changes.
            set { Set(value, EditTransactionsCommand, DeleteTransactionsCommand, SumTransactionsCommand); }
        }

        /// <summary>
        /// All three commands can execute only while at least one row is selected; a null selection
        /// counts as none.
        /// </summary>
        public RelayCommand SumTransactionsCommand => Get(SumTransactions, () => SelectedTransactions?.Count > 0);

        public RelayCommand EditTransactionsCommand => Get(EditTransactions, () => SelectedTransactions?.Count > 0);

        public RelayCommand DeleteTransactionsCommand => Get(DeleteTransactions, () => SelectedTransactions?.Count > 0);

        /// <summary>
        /// Set only around bulk edits and deletes, and reset in finally blocks.
        /// </summary>
        bool _massOpInProgress;


        public ListTransactionViewModel()
        {
            // Transaction, item, category and class changes each rebuild the grid, and the last
            // three also refresh their picker list. Account changes only refresh AccountList.
            Triggers.TransactionChangedEvent += a => FillTransactionList();
            Triggers.ItemChangedEvent += a =>
                                         {
                                             NotifyPropertyChanged(nameof(SubjectList));
                                             FillTransactionList();
                                         };
            Triggers.CategoryChangedEvent += a =>
                                             {
                                                 NotifyPropertyChanged(nameof(CategoryList));
                                                 FillTransactionList();
                                             };
            Triggers.ClassChangedEvent += a =>
                                          {
                                              NotifyPropertyChanged(nameof(ClassList));
                                              FillTransactionList();
                                          };
            Triggers.AccountChangedEvent += a =>
                                            {
                                                NotifyPropertyChanged(nameof(AccountList));
                                            };

            // The initial range is set on the private filter before any fill, so the lazy grid
            // getter shows the same last-month range the default mode would build.
            DateTime today = DateTime.Today;
            TransactionFilter.DateFrom = today.AddMonths(-1);
            TransactionFilter.DateTo = today;
        }

        void FillTransactionList()
        {
            // While a bulk operation runs this call does nothing. The bulk paths call it
            // themselves afterwards.
            if (!_massOpInProgress)
            {
                DateTime today = DateTime.Today;

                // Every non-custom mode builds a fresh filter ending today.
                switch (TransactionFilterMode)
                {
                    case ListFilterMode.All:
                        // All turns date filtering off entirely instead of setting a range.
                        TransactionFilter = new TransactionFilter {UseDate = false};
                        break;

                    case ListFilterMode.LastNYears:
                        TransactionFilter = new TransactionFilter
                                            {
                                                DateTo = today,
                                                DateFrom = today.AddYears(-YearsBackFilter)
                                            };
                        break;

                    // Same result as LastNYears with a count of 1.
                    case ListFilterMode.Last12Month:
                        TransactionFilter = new TransactionFilter
                                            {
                                                DateTo = today,
                                                DateFrom = today.AddYears(-1)
                                            };
                        break;

                    case ListFilterMode.ThisYear:
                        TransactionFilter = new TransactionFilter
                                            {
                                                DateTo = today,
                                                DateFrom = new DateTime(today.Year, 1, 1)
                                            };
                        break;

                    case ListFilterMode.LastMonth:
                        TransactionFilter = new TransactionFilter
                                            {
                                                DateTo = today,
                                                DateFrom = today.AddMonths(-1)
                                            };
                        break;

                    // On the first day of a month, From and To are the same day.
                    case ListFilterMode.ThisMonth:
                        TransactionFilter = new TransactionFilter
                                            {
                                                DateTo = today,
                                                DateFrom = new DateTime(today.Year, today.Month, 1)
                                            };
                        break;

                    // The custom filter is assigned by reference, not copied.
                    case ListFilterMode.Custom:
                        TransactionFilter = CustomTransactionFilter;
                        break;

                    default:
                        // Any enum value without a case here throws.
                        throw new NotImplementedException($"{TransactionFilterMode} not implemented");
                }

                // The quick text applies only to the built-in modes. Because their filters are
                // freshly built, no text from an earlier refresh is left behind.
                if (TransactionFilterMode != ListFilterMode.Custom && !string.IsNullOrEmpty(TransactionListQuickFilter))
                {
                    TransactionFilter.UseNameOrComment = true;
                    TransactionFilter.NameOrComment    = TransactionListQuickFilter;
                }

                // Assigning through the property disposes the old view and notifies the grid.
                GridVirtualizingItemsSource = new GridVirtualizingCollectionView(App.Operations.TransactionList(TransactionFilter));
            }
        }

        void SumTransactions()
        {
            // A snapshot of the selection, so later changes to the selection do not affect the
            // loop.
            List<object> list = SelectedTransactions?.ToList();

            if (list == null || list.Count == 0)
            {
                Alerts.Warning("Nothing selected");
                return;
            }

            // Single throws unless exactly one account is marked special.
            string specialAccount = (from x in App.Operations.AccountCache where x.IsSpecial select x.Name).Single();
            int count = 0;
            Dictionary<string, decimal> fromDictionary = new Dictionary<string, decimal>();
            Dictionary<string, decimal> toDictionary = new Dictionary<string, decimal>();
            // Each selected item is cast to TransactionView, so any other item type throws here.
            // Sums are kept per account name, separately for the From and To sides. For example,
            // two rows from Cash worth 10 and 5 give Cash 15 under From.
            foreach (TransactionView tw in list)
            {
                count++;
                // Legs that touch the special account are left out of both totals.
                if (!string.Equals(tw.FromAccount, specialAccount))
                {
                    if (fromDictionary.ContainsKey(tw.FromAccount))
                    {
                        fromDictionary[tw.FromAccount] += tw.FromValue;
                    }
                    else
                    {
                        fromDictionary[tw.FromAccount] = tw.FromValue;
                    }
                }
                if (!string.Equals(tw.ToAccount, specialAccount))
                {
                    if (toDictionary.ContainsKey(tw.ToAccount))
                    {
                        toDictionary[tw.ToAccount] += tw.ToValue;
                    }
                    else
                    {
                        toDictionary[tw.ToAccount] = tw.ToValue;
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{count} transactions selected");

            if (fromDictionary.Any())
            {
                sb.AppendLine();
                sb.AppendLine("From total:");

                foreach (var kvp in fromDictionary)
                {
                    // The account is looked up by name to get its decimals and currency, and
                    // Single requires exactly one account with that name. With Decimals 2 the
                    // format is "F2", so 15 prints as 15.00.
                    AccountWithValue account = (from x in App.Operations.AccountCache where string.Equals(x.Name, kvp.Key) select x).Single();
                    sb.AppendLine($"   {kvp.Key}: {kvp.Value.ToString("F" + account.Decimals.ToString())} {account.Currency}");
                }
            }

            if (toDictionary.Any())
            {
                sb.AppendLine();
                sb.AppendLine("To total:");

                foreach (var kvp in toDictionary)
                {
                    AccountWithValue account = (from x in App.Operations.AccountCache where string.Equals(x.Name, kvp.Key) select x).Single();
                    sb.AppendLine($"   {kvp.Key}: {kvp.Value.ToString("F" + account.Decimals.ToString())} {account.Currency}");
                }
            }
            Alerts.Info(sb.ToString());
        }

        void EditTransactions()
        {
            List<object> list = SelectedTransactions?.ToList();

            // An empty or null selection returns at once, and the selection is not cleared.
            switch (list?.Count ?? 0)
            {
                case 0:
                    return;
                case 1:
                {
                    // For a single row the dialog starts with the row's values, and only the
                    // fields that changed are written back. Comments are compared
                    // culture-sensitively.
                    TransactionView tw = list[0] as TransactionView;

                    if (tw == null)
                    {
                        Alerts.Debug("TransactionView expected in SelectedTransactions");
                        return;
                    }

                    EditTransaction dialog = new EditTransaction
                    {
                        Date    = tw.Date,
                        Comment = tw.Comment
                    };

                    if (dialog.ShowDialog() != true)
                    {
                        return;
                    }

                    if (!string.Equals(dialog.Comment, tw.Comment, StringComparison.CurrentCulture))
                    {
                        App.Operations.UpdateTransactionComment(tw.TransactionID, dialog.Comment);
                    }

                    if (dialog.Date != tw.Date)
                    {
                        App.Operations.RedateTransaction(tw.TransactionID, dialog.Date);
                    }

                    // Unlike the multi-row path, this branch does not call FillTransactionList
                    // itself.
                    break;
                }
                default:
                {
                    // In the multi-row dialog, a null Comment or an empty Date means that field is
                    // left unchanged. A value that is set is applied to every selected row.
                    EditMultipleTransactions dialog = new EditMultipleTransactions();

                    if (dialog.ShowDialog() != true)
                    {
                        return;
                    }

                    // The flag is cleared even when an operation throws inside the loop, so later
                    // refreshes are not skipped.
                    _massOpInProgress = true;
                    try
                    {
                        foreach (TransactionView tw in list)
                        {
                            if (dialog.Comment != null)
                            {
                                App.Operations.UpdateTransactionComment(tw.TransactionID, dialog.Comment);
                            }

                            if (dialog.Date.HasValue)
                            {
                                App.Operations.RedateTransaction(tw.TransactionID, dialog.Date.Value);
                            }
                        }
                    }
                    finally
                    {
                        _massOpInProgress = false;
                    }
                    // A single rebuild after all rows have been updated.
                    FillTransactionList();
                    break;
                }
            }

            // Reached only after an edit has been applied; the early returns keep the selection.
            SelectedTransactions?.Clear();
        }

        void DeleteTransactions()
        {
            List<object> list = SelectedTransactions?.ToList();
            // c is 0 for both a null selection and an empty one.
            int          c    = list?.Count ?? 0;

            switch (c)
            {
                case 0:
                    break;
                default:
                    // The main view model is needed to adjust the running status after each
                    // delete.
                    MainViewModel vm = App.MainViewModel;

                    if (vm == null)
                    {
                        Alerts.Error("Error processing rows");
                    }
                    else
                    {
                        if (c == 1)
                        {
                            TransactionView tw = list[0] as TransactionView;

                            if (tw == null)
                            {
                                Alerts.Debug("TransactionView expected in SelectedTransactions");
                                return;
                            }

                            if (!Alerts.Ask($"Do you want to delete '{tw.Name}' from {tw.Date:d}?"))
                            {
                                return;
                            }

                            try
                            {
                                App.Operations.DeleteTransaction(tw.TransactionID);
                                // The row's values are passed negated to back the deleted amounts
                                // out. For example, FromValue 20 is passed as -20. If
                                // DeleteTransaction throws, this call is skipped and the error is
                                // shown.
                                vm.RefreshCurrentStatus(tw.Date, tw.FromAccount, -tw.FromValue, tw.ToAccount, -tw.ToValue);
                            }
                            catch (Exception e)
                            {
                                Alerts.Error(e);
                            }
                        }
                        else
                        {
                            if (!Alerts.Ask($"Do you want to delete {c} transactions?"))
                            {
                                return;
                            }

                            _massOpInProgress = true;
                            try
                            {
                                // There is no catch here. An exception stops the loop, the finally
                                // block still clears the flag, and the rebuild and selection clear
                                // below are skipped.
                                foreach (TransactionView tw in list)
                                {
                                    App.Operations.DeleteTransaction(tw.TransactionID);
                                    vm.RefreshCurrentStatus(tw.Date, tw.FromAccount, -tw.FromValue, tw.ToAccount, -tw.ToValue);
                                }
                            }
                            finally
                            {
                                _massOpInProgress = false;
                            }
                            // A single rebuild after all deletions.
                            FillTransactionList();
                        }

                        // Reached after either delete path completes; a declined confirmation
                        // returns before this.
                        SelectedTransactions?.Clear();
                    }

                    break;
            }
        }
    }
}
