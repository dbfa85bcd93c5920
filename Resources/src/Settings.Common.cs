/*
 * Holds the per-user settings that CommonSettings keeps in Common.ini.
 */
using LorsaRix.MelveRio;

namespace Resources
{
    public class Settings
    {
        public string Theme { get; set; }
    }
}
