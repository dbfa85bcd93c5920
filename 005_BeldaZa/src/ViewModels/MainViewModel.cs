using System;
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
using LorsaRix.MelveRio;

namespace BeldaZa.ViewModels
{
    /// <summary>
    /// DataContext of the main window and of the windows that inherit it: the current balances and
    /// the day's movements, the categories, the evaluator and the database jobs (compact, password,
    /// upload on exit).
    /// </summary>
    class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
            LoadStatus();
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
                RecentEntryList.Add(new RecentEntry { Account = a.Name, Input = day.dayStart, Output = day.dayEnd });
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
        #endregion

        #region Definitions
        private ValidatingChangeTrackerList<ValidatedCategoryView> _categoryList;

        public ValidatingChangeTrackerList<ValidatedCategoryView> CategoryList => _categoryList ??= App.Operations.GetCategoryViewList();

        /// <summary>
        /// An item can be deleted when no transaction uses it (a new row always can).
        /// </summary>
        public bool CanBeDeleted(ValidatedItemView item)
        {
            return item.Id == 0 || !App.Operations.IsItemUsed(item.Id);
        }
        #endregion

        #region Loans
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
