using System.Text.RegularExpressions;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Reusable regex whose last match gives its capture groups by index: this[0] is group 1
    /// </summary>
    public class RegexCaptures
    {
        private readonly Regex regex;
        private Match match;

        public RegexCaptures(string pattern, RegexOptions options = RegexOptions.None)
        {
            regex = new Regex(pattern, options);
        }

        public bool IsMatched => match?.Success ?? false;

        /// <summary>Capture group i + 1 of the last match, null when there is no match or no such group</summary>
        public string this[int i] => IsMatched && i + 1 < match.Groups.Count ? match.Groups[i + 1].Value : null;

        public bool Match(string input)
        {
            match = regex.Match(input);
            return match.Success;
        }

        /// <summary>Group 1 of the first match of pattern in input, null when nothing matches</summary>
        public static string ExtractOne(string pattern, string input)
        {
            var rc = new RegexCaptures(pattern);
            rc.Match(input);
            return rc[0];
        }
    }
}
