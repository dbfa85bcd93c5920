// Stand-in for Syncfusion.Licensing (part of a paid component library that is not served).
// It validates nothing and accepts nothing: it only keeps the key it is given.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string key)
        {
            RegisteredKey = key;
        }
    }
}
