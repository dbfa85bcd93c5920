/*
 * This code-behind of the main window hosts document windows in a Syncfusion docking manager under
 * a ribbon. It opens each window through CreateWindow and records that window's MDI bounds and
 * open flag in Settings.Default.WindowPlacements. On load it restores the ribbon and docking
 * layout, then reopens the windows flagged open. On closing it saves the layout, marks open
 * windows, saves settings, optionally compacts the database, and may cancel the close so it can
 * upload data first. Requests for a layout reset or a compaction are held in two flags that only
 * the closing handler reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LorsaRix;
using LorsaRix.MelveRio;
using LorsaRix.JalreZoWpfLib;
using LorsaRix_Common_WPF;
using Icon = System.Drawing.Icon;
using BeldaZa.Dialogs;
using BeldaZa.Helper;
using BeldaZa.Properties;
using Microsoft.Win32;
using BeldaZa.ViewModels;
using AlviMex;
using Syncfusion.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.SfSkinManager;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.CodeDom.Compiler;

namespace BeldaZa.Views
{
    /// <summary>
    /// MainWindow.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Set by ResetWindowLayout_OnClick so that MainWindow_OnClosing returns at once during the
        /// restart, instead of writing the current layout back over the one just reset.
        /// </summary>
        private bool resetRequested = false;
        /// <summary>
        /// Set by CompactDb_OnClick; the compaction itself is deferred to MainWindow_OnClosing.
        /// </summary>
        private bool compactDbRequested = false;

        /// <summary>
        /// Runs once, before the first MainWindow is built, so every DecimalCalculatorTextBox uses
        /// the application's special number input setting.
        /// </summary>
        static MainWindow()
        {
            DecimalCalculatorTextBox.UseSpecialTreatment = App.SpecialNumberInput;
        }

        readonly WindowStatePersistence windowStatePersistence = new WindowStatePersistence(App.UserDir);
        /// <summary>
        /// Set near the end of the closing handler so that a later Closing event, such as one after
        /// a cancelled close, skips the whole save sequence.
        /// </summary>
        private bool _alreadyCleanedUp;
        private RegistryKey _registryKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public MainWindow()
        {
            InitializeComponent();
            BindCommands();
            // Fixes the UI thread's culture to en-US, so numbers and dates format and parse the
            // same way whatever the system culture is.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            GuiException.ProgramName = "Personal Finance Keeper";
            // Walks HKCU\Software down to "Personal Finance Keeper\1.0" with write access,
            // creating each level first; CreateSubKey keeps an existing key, so repeated starts
            // reuse it, and _registryKey ends up holding the 1.0 key.
            _registryKey = Registry.CurrentUser.OpenSubKey("Software", true); // Create a subkey: 
            _registryKey.CreateSubKey("Personal Finance Keeper");
            _registryKey = _registryKey.OpenSubKey("Personal Finance Keeper", true);
            _registryKey.CreateSubKey("1.0");
            _registryKey = _registryKey.OpenSubKey("1.0", true);

            MainRibbon.PersistElements.Add(RibbonElements.CloseButton);
            MainRibbon.PersistElements.Add(RibbonElements.CaptionText);
            MainRibbon.PersistElements.Add(RibbonElements.TitleBar);
            // On a first run the placements object can be null; creating and saving it here lets
            // the later Get, Set and List calls work on an empty collection.
            if (Settings.Default.WindowPlacements == null)
            {
                Settings.Default.WindowPlacements = new WindowPlacements();
                Settings.Default.Save();
            }
            SfSkinManager.ApplyStylesOnApplication = true;

            // The chained assignment gives both buttons the same visibility, decided once at
            // startup by whether the archive file exists.
            ArchiveButton.Visibility = 
            VerifyFundsButton.Visibility = !File.Exists(App.ArchivePath) ? Visibility.Collapsed : Visibility.Visible;
        }

        void BindCommands()
        {
            WpfApp1.Commands.CommandsBinder.BindExitCommand(this);
            WpfApp1.Commands.CommandsBinder.BindAboutCommand(this);
            WpfApp1.Commands.CommandsBinder.BindRegisterCommand(this);
            WpfApp1.Commands.CommandsBinder.BindHelpCommand(this);
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The license is checked before anything else; printing stays disabled until
            // DockingManager_OnActiveWindowChanged finds a printable window.
            WpfApp1.LicenseManager.CheckLicense(this);
            PrintRibbonButton.IsEnabled = false;
            try
            {
                // Only the first WindowTitleBarButton found is wired, and only when it is named
                // "HelpButton"; any failure is logged and loading goes on.
                var wtb = VisualUtils.FindDescendant(this, typeof(WindowTitleBarButton)) as WindowTitleBarButton;
                if (wtb != null && wtb.Name == "HelpButton")
                {
                    wtb.Click += helpBtn_Click;
                }
            }
            catch (Exception x)
            {
                Alerts.Debug(x);
            }
            // Layout restore and window reopening both depend on this same setting.
            if (Settings.Default.SaveWindowPlacemenets)
            {
                windowStatePersistence.LoadState(MainRibbon, DockingManager);
            }

            DocumentContainer manager = DockingManager.DocContainer as DocumentContainer;
            if (manager != null)
            {
                manager.CanMDIMaximize = false;
            }
            if (Settings.Default.SaveWindowPlacemenets)
            {
                try
                {
                    // Each Name is made into the type "BeldaZa.Views." + Name in the BeldaZa
                    // assembly, so a TypeName must match a class in that namespace that has a
                    // public parameterless constructor. One failure ends the loop and skips the
                    // windows still to come.
                    foreach (Placement item in Settings.Default.WindowPlacements.List.Where(x => x.Open).OrderByDescending(x => x.Name))
                    {
                        // CreateInstance with an assembly name returns an ObjectHandle whose
                        // Unwrap gives the new object. Windows are reopened in descending name
                        // order, so "Statistics" comes before "Loans", and they go through
                        // CreateWindow so that stored bounds and SingleInstance still apply.
                        ObjectHandle o = Activator.CreateInstance("BeldaZa", "BeldaZa.Views." + item.Name);
                        this.CreateWindow((DescribedWindow)o.Unwrap());
                    }
                }
                catch (Exception x)
                {
                    Alerts.Debug(x);
                }
            }
        }

        /// <summary>
        /// The handler is async void and returns to WPF at its first await, so e.Cancel must be set
        /// before the await; setting it afterwards would have no effect.
        /// </summary>
        private async void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // A reset restart or an earlier cleanup skips all saving.
            if (resetRequested || _alreadyCleanedUp) return;
            windowStatePersistence.SaveState(MainRibbon, DockingManager);
            foreach (var item in DockingManager.Children)
            {
                // Only windows in Document state are marked open here. Docked or floating children
                // leave their stored placement as it was.
                // Windows the restore cannot rebuild (no parameterless constructor) are not saved as open.
                if (item is DescribedWindow w && DockingManager.GetState(w) == DockState.Document && w.GetType().GetConstructor(Type.EmptyTypes) != null)
                {
                    // Stores the window's current MDI bounds under its TypeName with open set;
                    // windows closed earlier already hold open: false from CloseDocumentWindow.
                    Settings.Default.WindowPlacements.Set(w.TypeName,
                        DocumentContainer.GetMDIBounds(w),
                        open: true);
                }
            }

            Settings.Default.Save();
            MainViewModel viewModel = (MainViewModel)DataContext;

            if (compactDbRequested)
            {
                // Compaction runs synchronously during the close and only when it was requested in
                // this session.
                viewModel.CompactDb();
            }
            // The flag is set before the close may be cancelled, so the next Closing event passes
            // straight through.
            _alreadyCleanedUp = true;

            // An upload happens only when the setting is on and data has changed. The close is
            // cancelled, the window hidden, and the upload method is awaited; this handler does
            // not close the window itself.
            if (Settings.Default.AutoUploadOnExit && App.Operations.DataHasChanged)
            {
                e.Cancel = true;
                this.Hide();
                await viewModel.TryUploadDbAndExitAsync();
            }
        }

        /// <summary>
        /// This path only removes the window; its stored placement, including the open flag, is
        /// left as it was.
        /// </summary>
        private void dockingManager_WindowClosing(object sender, WindowClosingEventArgs e)
        {
            if (e.TargetItem is DescribedWindow)
            {
                DockingManager.Children.Remove(e.TargetItem);
            }
        }

        /// <summary>
        /// The close button path goes through CloseDocumentWindow, which records the window as
        /// closed before removing it.
        /// </summary>
        private void dockingManager_CloseButtonClick(object sender, CloseButtonEventArgs e)
        {
            if (e.TargetItem is DescribedWindow)
            {
                CloseDocumentWindow((FrameworkElement)e.TargetItem);
            }
        }

        /// <summary>
        /// Static so that any code can close a document window; the host is found through
        /// Application.Current.MainWindow. It stores open: false with the current bounds, so a
        /// later CreateWindow reuses the size and position while the restore on load skips the
        /// window. A window that is not a DescribedWindow is still removed; the mismatch is only
        /// logged.
        /// </summary>
        public static void CloseDocumentWindow(FrameworkElement w)
        {
            DescribedWindow describedWindow = w as DescribedWindow;
            if (describedWindow != null)
            {
                Settings.Default.WindowPlacements.Set(describedWindow.TypeName, DocumentContainer.GetMDIBounds(w), open: false);
            }
            else
            {
                Alerts.Debug(string.Format("{0} is not {1}", w.GetType(), nameof(DescribedWindow)));
            }

            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.DockingManager.Children.Remove(w);
            }
            else
            {
                Alerts.Debug("Can not find mainwindow");
            }
        }

        /// <summary>
        /// MDI minimize and resize follow the new window's CanBeResized, and the print button
        /// follows CanBePrinted; a change to any other kind of window leaves the previous values in
        /// place.
        /// </summary>
        private void DockingManager_OnActiveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentContainer docContainer = DockingManager.DocContainer as DocumentContainer;
            if (docContainer != null && e.NewValue is DescribedWindow dwin)
            {
                docContainer.CanMDIMinimize =
                    docContainer.IsAllowMDIResize = dwin.CanBeResized;
                PrintRibbonButton.IsEnabled = dwin.CanBePrinted;
            }
        }

        // general method
        internal void CreateWindow(DescribedWindow dw)
        {
            // TypeNames are matched case-insensitively; when a match is open, that window is
            // focused and dw is dropped without being added.
            if (dw.SingleInstance)
            {
                foreach (object item in DockingManager.Children)
                {
                    if (item is DescribedWindow dwin && string.Equals(dwin.TypeName, dw.TypeName, StringComparison.OrdinalIgnoreCase))
                    {
                        // A window of the same type is already open, focus it instead.
                        dwin.Focus();
                        dwin.FixFocus();
                        return;
                    }
                }
            }
            if (dw.InheritsDataContext)
            {
                dw.DataContext = DataContext;
            }

            try
            {
                // Stored bounds win. Otherwise the window is placed at the origin with its initial
                // size, e.g. an Occasions window with no stored entry gets Rect(0, 0, 550,
                // InitialHeight). A failure is logged and the window is still added.
                Rect dockBounds = Settings.Default.WindowPlacements.Get(dw.TypeName)?.Rect
                    ?? new Rect(0.0, 0.0, dw.InitialWidth, dw.InitialHeight);
                DocumentContainer.SetMDIBounds(dw, dockBounds);
            }
            catch (Exception x)
            {
                Alerts.Debug(x);
            }
            
            // Window will be added documentContainer
            try
            {
                // The window is added first and then made active, since it must be in Children
                // before it can become the active window.
                DockingManager.Children.Add(dw);
                
                // Active window is here and we need to fix focus.
                DockingManager.ActiveWindow = dw;
            }
            catch (Exception x)
            {
                Alerts.Error(x);
            }
            finally
            {
                // FixFocus runs even when adding failed.
                dw.FixFocus();
            }
        }

        #region EventHandler

        /// <summary>
        /// Each click builds a new window; for a single-instance type, CreateWindow drops it when
        /// one is already open.
        /// </summary>
        private void Accounts_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new EditAccounts());
        }

        private void Classes_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new EditClasses());
        }

        private void Categories_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new EditCategories());
        }

        private void Items_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new EditItems());
        }

        private void AddTransaction_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new AddTransaction());
        }

        private void ListTransaction_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new ListTransaction());
        }

        private void Loans_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new Loans());
        }

        private void Funds_OnClick(object sender, RoutedEventArgs e)
        {
            CreateWindow(new ViewFunds());
        }

        private void Statistics_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new Statistics());
        }

        private void Archive_OnClick(object sender, RoutedEventArgs e)
        {
            // Checked again at click time, because the button's visibility was decided only at
            // startup.
            if (File.Exists(App.ArchivePath))
            {
                this.CreateWindow(new ViewArchive());
            }
        }

        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            // The version shown is Major.Minor of the executing assembly, e.g. "1.2" for 1.2.3.4.
            AssemblyName info = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            AboutWindow a = new AboutWindow(new AboutSettings()
            {
                CompanyName = "Northwind Apps",
                ProgramName = "PersonalFinanceKeeper",
                Version = "PersonalFinanceKeeper " + info.Version.Major + "." + info.Version.Minor,
                SalesEmail = "sales@northwind.example",
                SalesPhone = "",
                SupportEmail = "support@northwind.example",
                WebSite = "http://www.northwind.example",
                LicenseStatus = WpfApp1.LicenseManager.GetLicenseInfo()
            }) { Owner = sender as Window };
            a.ShowDialog();

            // Called after the modal about box closes, with the same owner argument.
            WpfApp1.LicenseManager.Register(sender as Window);
        }

        private void ResetWindowLayout_OnClick(object sender, RoutedEventArgs e)
        {
            // The flag is set first, so the Closing event raised by Shutdown skips saving.
            // Clearing the placements means no window reopens after the restart; Restart starts a
            // new instance and Shutdown then ends this one.
            if (Alerts.Ask("This will restart the application, continue?"))
            {
                resetRequested = true;
                windowStatePersistence.ResetState(MainRibbon, DockingManager);

                Settings.Default.WindowPlacements.List.Clear();
                Settings.Default.Save();
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
        }

        private void Export_OnClick(object sender, RoutedEventArgs e)
        {
            // Export and Print act only on an active DescribedWindow that allows printing; a null
            // or empty path from Export shows no message.
            DescribedWindow window = DockingManager.ActiveWindow as DescribedWindow;
            if (window == null || !window.CanBePrinted)
            {
                return;
            }

            try
            {
                string path = window.Export();
                if (!string.IsNullOrEmpty(path))
                {
                    Alerts.Info("'" + path + "' saved", false);
                }
            }
            catch (Exception x)
            {
                Alerts.Error(x);
            }
        }

        private void Print_OnClick(object sender, RoutedEventArgs e)
        {
            DescribedWindow window = DockingManager.ActiveWindow as DescribedWindow;
            if (window == null || !window.CanBePrinted)
            {
                return;
            }

            try
            {
                window.Print();
            }
            catch (Exception x)
            {
                Alerts.Error(x);
            }
        }

        private void Occasions_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new Occasions());
        }

        private void ExchangeRates_OnClick(object sender, RoutedEventArgs e)
        {
            this.CreateWindow(new ExchangeRates());
        }

        private void Readme_OnClick(object sender, RoutedEventArgs e)
        {
            // The readme is read from the executable's directory and shown in a modeless,
            // read-only viewer.
            string path = Path.Combine(AppInfo.GetInstance().ExeDirectory, "readme.txt");
            if (File.Exists(path))
            {
                TextViewerWindow t = new TextViewerWindow
                {
                    WindowTitle = "BeldaZa ReadMe",
                    WindowText = File.ReadAllText(path),
                    IsTextReadOnly = true
                };
                t.Show();
            }
            else
            {
                Alerts.Error("Can not find readme file, please reinstall application");
            }
        }

        private void ChangePassword_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog gets a check that tests a candidate password against the database at
            // App.DbPath; GetValueOrDefault treats a null result as cancel, so only an OK passes
            // the old password, the new password and Verb to the view model.
            SetPassword setPassword = new SetPassword(p => Operations.CheckPassword(App.DbPath, p));
            var result = setPassword.ShowDialog();
            if (result.GetValueOrDefault())
            {
                ((MainViewModel)DataContext).ChangePassword(setPassword.OldPassword, setPassword.NewPassword, setPassword.Verb);
            }
        }

        private void CompactDb_OnClick(object sender, RoutedEventArgs e)
        {
            // Only sets the flag; nothing is compacted until the application exits.
            this.compactDbRequested = true;
            Alerts.Info("Database will be compacted on application exit", false);
        }

        private void CloudOperations_OnClick(object sender, RoutedEventArgs e)
        {
           // Cloud sync is modal with this window as owner, while the file encryptor below is
           // modeless.
           var d = new CloudSync();
            {
                d.Owner = this;
                d.ShowDialog();
            }
        }

        private void FileEncryptor_OnClick(object sender, RoutedEventArgs e)
        {
            var d = new FileEncryptor();
            {
                d.Owner = this;
                d.Show();
            }
        }

        private void Evaluator_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Return in the evaluator box runs the view model's EvaluateCommand.
            if (e.Key == Key.Return)
            {
                ((MainViewModel)DataContext).EvaluateCommand.Execute();
            }
        }
        #endregion
    }
}
