using System.Windows;
using LorsaRix.JalreZoWpfLib;
using LorsaRix.MelveRio;

namespace WpfApp1
{
    public static partial class LicenseManager
    {
        /// <summary>
        /// Runs at every start: without a valid stored key the registration dialog is shown, and
        /// the program closes when no valid key is entered or the check fails.
        /// </summary>
        public static void CheckLicense(Window owner)
        {
            try
            {
                if (HasValidKey() || Register(owner))
                    return;
            }
            catch (System.Exception x)
            {
                Alerts.Error(x);
            }
            Alerts.Error("No valid licence key; the program closes");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Asks for a licence key until a valid one is entered (stored) or the dialog is cancelled.
        /// Returns whether a valid key is stored.
        /// </summary>
        public static bool Register(Window owner)
        {
            if (HasValidKey())
            {
                Alerts.Info(GetLicenseInfo());
                return true;
            }
            while (true)
            {
                var dlg = new LineEditorWindow { WindowTitle = "Register: enter your licence key", WindowText = "" };
                if (owner != null && owner.IsVisible)
                    dlg.Owner = owner;
                if (dlg.ShowDialog() != true)
                    return false;
                if (TryRegister(dlg.WindowText))
                {
                    Alerts.Info(GetLicenseInfo());
                    return true;
                }
                Alerts.Error("Invalid licence key");
            }
        }
    }
}
