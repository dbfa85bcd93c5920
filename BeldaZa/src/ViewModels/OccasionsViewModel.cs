/*
 * Lets the user tick transactions in a filtered, virtualized source grid, attach them to a named
 * occasion and see per-currency sums plus one grand total converted into a chosen currency. Filter
 * edits and external change events rebuild the source grid. AddSelectedTransaction moves ticked
 * rows into SelectedTransactions, stores the pairs and then runs CalculateTotalsAsync, which
 * fetches exchange rates per transaction date. LoadedOccasion gates the add, remove, rename and
 * delete commands. _areRatesOk records whether the last async total succeeded, and the synchronous
 * CalculateGrandTotal runs only while it is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorsaRix.MelveRio;
using LorsaRix.JalreZoWpfLib;
using BeldaZa.Helper;
using AlviMex;
using Syncfusion.UI.Xaml.Grid;

namespace BeldaZa.ViewModels
{
    internal class OccasionsViewModel : ViewModelBase
    {
        /// <summary>
        /// CalculateGrandTotal calls this instance's synchronous Convert without fetching first, so
        /// it relies on dates that CalculateTotalsAsync fetched earlier through this same fetcher.
        /// </summary>
        readonly ExchangeRatesFetcher _exchangeRatesFetcher = new ExchangeRatesFetcher(App.ExchangeRatesCacheFile) { TryVicinity = 10 };
        /// <summary>
        /// Set to false when any fetch or conversion in CalculateTotalsAsync throws; while false, a
        /// currency change leaves the grand total at 0 until the next async recalculation.
        /// </summary>
        bool _areRatesOk = true;

        //------------------------------------------------------
        //
        //  Public Properties
        //
        //------------------------------------------------------

        #region Public Properties

        #region Source grid

        //-----------------------------
        //  Config
        //-----------------------------

        #region Config

        private GridVirtualizingCollectionView _gridVirtualizingItemsSource;

        #region Commands

        /// <summary>
        /// All three commands share one helper: true ticks every row in the source view, false
        /// clears every row, and null flips each row's current state.
        /// </summary>
        public RelayCommand SourceCheckAllCommand => Get(() => CheckSourceGridCheckboxes(true));
        public RelayCommand SourceUncheckAllCommand => Get(() => CheckSourceGridCheckboxes(false));
        public RelayCommand SourceInvertCheckAllCommand => Get(() => CheckSourceGridCheckboxes(null));

        #endregion

        #region Account list

        /// <summary>
        /// Rebuilt from the account cache on every read, keeping only active accounts; the
        /// constructor raises its change notification on AccountChangedEvent.
        /// </summary>
        public List<AccountWithValue> AccountList => App.Operations.AccountCache.Where(x => x.IsActive).ToList();

        #endregion

        #endregion Config

        #region Transaction list

        public GridVirtualizingCollectionView GridVirtualizingItemsSource
        {
            get
            {
                // Built lazily from the current filter on first read; FillTransactionList later
                // replaces it through the setter.
                if (_gridVirtualizingItemsSource == null) _gridVirtualizingItemsSource = new GridVirtualizingCollectionView(App.Operations.GetSpendingList(TransactionFilter));
                return _gridVirtualizingItemsSource;
            }
            set
            {
                // The previous view is disposed before it is replaced, and any exception from
                // Dispose is swallowed so the new source is still assigned and announced.
                try { _gridVirtualizingItemsSource?.Dispose(); } catch (Exception) { }
                _gridVirtualizingItemsSource = value;
                NotifyPropertyChanged();
            }
        }

        public TransactionFilter TransactionFilter { get; set; }

        #endregion Transaction list

        #endregion Source grid

        #region Destination Grid

        //-----------------------------
        //  Config
        //-----------------------------

        #region Commands

        public RelayCommand AddSelectedTransactionCommand => Get(AddSelectedTransaction, () => LoadedOccasion != null);
        public RelayCommand RemoveSelectedTransactionCommand => Get(RemoveSelectedTransaction, () => LoadedOccasion != null);

        #endregion

        //-----------------------------
        //  Occasions
        //-----------------------------

        #region Occasions

        #region List

        public List<Occasion> OccasionList => App.Operations.GetOccasionList();

        #endregion List

        #region Selected Occasion

        public Occasion SelectedOccasion
        {
            get => Get<Occasion>();
            // LoadOccasionCommand is handed to Set with the value because that command's
            // can-execute test reads this property.
            set => Set(value, LoadOccasionCommand);
        }

        #endregion Selected Occasion

        #region Loaded Occasion

        public Occasion LoadedOccasion
        {
            get => Get<Occasion>();
            set
            {
                // These four commands all test LoadedOccasion for null; the three wrapper
                // properties read through LoadedOccasion, so they are notified by hand.
                Set(value, RenameOccasionCommand, DeleteOccasionCommand, AddSelectedTransactionCommand, RemoveSelectedTransactionCommand);
                NotifyPropertyChanged(nameof(LoadedOccasionStartdate));
                NotifyPropertyChanged(nameof(LoadedOccasionEnddate));
                NotifyPropertyChanged(nameof(LoadedOccasionComment));
            }
        }

        #region Commands

        public RelayCommand LoadOccasionCommand => Get(LoadOccasion, () => SelectedOccasion != null);
        public RelayCommand RenameOccasionCommand => Get(RenameOccasion, () => LoadedOccasion != null);
        public RelayCommand DeleteOccasionCommand => Get(DeleteOccasion, () => LoadedOccasion != null);

        #endregion

        #endregion Loaded Occasion

        #region Create Occasion

        //--------------------------
        // Name
        //--------------------------

        public string NewOccasionName
        {
            // Defaults to an empty string, so CreateOccasionCommand stays unavailable until a name
            // is typed.
            get => Get("");
            set => Set(value, CreateOccasionCommand);
        }

        #region Commands

        /// <summary>
        /// The name must be non-empty and must differ from every existing name, ignoring case under
        /// the current culture; "trip" is refused if "Trip" exists. OccasionList queries storage
        /// again on each evaluation.
        /// </summary>
        public RelayCommand CreateOccasionCommand => Get(CreateOccasion, () => !string.IsNullOrEmpty(NewOccasionName) && OccasionList.All(x => !string.Equals(x.Name, NewOccasionName, StringComparison.CurrentCultureIgnoreCase)));

        #endregion

        #endregion Create Occasion

        #endregion Occasions

        #region Transactions

        #region Transaction sum

        //--------------------------
        // Currency
        //--------------------------

        #region Currency

        #region SelectedCurrency

        public List<string> CurrencyList => App.Operations.AccountCache.Where(x => !x.IsSpecial).Select(x => x.Currency).Distinct().OrderBy(x => x).ToList();

        public string SelectedCurrency
        {
            get
            {
                string defaultCurrency;
                // The saved currency is used only if some active account still holds it (ordinal,
                // case-ignored); otherwise the default account's currency is used, and Single
                // throws unless exactly one account is marked default.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.OccasionsTotalCurrency) && App.Operations.AccountCache.Any(x => string.Equals(x.Currency, Properties.Settings.Default.OccasionsTotalCurrency, StringComparison.OrdinalIgnoreCase) && x.IsActive))
                    defaultCurrency = Properties.Settings.Default.OccasionsTotalCurrency;
                else
                    defaultCurrency = App.Operations.AccountCache.Single(x => x.IsDefault).Currency;
                // The computed default is passed to Get and applies only when no value has been
                // stored yet.
                return Get(defaultCurrency);
            }
            set
            {
                // Only when Set reports a change is the choice saved to user settings and the
                // total recomputed, synchronously, from rates already fetched.
                if (Set(value))
                {
                    Properties.Settings.Default.OccasionsTotalCurrency = value;
                    Properties.Settings.Default.Save();
                    CalculateGrandTotal();
                }
            }

        }

        #endregion SelectedCurrency

        #endregion Currency

        #region Totals

        /// <summary>
        /// One entry per currency holds the raw, unconverted sum of the loaded occasion's
        /// transactions in that currency.
        /// </summary>
        public ObservableCollectionEx<ObservableNameValue<decimal>> Totals { get; } = new ObservableCollectionEx<ObservableNameValue<decimal>>();
        /// <summary>
        /// Sum of all loaded transactions expressed in SelectedCurrency; 0 after a failed
        /// conversion or when nothing is loaded.
        /// </summary>
        public decimal OccasionGrandTotal
        {
            get => Get(0M);
            set => Set(value);
        }

        #endregion

        #endregion Transaction sum

        #region Dates

        //-----------------------------
        //  Start date
        //-----------------------------

        #region Occasion start date

        public DateTime LoadedOccasionStartdate
        {
            // Shows today when no occasion is loaded. The setter dereferences LoadedOccasion, so
            // it needs a loaded occasion, and each real change is written to storage at once.
            get => LoadedOccasion?.StartDate ?? DateTime.Today;
            set
            {
                if (LoadedOccasion.StartDate != value)
                {
                    LoadedOccasion.StartDate = value;
                    App.Operations.UpdateOccasion(LoadedOccasion);
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Occasion start date

        //-----------------------------
        //  End date
        //-----------------------------

        #region Occasion end date

        public DateTime LoadedOccasionEnddate
        {
            // Same contract as the start date: today when nothing is loaded, and any change is
            // stored immediately.
            get => LoadedOccasion?.EndDate ?? DateTime.Today;
            set
            {
                if (LoadedOccasion.EndDate != value)
                {
                    LoadedOccasion.EndDate = value;
                    App.Operations.UpdateOccasion(LoadedOccasion);
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Occasion end date

        #endregion Dates

        #region Comment

        public string LoadedOccasionComment
        {
            // Shows an empty string when no occasion is loaded.
            get => LoadedOccasion?.Comment ?? "";
            set
            {
                // Comparison is culture-sensitive and case-sensitive; an identical value skips the
                // storage update and the notification.
                if (!string.Equals(LoadedOccasion.Comment, value, StringComparison.CurrentCulture))
                {
                    LoadedOccasion.Comment = value;
                    App.Operations.UpdateOccasion(LoadedOccasion);
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Comment

        #endregion Transactions

        #region Public Helpers

        /// <summary>
        /// Holds clones of the source rows, kept ordered by date and then description; here
        /// IsSelected marks rows to remove.
        /// </summary>
        public ObservableCollectionEx<SelectableTransactionView> SelectedTransactions { get; } = new ObservableCollectionEx<SelectableTransactionView>();

        #endregion Public Helpers

        #endregion Destination Grid

        #endregion Public Properties

        //------------------------------------------------------
        //
        //  Constructors
        //
        //------------------------------------------------------

        public OccasionsViewModel()
        {
            // Changes to transactions or items reload the source grid; account changes only
            // refresh the account list.
            Triggers.TransactionChangedEvent += _ => FillTransactionList();
            Triggers.ItemChangedEvent += _ => FillTransactionList();
            Triggers.AccountChangedEvent += _ => NotifyPropertyChanged(nameof(AccountList));

            DateTime today = DateTime.Today;
            // The default filter covers the last three months up to today, for example 15 Feb to
            // 15 May, from the single default account; Single throws unless exactly one default
            // exists.
            TransactionFilter = new TransactionFilter { UseDate = true, DateFrom = today.AddMonths(-3), DateTo = today, FromAccount = App.Operations.AccountCache.Single(x => x.IsDefault) };
            TransactionFilter.PropertyChanged += TransactionFilterOnPropertyChanged;
        }

        public async Task Initialize()
        {
            await _exchangeRatesFetcher.InitializeAsync();
        }

        #region Grid events

        /// <summary>
        /// Keeps UseNameOrComment equal to whether search text is present, then reloads the grid
        /// after any filter change.
        /// </summary>
        private void TransactionFilterOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            bool useNameOrComment = !string.IsNullOrEmpty(TransactionFilter.NameOrComment);
            if (TransactionFilter.UseNameOrComment != useNameOrComment)
            {
                // Detaching first stops the flag assignment from re-entering this handler and
                // reloading the grid a second time.
                TransactionFilter.PropertyChanged -= TransactionFilterOnPropertyChanged;

                TransactionFilter.UseNameOrComment = useNameOrComment;

                TransactionFilter.PropertyChanged += TransactionFilterOnPropertyChanged;
            }

            FillTransactionList();
        }

        private void FillTransactionList()
        {
            // An invalid filter only warns and leaves the current grid contents in place.
            if (!TransactionFilter.IsValid)
                Alerts.Warning("Invalid filter");
            else
                GridVirtualizingItemsSource = new GridVirtualizingCollectionView(App.Operations.GetSpendingList(TransactionFilter));
        }

        private void CheckSourceGridCheckboxes(bool? isChecked)
        {
            // The grid view yields Syncfusion RecordEntry wrappers, and the row object is in Data.
            foreach (var viewableItem in GridVirtualizingItemsSource)
            {
                var itemRecordEntry = (Syncfusion.Data.RecordEntry)viewableItem;
                var transactionView = (SelectableTransactionView)itemRecordEntry.Data;

                if (isChecked.HasValue)
                    transactionView.IsSelected = isChecked.Value;
                else
                    transactionView.IsSelected = !transactionView.IsSelected;
            }
        }

        #endregion

        #region Occasion

        private async void AddSelectedTransaction()
        {
            bool itemAdded = false;
            bool anySelected = false;
            // Change notifications are held back during the bulk inserts and re-enabled after the
            // pairs are stored.
            SelectedTransactions.SupressNotification = true;

            var occasionTransactionIds = new List<(long occasionId, long transactionId)>();

            foreach (var viewableItem in GridVirtualizingItemsSource)
            {
                var itemRecordEntry = (Syncfusion.Data.RecordEntry)viewableItem;
                var transactionView = (SelectableTransactionView)itemRecordEntry.Data;

                if (!transactionView.IsSelected)
                    continue;

                anySelected = true;

                // Every ticked source row is unticked, including duplicates that are not added.
                transactionView.IsSelected = false;

                // A transaction already in the destination, matched by TransactionID, is skipped,
                // so repeated adds do nothing.
                if (SelectedTransactions.All(x => x.TransactionID != transactionView.TransactionID))
                {
                    // Finds the first entry that should come after the new row: same date with a
                    // greater description, or a later date (&& binds before ||). With dates 1 and
                    // 3, a new date-2 row goes before 3; null means append.
                    var insertBefore = SelectedTransactions.FirstOrDefault(x => x.Date == transactionView.Date && string.Compare(x.Description, transactionView.Description, StringComparison.CurrentCulture) > 0 || x.Date > transactionView.Date);
                    if (insertBefore != null)
                        SelectedTransactions.Insert(SelectedTransactions.IndexOf(insertBefore), transactionView.Clone());
                    else
                        SelectedTransactions.Add(transactionView.Clone());

                    occasionTransactionIds.Add((LoadedOccasion.Id, transactionView.TransactionID));
                    itemAdded = true;
                }
            }

            // Called even when the list is empty, so storage sees only pairs that were newly added
            // here.
            App.Operations.AddOccasionTransactions(occasionTransactionIds);

            SelectedTransactions.SupressNotification = false;

            // Totals are recalculated only if something was added; otherwise the warning says
            // whether rows were ticked but were all duplicates, or nothing was ticked.
            if (itemAdded)
                await CalculateTotalsAsync();
            else if (anySelected)
                Alerts.Warning("Nothing added");
            else
                Alerts.Warning("Nothing selected");
        }

        private async void RemoveSelectedTransaction()
        {
            // Snapshotted with ToList so the collection can be modified while the pairs are built.
            var selected = SelectedTransactions.Where(x => x.IsSelected).ToList();
            if (selected.Count == 0)
            {
                Alerts.Warning("Nothing selected");
                return;
            }

            var removeIdPairs = new List<(long occasionId, long transactionId)>();
            SelectedTransactions.RemoveRange(selected);
            foreach (var x in selected) removeIdPairs.Add((LoadedOccasion.Id, x.TransactionID));
            App.Operations.RemoveOccasionTransactions(removeIdPairs);
            await CalculateTotalsAsync();
        }

        private async void LoadOccasion()
        {
            if (SelectedOccasion != null)
            {
                // The occasion is reloaded from storage by id instead of reusing the list entry,
                // and its transactions replace the destination contents.
                LoadedOccasion = App.Operations.LoadOccasion(SelectedOccasion.Id);
                SelectedTransactions.Clear();
                SelectedTransactions.AddRange(App.Operations.GetOccasionTransactionList(SelectedOccasion.Id));
                await CalculateTotalsAsync();
                // Clearing the selection after the totals finish leaves LoadOccasionCommand
                // unavailable until another occasion is picked.
                SelectedOccasion = null;
            }
        }

        /// <summary>
        /// Produces two results in one pass. Example: EUR 10 and EUR 5 plus USD 20 with EUR
        /// selected gives Totals EUR 15 and USD 20, and a grand total of 15 plus the converted 20.
        /// </summary>
        private async Task CalculateTotalsAsync()
        {
            _areRatesOk = true;
            decimal total = 0;
            Totals.Clear();
            OccasionGrandTotal = 0;

            var tmpTot = new List<ObservableNameValue<decimal>>();

            foreach (SelectableTransactionView t in SelectedTransactions)
            {
                // The account is matched by name, ignoring case; Single throws unless exactly one
                // cached account has that name.
                string currency = App.Operations.AccountCache.Single(x => string.Equals(x.Name, t.Account, StringComparison.OrdinalIgnoreCase)).Currency;
                var bucket = tmpTot.SingleOrDefault(x => string.Equals(x.Name, currency, StringComparison.OrdinalIgnoreCase));
                // A missing bucket yields a null Name through ?., so a new per-currency entry is
                // created.
                if (string.IsNullOrEmpty(bucket?.Name))
                    tmpTot.Add(new ObservableNameValue<decimal>(currency, t.Value));
                else
                    bucket.Value += t.Value;

                // After a failure, per-currency sums still accumulate, but no further rates are
                // fetched or converted.
                if (!_areRatesOk)
                    continue;

                if (string.Equals(currency, SelectedCurrency, StringComparison.OrdinalIgnoreCase))
                {
                    total += t.Value;

                    // Matching-currency values need no conversion, but the date's rates are still
                    // fetched so a later CalculateGrandTotal, which converts without fetching, can
                    // use them after a currency switch.
                    if (!_exchangeRatesFetcher.HasDate(t.Date))
                    {
                        try
                        {
                            await _exchangeRatesFetcher.FetchAsync(t.Date);
                        }
                        catch (Exception xcp)
                        {
                            Alerts.Error(xcp);
                            _areRatesOk = false;
                            // Resetting to 0, together with the skip above, makes any failure
                            // leave a grand total of 0.
                            total = 0;
                        }
                    }

                    continue;
                }

                try
                {
                    total += await _exchangeRatesFetcher.FetchAndConvertAsync(t.Value, currency, SelectedCurrency, t.Date);
                }
                catch (Exception xcp)
                {
                    Alerts.Error(xcp);
                    _areRatesOk = false;
                    total = 0;
                    continue;
                }
            }

            // Per-currency rows are published only after the loop, ordered by currency name.
            Totals.AddRange(tmpTot.OrderBy(x => x.Name));

            OccasionGrandTotal = total;
        }

        /// <summary>
        /// Recomputes only the grand total, without awaiting, for a currency change; it returns
        /// early when the last async pass failed, since rates may be missing.
        /// </summary>
        private void CalculateGrandTotal()
        {
            if (!_areRatesOk)
                return;

            decimal total = 0;

            foreach (SelectableTransactionView t in SelectedTransactions)
            {
                string currency = App.Operations.AccountCache.Single(x => string.Equals(x.Name, t.Account, StringComparison.OrdinalIgnoreCase)).Currency;

                if (string.Equals(currency, SelectedCurrency, StringComparison.OrdinalIgnoreCase))
                {
                    total += t.Value;
                    continue;
                }

                // Convert relies on rates for t.Date that CalculateTotalsAsync already fetched.
                total += _exchangeRatesFetcher.Convert(t.Value, currency, SelectedCurrency, t.Date);
            }

            OccasionGrandTotal = total;
        }

        private void RenameOccasion()
        {
            var window = new LineEditorWindow { WindowTitle = "Edit occasion name", WindowText = LoadedOccasion.Name };
            if (window.ShowDialog() == true)
            {
                // The comparison is culture-sensitive, so a change of case alone still counts as a
                // rename.
                if (!string.Equals(LoadedOccasion.Name, window.WindowText, StringComparison.CurrentCulture))
                {
                    Occasion modified = App.Operations.LoadOccasion(window.WindowText);
                    // An existing occasion with the new name blocks the rename only if it has a
                    // non-zero id different from the loaded one; a match on the same occasion is
                    // allowed.
                    if (modified != null && modified.Id != 0 && modified.Id != LoadedOccasion.Id)
                    {
                        Alerts.Error($"Occasion named '{window.WindowText}' already exists");
                    }
                    else
                    {
                        LoadedOccasion.Name = window.WindowText;
                        App.Operations.UpdateOccasion(LoadedOccasion);
                        // Both are notified so the occasion list and any binding that shows the
                        // loaded name pick up the new name.
                        NotifyPropertyChanged(nameof(OccasionList));
                        NotifyPropertyChanged(nameof(LoadedOccasion));
                    }
                }
            }
        }

        /// <summary>
        /// Resets the destination list and both kinds of totals together, so no stale sums remain.
        /// </summary>
        private void ClearSelectedTransactions()
        {
            SelectedTransactions.Clear();
            Totals.Clear();
            OccasionGrandTotal = 0;
        }

        private void DeleteOccasion()
        {
            if (Alerts.Ask($"Do you want to delete '{LoadedOccasion.Name}'?"))
            {
                App.Operations.RemoveOccasion(LoadedOccasion.Id);
                // Clearing LoadedOccasion makes the rename, delete, add and remove commands
                // unavailable.
                LoadedOccasion = null;
                ClearSelectedTransactions();
                NotifyPropertyChanged(nameof(OccasionList));
            }
        }

        private void CreateOccasion()
        {
            // A new occasion takes the current filter's date range and an empty comment; its Id is
            // the value returned by AddOccasion.
            var newOccasion = new Occasion { Name = NewOccasionName, Comment = "", StartDate = TransactionFilter.DateFrom, EndDate = TransactionFilter.DateTo};

            try
            {
                newOccasion.Id = App.Operations.AddOccasion(newOccasion);
            }
            catch (Exception xcp)
            {
                // On failure the error is shown and the loaded occasion, the list and the typed
                // name stay unchanged.
                Alerts.Error(xcp);
                return;
            }

            LoadedOccasion = newOccasion;
            ClearSelectedTransactions();
            // Clearing the name makes CreateOccasionCommand unavailable again.
            NewOccasionName = "";
            NotifyPropertyChanged(nameof(OccasionList));
        }

        #endregion
    }

}
