/*
 * Tests that the app's static LicenseManager refuses absent and malformed keys and writes no key
 * file for a refused one. The key path is pointed at a unique temp folder, which is deleted
 * afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WpfApp1;
using Xunit;

// SimpleLicense keys the check on the assembly's Guid; the linked LicenseManager reads this one.
[assembly: Guid("5782e90f-6419-4c56-92b4-6003e9fccc52")]

namespace BeldaZa.Tests.Program
{
    public class LicenseManagerTests
    {
        [Fact]
        public void MissingOrMalformedKeyIsRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), "beldaza-lic-" + Guid.NewGuid().ToString("N"));
            // KeyFile is static, so the test sets its own path before any call.
            LicenseManager.KeyFile = Path.Combine(dir, "BeldaZa.key");
            try
            {
                Assert.False(LicenseManager.HasValidKey());
                Assert.False(LicenseManager.TryRegister("not a key"));
                Assert.False(LicenseManager.TryRegister("QUJDREVGR0g=-x"));
                // Refused registrations leave no key file behind.
                Assert.False(File.Exists(LicenseManager.KeyFile));

                // The folder already exists here, since WriteAllText does not create folders.
                File.WriteAllText(LicenseManager.KeyFile, "QUJDREVGR0g=-x");
                Assert.False(LicenseManager.HasValidKey());
                // An unreadable key file reports the license as "Unregistered".
                Assert.Equal("Unregistered", LicenseManager.GetLicenseInfo());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
