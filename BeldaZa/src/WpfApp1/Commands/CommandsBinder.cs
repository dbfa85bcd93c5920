/*
 * Each Bind method adds one CommandBinding to the window it is given, so a window handles only the
 * commands it was passed to. About and Register are custom routed commands for menus and buttons
 * to reference. Exit and help reuse the built-in ApplicationCommands.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using LorsaRix.MelveRio;
using LorsaRix_Common_WPF;

namespace WpfApp1.Commands
{
    /// <summary>
    /// Binds the program-wide commands (exit, about, register, help) to a window.
    /// </summary>
    public static class CommandsBinder
    {
        public static readonly RoutedUICommand About = new RoutedUICommand("About", nameof(About), typeof(CommandsBinder));

        public static readonly RoutedUICommand Register = new RoutedUICommand("Register", nameof(Register), typeof(CommandsBinder));

        public static void BindExitCommand(Window w)
        {
            // Closes the window the binding was added to, not the source of the command.
            w.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => w.Close()));
        }

        public static void BindAboutCommand(Window w)
        {
            w.CommandBindings.Add(new CommandBinding(About, (s, e) =>
            {
                AppInfo ai = AppInfo.GetInstance();
                // Shown modally and owned by w; the version line puts the product name before the
                // version.
                new AboutWindow(new AboutSettings
                {
                    CompanyName = ai.Company,
                    ProgramName = ai.ProductName,
                    Version = ai.ProductName + " " + ai.AppVersion,
                    LicenseStatus = LicenseManager.GetLicenseInfo()
                }) { Owner = w }.ShowDialog();
            }));
        }

        public static void BindRegisterCommand(Window w)
        {
            w.CommandBindings.Add(new CommandBinding(Register, (s, e) => LicenseManager.Register(w)));
        }

        /// <summary>
        /// Help shows the readme.txt beside the program.
        /// </summary>
        public static void BindHelpCommand(Window w)
        {
            w.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, (s, e) =>
            {
                // Built from the program's directory rather than the current working directory.
                string path = Path.Combine(AppInfo.GetInstance().ExeDirectory, "readme.txt");
                // Shown modeless, so help can stay open while the owner is used.
                if (File.Exists(path))
                    new TextViewerWindow { WindowTitle = "Help", WindowText = File.ReadAllText(path), IsTextReadOnly = true, Owner = w }.Show();
                else
                    Alerts.Error("Can not find readme file, please reinstall application");
            }));
        }
    }
}
