/*
 * Finds theme DLLs beside the executable and keeps the saved theme set to one of them. The static
 * constructor builds AvailableThemes once and may reset and save the stored theme. SelectedTheme
 * accepts only listed names, and SelectedVisualStyle maps the stored name back to its style name.
 */
using LorsaRix.MelveRio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace Resources
{
    public static class ThemeManager
    {
        static Dictionary<string, string> ThemeNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"Light", "Office2013LightGray" },
                {"Silver", "Office2010Silver" },
                {"Gray", "Office2016DarkGray" },
                {"Blue", "Office2016White" },
                {"Dark", "Blend" },
                {"Lime", "Lime" },
                {"Saffron", "Saffron" },
            };
        public static List<string> AvailableThemes { get; }

        static ThemeManager()
        {
            AvailableThemes = new List<string>();
            try
            {
                // Group 1 is the word between "Themes." and the next dot:
                // A.Themes.Office2016White.B.dll gives Office2016White, while
                // A.Themes.Office2016White.dll is skipped.
                var themeFileRegex = new Regex("Themes\\.(\\w+)\\.");

                foreach (var file in Directory.EnumerateFiles(AppInfo.GetInstance().ExeDirectory, "*.Themes.*.dll"))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    var match = themeFileRegex.Match(name);
                    // Style names are reverse-mapped to friendly names, so Office2016White is
                    // listed as Blue, and a style with no entry keeps its own name.
                    if (match.Success)
                        AvailableThemes.Add(ThemeNameMap.Where(x => x.Value == match.Groups[1].Value).Select(x => x.Key).SingleOrDefault() ?? match.Groups[1].Value);
                }

                // With no themes installed the stored theme is cleared, so SelectedVisualStyle
                // returns null.
                if (AvailableThemes.Count == 0)
                {
                    CommonSettings.Values.Theme = "";
                    CommonSettings.Save();
                }
                else if (string.IsNullOrEmpty(CommonSettings.Values.Theme) || !AvailableThemes.Contains(CommonSettings.Values.Theme))
                {
                    // A missing or unlisted saved theme falls back to the first file found.
                    CommonSettings.Values.Theme = AvailableThemes[0];
                    CommonSettings.Save();
                }
            }
            catch (Exception e)
            {
                Alerts.Debug("Error checking for installed themes: " + e.Message);
            }
        }

        public static string SelectedTheme
        {
            get { return CommonSettings.Values.Theme; }
            set
            {
                // Case is ignored here, so "dark" over a stored "Dark" changes nothing, but the
                // Contains check below is case-sensitive.
                if (!string.Equals(CommonSettings.Values.Theme, value, StringComparison.OrdinalIgnoreCase))
                {
                    if (!AvailableThemes.Contains(value))
                        Alerts.Debug("Unknown theme " + value);
                    else
                    {
                        CommonSettings.Values.Theme = value;
                        CommonSettings.Save();
                    }
                }
            }
        }

        public static string SelectedVisualStyle
        {
            get
            {
                if (string.IsNullOrEmpty(CommonSettings.Values.Theme))
                    return null;
                // A friendly name maps to its style name, so Blue gives Office2016White; any other
                // stored name is returned as is.
                if (ThemeNameMap.ContainsKey(CommonSettings.Values.Theme))
                    return ThemeNameMap[CommonSettings.Values.Theme];
                return CommonSettings.Values.Theme;
            }
        }
    }
}
