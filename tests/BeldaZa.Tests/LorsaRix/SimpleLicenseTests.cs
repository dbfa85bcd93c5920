/*
 * Tests that SimpleLicense refuses malformed, missing and bad keys. Keys are tied to the GUID
 * attribute of a program assembly, so each test builds a small assembly carrying that attribute,
 * saves it into a fresh temp folder and deletes the folder afterwards. The license reads and
 * deletes its key file in a subfolder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    /// <summary>Only refusals: no key is ever made here.</summary>
    public class SimpleLicenseTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("lrx").FullName;
        readonly SimpleLicense lic;

        public SimpleLicenseTests()
        {
            // A program assembly carrying the application GUID the key is tied to
            var app = new PersistedAssemblyBuilder(new AssemblyName("App"), typeof(object).Assembly);
            // GuidAttribute has a single string constructor, which is the one looked up here.
            app.SetCustomAttribute(new CustomAttributeBuilder(typeof(GuidAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "6f1c2b9e-3d4a-4e5f-8a7b-9c0d1e2f3a4b" }));
            app.DefineDynamicModule("App");
            // The assembly is saved to disk because SimpleLicense receives a file path, not an
            // Assembly.
            app.Save(Path.Combine(dir, "App.exe"));
            lic = new SimpleLicense(Path.Combine(dir, "App.exe"), Path.Combine(dir, "sub", "key.lic"));
        }

        public void Dispose() => Directory.Delete(dir, true);

        [Theory]
        [InlineData(null)]
        [InlineData("no separator")]
        [InlineData("not*base64-abc")]
        public void MalformedKeyIsRefused(string key)
        {
            // A refusal also leaves IsValid false and Licensee an empty string rather than null.
            Assert.False(lic.FromString(key));
            Assert.False(lic.IsValid);
            Assert.Equal("", lic.Licensee);
        }

        [Fact]
        public void MissingOrBadKeyFileIsRefused()
        {
            Assert.True(Directory.Exists(Path.Combine(dir, "sub"))); // made for the key file
            Assert.False(lic.FromFile());
            // A well-formed key with a separator still fails the check when read from the file.
            File.WriteAllText(lic.LicenseFile, "QUJDREVGR0g=-abc");
            Assert.False(lic.FromFile());
            // Delete reports success and removes the file.
            Assert.True(lic.Delete());
            Assert.False(File.Exists(lic.LicenseFile));
        }
    }
}
