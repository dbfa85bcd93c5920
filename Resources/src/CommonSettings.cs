/*
 * Keeps the shared per-user settings in Common.ini, inside the application-data folder under the
 * company name and PhotoSelector. It also registers the Syncfusion license. Callers change Values,
 * then call Save to write them back.
 */
using System;
using System.IO;
using System.IO.Compression;
using LorsaRix.MelveRio;
using Syncfusion.Licensing;

namespace Resources
{
    public static class CommonSettings
    {
        const string ExeName = "PhotoSelector";
        static readonly string _userDir;
        public static string UserDir => _userDir;
        static readonly SettingsHandler<Settings> settingsHandler;
        public static Settings Values { get { return settingsHandler.Settings; } }

        /// <summary>
        /// Runs the first time any member is touched, so the folder path, the settings load and the
        /// license registration all happen before the first read of Values.
        /// </summary>
        static CommonSettings()
        {
            _userDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.GetInstance().TxtCompanyName, ExeName);
            settingsHandler = new SettingsHandler<Settings>(Path.Combine(_userDir, "Common.ini"), false);

            SyncfusionLicenseProvider.RegisterLicense(Cryptography.Decrypt("ENCRYPTED_SYNCFUSION_LICENSE_KEY", ExeName, "CommonSettings"));
        }

        public static void Save()
        {
            settingsHandler.Save(false);
        }
    }
}
