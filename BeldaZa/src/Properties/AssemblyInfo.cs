using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("Personal Finance Keeper")]
[assembly: AssemblyDescription("")]
// The company names the user folder (AppInfo.UserDirectory: %AppData%\NorthwindApps\BeldaZa\).
[assembly: AssemblyCompany("Northwind Apps")]
[assembly: AssemblyProduct("BeldaZa")]
[assembly: AssemblyCopyright("Copyright © Northwind Apps")]
[assembly: ComVisible(false)]

// The licence key check (SimpleLicense) and the file encryption IV (AppInfo.AppGuid) are keyed on
// this GUID. It was made new for this build, so keys and .zem files of other builds do not match.
[assembly: Guid("237f5f9d-ce7a-41e1-ab6e-abb080f6bb31")]

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: AssemblyVersion("8.0.0.0")]
[assembly: AssemblyFileVersion("8.0.0.0")]
