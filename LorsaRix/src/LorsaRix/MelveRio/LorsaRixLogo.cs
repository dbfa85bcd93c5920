using LorsaRix.MelveRio.Properties;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// A property despite its name; each access reads Resources.logo again.
    /// </summary>
    public static class LorsaRixLogo
    {
        /// <summary>
        /// Get the byte array of the logo
        /// </summary>
        public static byte[] GetBytes => Resources.logo;
    }
}
