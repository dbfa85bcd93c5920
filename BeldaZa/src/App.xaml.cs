using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using LorsaRix.MelveRio;
using LorsaRix_Common_WPF;
using AlviMex;
using BeldaZa.Dialogs;
using BeldaZa.Helper;
using BeldaZa.Properties;
using BeldaZa.ViewModels;

namespace BeldaZa
{
    /// <summary>
    /// The start: message boxes, the user folder and its files, the database (asking its password
    /// when it has one), the data layer, the main view model and the main window.
    /// </summary>
    public partial class App
    {
        /// <summary>User data folder (%AppData%\&lt;Company&gt;\BeldaZa\): database, op-log, layout, notes.</summary>
        internal static string UserDir { get; private set; }

        /// <summary>The database; its file name must stay BeldaZa8.db, the cloud file names are made from it.</summary>
        internal static string DbPath { get; private set; }

        /// <summary>Password accepted at start ("" = none); a password change updates it.</summary>
        internal static string DbPassword { get; set; } = "";

        /// <summary>Legacy archive database, opened with DbPassword; the Archive button is hidden when it is missing.</summary>
        internal static string ArchivePath { get; private set; }

        /// <summary>JSON cache of the fetched exchange rates.</summary>
        internal static string ExchangeRatesCacheFile { get; private set; }

        /// <summary>Number input mode of the calculator text boxes.</summary>
        internal static bool SpecialNumberInput { get; private set; }

        internal static Operations Operations { get; private set; }

        internal static MainViewModel MainViewModel { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            Alerts.SetMessageBox(ShowMessage);
            DispatcherUnhandledException += (s, x) =>
            {
                GuiException.Show(x.Exception);
                x.Handled = true;
            };

            UserDir = AppInfo.GetInstance().UserDirectory;
            Directory.CreateDirectory(UserDir);
            Alerts.LogFile = Path.Combine(UserDir, "BeldaZa.log");
            Alerts.AppName = "Personal Finance Keeper";
            DbPath = Path.Combine(UserDir, "BeldaZa8.db");
            ArchivePath = Path.Combine(UserDir, "BeldaZaArchive.db");
            ExchangeRatesCacheFile = Path.Combine(UserDir, "ExchangeRates.json");
            SpecialNumberInput = Settings.Default.SpecialNumberInput;

            DbOperationsFactory.Initialize((p, r, pw) => new DbOperationsSqlite(p, r, pw));

            // A missing file is created by Operations; an existing one is asked for its password
            // unless it opens without one.
            if (File.Exists(DbPath) && !Operations.CheckPassword(DbPath, ""))
            {
                var dlg = new GetPassword(p => Operations.CheckPassword(DbPath, p));
                if (dlg.ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
                DbPassword = dlg.Password;
            }

            try
            {
                Operations = new Operations(DbPath, DbPassword, Path.Combine(UserDir, "BeldaZa8.oplog"));
            }
            catch (Exception x)
            {
                Alerts.Error(x);
                Shutdown();
                return;
            }

            MainViewModel = new MainViewModel();
            MainWindow = new Views.MainWindow { DataContext = MainViewModel };
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        /// <summary>
        /// Alerts' message box: QUESTION asks Yes/No and returns true for Yes.
        /// </summary>
        private static bool ShowMessage(string text, string title, AlertTypes aType)
        {
            switch (aType)
            {
                case AlertTypes.QUESTION:
                    return MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                case AlertTypes.ERROR:
                    MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertTypes.WARNING:
                    MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                default:
                    MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
            return true;
        }
    }
}
