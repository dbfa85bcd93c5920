using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AlviMex;
using BeldaZa.Helper;
using BeldaZa.Properties;
using LorsaRix.JalreZoCloudServices;
using LorsaRix.JalreZoWpfLib;
using LorsaRix.MelveRio;

namespace BeldaZa.ViewModels
{
    /// <summary>
    /// DataContext of the main window and of the windows that inherit it: the current balances and
    /// the day's movements, adding transactions, loans, the definition lists, the docks, the
    /// evaluator and the database jobs (verify funds, compact, password, upload on exit).
    /// </summary>
    class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
            LoadStatus();
            Triggers.FundChangedEvent += a => LoadStatus();
            Triggers.AccountChangedEvent += a => { LoadStatus(); NotifyPropertyChanged(nameof(TransactionAccountList)); };
            Triggers.ItemChangedEvent += a => NotifyPropertyChanged(nameof(ItemNames));
            Triggers.LoanChangedEvent += a => NotifyPropertyChanged(nameof(LoanList));
        }

        #region Current status
        /// <summary>
        /// Current balance of each active account.
        /// </summary>
        public ObservableCollection<Available> AvailableList { get; } = new ObservableCollection<Available>();

        /// <summary>
        /// Incoming and outgoing sums of each active account on RecentDate.
        /// </summary>
        public ObservableCollection<RecentEntry> RecentEntryList { get; } = new ObservableCollection<RecentEntry>();

        /// <summary>
        /// The shown day (the calendar's selection): the day's movements and the date of a new
        /// transaction or loan payment.
        /// </summary>
        public DateTime RecentDate
        {
            get => Get(DateTime.Today);
            set { if (Set(value.Date)) LoadStatus(); }
        }

        private void LoadStatus()
        {
            var days = App.Operations.GetDaysTransactionList(RecentDate);
            AvailableList.Clear();
            RecentEntryList.Clear();
            foreach (AccountWithValue a in App.Operations.AccountCache.Where(x => !x.IsSpecial && x.IsActive).OrderBy(x => x.Name))
            {
                days.TryGetValue(a.Id, out var day);
                AvailableList.Add(new Available { Account = a.Name, Value = a.Available });
                RecentEntryList.Add(new RecentEntry { Account = a.Name, Input = day.input, Output = day.output });
            }
        }

        /// <summary>
        /// Applies a transaction's amounts to the funds at its date (negated values take back a
        /// deleted one), then shows the new balances and the day's movements.
        /// </summary>
        public void RefreshCurrentStatus(DateTime date, string fromAccount, decimal fromValue, string toAccount, decimal toValue)
        {
            App.Operations.UpdateFunds(date, fromAccount, fromValue, toAccount, toValue);
            LoadStatus();
        }

        /// <summary>
        /// Tells, per active account, where a balance is not the previous one less the day's
        /// output plus its input.
        /// </summary>
        public RelayCommand VerifyFundsCommand => Get(VerifyFunds);

        void VerifyFunds()
        {
            var wrong = new List<string>();
            DateTime oldest = App.Operations.GetOldestTransactionDate();
            foreach (AccountWithValue a in App.Operations.AccountCache.Where(x => !x.IsSpecial && x.IsActive).OrderBy(x => x.Name))
            {
                decimal previous = 0;
                foreach (FundsView f in App.Operations.GetFundsViewList(a.Id, null, oldest, DateTime.Today))
                {
                    if (f.Available != previous - f.Output + f.Input)
                    {
                        wrong.Add($"{a.Name} ({f.Date:d})");
                        break;
                    }
                    previous = f.Available;
                }
            }
            if (wrong.Count == 0)
                Alerts.Info("All funds are correct");
            else
                Alerts.Warning("Funds differ from their transactions: " + string.Join(", ", wrong));
        }
        #endregion

        #region Add transaction
        /// <summary>
        /// Item names for a new transaction; the loan item is left to the loan payments.
        /// </summary>
        public List<string> ItemNames => App.Operations.ItemCache.Keys.Where(x => x != "*Loan").OrderBy(x => x).ToList();

        /// <summary>
        /// Active accounts, the special one (money coming from or going out of the user's hands)
        /// included.
        /// </summary>
        public List<AccountWithValue> TransactionAccountList => App.Operations.AccountCache.Where(x => x.IsActive).OrderBy(x => x.Name).ToList();

        public string Item { get => Get(""); set => Set(value, AddTransactionCommand); }

        public string FromAccount { get => Get<string>(); set => Set(value, AddTransactionCommand); }

        public string ToAccount { get => Get<string>(); set => Set(value, AddTransactionCommand); }

        public decimal FromValue { get => Get(0m); set => Set(value); }

        public decimal ToValue { get => Get(0m); set => Set(value); }

        public string Comment { get => Get(""); set => Set(value); }

        /// <summary>
        /// Adds the transaction on RecentDate and moves the balances. Between accounts of one
        /// currency a value left at 0 takes the other one.
        /// </summary>
        public RelayCommand AddTransactionCommand => Get(AddTransaction, () => !string.IsNullOrEmpty(Item) && FromAccount != null && ToAccount != null && FromAccount != ToAccount);

        void AddTransaction()
        {
            try
            {
                AccountWithValue from = App.Operations.AccountCache.Single(x => x.Name == FromAccount), to = App.Operations.AccountCache.Single(x => x.Name == ToAccount);
                decimal fv = FromValue == 0 && from.Currency == to.Currency ? ToValue : FromValue;
                decimal tv = ToValue == 0 && from.Currency == to.Currency ? FromValue : ToValue;
                // The special account's side is not stored, so a real account's side needs a value.
                if (!App.Operations.ItemCache.TryGetValue(Item, out var item) || fv < 0 || tv < 0 || (from.IsSpecial ? 0 : fv) + (to.IsSpecial ? 0 : tv) == 0)
                {
                    Alerts.Warning($"A known item and a positive value of a real account are needed ('{Item}')", true);
                    return;
                }
                App.Operations.AddTransaction(new Transaction { Date = RecentDate, ItemId = item.Id, FromAccountId = from.Id, FromValue = fv, ToAccountId = to.Id, ToValue = tv, Comment = Comment });
                RefreshCurrentStatus(RecentDate, FromAccount, fv, ToAccount, tv);
                FromValue = ToValue = 0;
                Comment = "";
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }
        #endregion

        #region Definitions
        private ValidatingChangeTrackerList<ValidatedItemView> _itemList;
        private ValidatingChangeTrackerList<ValidatedCategoryView> _categoryList;
        private ValidatingChangeTrackerList<ValidatedClassView> _classList;
        private ValidatingChangeTrackerList<ValidatedAccountView> _accountList;

        /// <summary>
        /// The editable lists of the definition windows, read when first shown and again after a
        /// save or cancel.
        /// </summary>
        public ValidatingChangeTrackerList<ValidatedItemView> ItemList => _itemList ??= Track<ValidatedItemView>(App.Operations.GetItemViewList(), SaveItemsCommand);

        public ValidatingChangeTrackerList<ValidatedCategoryView> CategoryList => _categoryList ??= Track<ValidatedCategoryView>(App.Operations.GetCategoryViewList(), SaveCategoriesCommand);

        public ValidatingChangeTrackerList<ValidatedClassView> ClassList => _classList ??= Track<ValidatedClassView>(App.Operations.GetClassViewList(), SaveClassesCommand);

        public ValidatingChangeTrackerList<ValidatedAccountView> AccountList => _accountList ??= Track<ValidatedAccountView>(App.Operations.GetAccountViewList(), SaveAccountsCommand);

        public RelayCommand SaveItemsCommand => Get(() => SaveDefinitions(nameof(ItemList), () => App.Operations.SaveItems(ItemList.AddedObjects.ToItemViewList(), ItemList.ChangedObjects.ToItemViewList(), ItemList.RemovedObjects.ToItemViewList())), () => CanSave(_itemList));

        public RelayCommand SaveCategoriesCommand => Get(() => SaveDefinitions(nameof(CategoryList), () => App.Operations.SaveCategories(CategoryList.AddedObjects.ToCategoryViewList(), CategoryList.ChangedObjects.ToCategoryViewList(), CategoryList.RemovedObjects.ToCategoryViewList())), () => CanSave(_categoryList));

        public RelayCommand SaveClassesCommand => Get(() => SaveDefinitions(nameof(ClassList), () => App.Operations.SaveClasses(ClassList.AddedObjects.ToClassViewList(), ClassList.ChangedObjects.ToClassViewList(), ClassList.RemovedObjects.ToClassViewList())), () => CanSave(_classList));

        public RelayCommand SaveAccountsCommand => Get(() => SaveDefinitions(nameof(AccountList), () => App.Operations.SaveAccounts(AccountList.AddedObjects.ToAccountViewList(), AccountList.ChangedObjects.ToAccountViewList(), AccountList.RemovedObjects.ToAccountViewList())), () => CanSave(_accountList));

        /// <summary>
        /// Drops the edits of the list named by the parameter.
        /// </summary>
        public RelayCommand<string> CancelDefinitionsCommand => Get<string>(ReloadDefinitions);

        private static ValidatingChangeTrackerList<T> Track<T>(ValidatingChangeTrackerList<T> list, RelayCommand save) where T : ValidatedObject, new()
        {
            // Deferred, so that an edited row is validated before the save button asks.
            list.Changed += () => Application.Current?.Dispatcher.BeginInvoke(new Action(save.RaiseCanExecuteChanged));
            return list;
        }

        private static bool CanSave<T>(ValidatingChangeTrackerList<T> list) where T : ValidatedObject, new() => list != null && list.HasAnyChange && !list.HasErrors;

        private void SaveDefinitions(string name, Action save)
        {
            try
            {
                save();
                ReloadDefinitions(name);
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }

        /// <summary>
        /// The named list, and every list without edits (a name may have changed), is read again.
        /// A tracker list never forgets its changes, so each is a new instance.
        /// </summary>
        private void ReloadDefinitions(string name)
        {
            if (name == nameof(ItemList) || _itemList?.HasAnyChange != true) _itemList = null;
            if (name == nameof(CategoryList) || _categoryList?.HasAnyChange != true) _categoryList = null;
            if (name == nameof(ClassList) || _classList?.HasAnyChange != true) _classList = null;
            if (name == nameof(AccountList) || _accountList?.HasAnyChange != true) _accountList = null;
            foreach (string n in new[] { nameof(ItemList), nameof(CategoryList), nameof(ClassList), nameof(AccountList) })
                NotifyPropertyChanged(n);
        }

        /// <summary>
        /// A row can be deleted when nothing uses it (a new row always can).
        /// </summary>
        public bool CanBeDeleted(ValidatedObject row) => row switch
        {
            ValidatedItemView x => x.Id == 0 || !App.Operations.IsItemUsed(x.Id),
            ValidatedCategoryView x => x.Id == 0 || !App.Operations.IsCategoryUsed(x.Id),
            ValidatedClassView x => x.Id == 0 || !App.Operations.IsClassUsed(x.Id),
            ValidatedAccountView x => x.Id == 0 || !App.Operations.IsAccountUsed(x.Id),
            _ => true
        };
        #endregion

        #region Loans
        public List<Loan> LoanList => App.Operations.GetLoanList();

        public Loan SelectedLoan
        {
            get => Get<Loan>();
            set { if (Set(value, AddLoanTransactionCommand)) NotifyPropertyChanged(nameof(LoanAccountList)); }
        }

        /// <summary>
        /// Active accounts in the selected loan's currency, for its payments.
        /// </summary>
        public List<AccountWithValue> LoanAccountList => App.Operations.AccountCache.Where(x => !x.IsSpecial && x.IsActive && x.Currency == SelectedLoan?.Currency).OrderBy(x => x.Name).ToList();

        public string LoanAccount { get => Get<string>(); set => Set(value, AddLoanTransactionCommand); }

        public decimal LoanValue { get => Get(0m); set => Set(value); }

        public decimal LoanInterest { get => Get(0m); set => Set(value); }

        /// <summary>
        /// Clears the loan payment input; all clears the interest too.
        /// </summary>
        public void ClearLoanAddTransaction(bool all)
        {
            LoanValue = 0;
            if (all)
                LoanInterest = 0;
        }

        /// <summary>
        /// A payment of the selected loan on RecentDate, LoanValue with the interest in it: it
        /// comes into the account for a lent loan and goes out of it for a borrowed one.
        /// </summary>
        public RelayCommand AddLoanTransactionCommand => Get(AddLoanTransaction, () => SelectedLoan != null && LoanAccount != null);

        void AddLoanTransaction()
        {
            // The loan list reloads on the change trigger, which clears the selection and the account.
            Loan loan = SelectedLoan;
            string loanAccount = LoanAccount;
            if (LoanValue <= 0 || LoanInterest < 0 || LoanInterest > LoanValue)
            {
                Alerts.Warning("The value must be positive and hold the interest", true);
                return;
            }
            try
            {
                long account = App.Operations.AccountCache.Single(x => x.Name == loanAccount).Id, special = App.Operations.AccountCache.Single(x => x.IsSpecial).Id;
                var t = new Transaction { Date = RecentDate, FromAccountId = loan.IsLend ? special : account, FromValue = loan.IsLend ? 0 : LoanValue, ToAccountId = loan.IsLend ? account : special, ToValue = loan.IsLend ? LoanValue : 0, Comment = loan.Subject };
                App.Operations.AddLoanTransaction(loan.Id, t, LoanInterest);
                RefreshCurrentStatus(RecentDate, loanAccount, t.FromValue, loanAccount, t.ToValue);
                ClearLoanAddTransaction(true);
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }

        public List<string> CurrencyList => App.Operations.AccountCache.Where(x => !x.IsSpecial).Select(x => x.Currency).Distinct().OrderBy(x => x).ToList();

        /// <summary>
        /// The loan being entered (its fields are bound directly); null starts a new one.
        /// </summary>
        public Loan NewLoan
        {
            get => Get<Loan>() ?? (NewLoan = new Loan { Date = DateTime.Today, Term = DateTime.Today.AddYears(1), Type = "Lend", Currency = CurrencyList.FirstOrDefault() });
            private set => Set(value);
        }

        public RelayCommand AddLoanCommand => Get(AddLoan);

        void AddLoan()
        {
            if (string.IsNullOrWhiteSpace(NewLoan.Subject) || NewLoan.Value <= 0 || NewLoan.Currency == null || NewLoan.Term < NewLoan.Date)
            {
                Alerts.Warning("A loan needs a subject, a positive value, a currency and a term after its date", true);
                return;
            }
            try
            {
                App.Operations.AddLoan(NewLoan);
                NewLoan = null;
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }
        #endregion

        #region Calculator and notes
        public decimal CalculatorValue { get => Get(0m); set => Set(value); }

        /// <summary>
        /// Opens the system calculator with CalculatorValue typed in.
        /// </summary>
        public RelayCommand StartCalculatorCommand => Get(() => OsWrappers.StartCalculator(CalculatorValue));

        public List<NameId> KeyboardLayouts => OsWrappers.GetAvailableKeyboardLayouts();

        /// <summary>
        /// The keyboard layout the calculator's input is typed in.
        /// </summary>
        public string KeyboardLayout { get => OsWrappers.DefaultKeyboardLayout; set => OsWrappers.DefaultKeyboardLayout = value ?? ""; }

        private readonly Notes _notes = new Notes(App.UserDir);

        /// <summary>
        /// Free notes, saved in the user folder on every change.
        /// </summary>
        public string NotesText
        {
            get => Get(_notes.Load());
            set { if (Set(value)) _notes.Save(value); }
        }
        #endregion

        #region Evaluator
        public string EvaluatorText { get => Get(""); set => Set(value); }

        /// <summary>
        /// Replaces the evaluator's expression with its result.
        /// </summary>
        public RelayCommand EvaluateCommand => Get(Evaluate);

        void Evaluate()
        {
            if (Evaluator.TryEvaluate(EvaluatorText, out decimal v))
                EvaluatorText = v.ToString(CultureInfo.InvariantCulture);
            else
                Alerts.Warning($"Can not evaluate '{EvaluatorText}'", true);
        }
        #endregion

        #region Database
        public void CompactDb()
        {
            try
            {
                App.Operations.CompactDb();
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }

        /// <summary>
        /// Re-keys the database and, when present, the archive (it is opened with the same
        /// password). verb is "set", "removed" or "changed".
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword, string verb)
        {
            try
            {
                App.Operations.ChangePassword(App.DbPath, oldPassword, newPassword);
                App.DbPassword = newPassword;
                if (File.Exists(App.ArchivePath))
                    App.Operations.ChangePassword(App.ArchivePath, oldPassword, newPassword);
                Alerts.Info($"Password {verb}");
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
        }

        /// <summary>
        /// Uploads the database to the chosen cloud and ends the program, whether the upload
        /// succeeds or not.
        /// </summary>
        public async Task TryUploadDbAndExitAsync()
        {
            try
            {
                var cloud = new CloudOperations(Settings.Default.UseOneDrive ? CloudType.Microsoft : CloudType.Google, App.Operations.DbGuid, AppInfo.GetInstance().AppGuid ?? Guid.Empty);
                await cloud.UploadAsync(App.DbPath, App.DbPassword, Settings.Default.CloudBackupsToKeep);
            }
            catch (Exception xcp)
            {
                Alerts.Error(xcp);
            }
            finally
            {
                Application.Current.Shutdown();
            }
        }
        #endregion
    }
}
