using System.IO;
using LorsaRix.MelveRio;

namespace WpfApp1
{
    /// <summary>
    /// Licence check over SimpleLicense, keyed on this program's [assembly: Guid] and assembly name.
    /// A key is only ever checked and stored here, never made. (The windows' part is in
    /// LicenseManager.Wpf.cs; this part has no WPF, so tests compile it by link.)
    /// </summary>
    public static partial class LicenseManager
    {
        /// <summary>
        /// Where the accepted key is stored.
        /// </summary>
        internal static string KeyFile { get; set; } = Path.Combine(AppInfo.GetInstance().UserDirectory, "BeldaZa.key");

        private static SimpleLicense NewLicense() => new SimpleLicense(typeof(LicenseManager).Assembly.Location, KeyFile);

        /// <summary>
        /// True when the stored key is valid for this program.
        /// </summary>
        internal static bool HasValidKey() => NewLicense().FromFile();

        /// <summary>
        /// Stores the key when it is valid for this program; false (nothing stored) otherwise.
        /// </summary>
        internal static bool TryRegister(string key)
        {
            SimpleLicense lic = NewLicense();
            return lic.FromString(key?.Trim()) && lic.Save();
        }

        public static string GetLicenseInfo()
        {
            SimpleLicense lic = NewLicense();
            return lic.FromFile() ? "Registered to " + lic.Licensee : "Unregistered";
        }
    }
}
