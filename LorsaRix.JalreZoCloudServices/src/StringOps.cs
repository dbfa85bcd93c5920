/*
 * Static helpers that treat text as newline-separated lines. They join and split lines with
 * Environment.NewLine, compare strings and string collections with null treated like empty, and
 * normalize or ignore line-ending differences. The two regexes are static fields shared by every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LorsaRix.JalreZoCloudServices
{
    public static class StringOps
    {
        public static string Join(IEnumerable<string> l)
        {
            if (l == null) { return ""; }

            return string.Join(Environment.NewLine, l);
        }

        public static string[] Split(string s)
        {
            if (string.IsNullOrEmpty(s)) { return new string[0]; }

            // Empty entries are dropped, so with a CRLF newline "a\r\n\r\nb" yields ["a","b"]; a
            // Split followed by Join loses blank lines.
            return s.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void AddRange(List<string> list, IEnumerable<string> r)
        {
            if (r != null)
            {
                list.AddRange(r);
            }
        }

        public static bool SameString(string s1, string s2)
        {
            return string.Equals(s1 ?? "", s2 ?? "", StringComparison.CurrentCulture);
        }

        public static bool SameContents(IEnumerable<string> list1, IEnumerable<string> list2)
        {
            if (list1 == null && list2 == null) { return true; }
            else if (list1 == null || list2 == null) { return false; }

            // Order and repeat counts are ignored and null or empty entries are skipped, so
            // {"a","a",""} matches {"a"}.
            if (list1.All(x => string.IsNullOrEmpty(x) || list2.Contains(x, StringComparer.CurrentCulture))
                && list2.All(x => string.IsNullOrEmpty(x) || list1.Contains(x, StringComparer.CurrentCulture)))
            {
                return true;
            }

            return false;
        }

        #region line ending

        public static bool EqualsIgnoringLineEnding(string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1))
            {
                return string.IsNullOrEmpty(s2);
            }
            else if (string.IsNullOrEmpty(s2))
            {
                return false;
            }

            // Each run of CR/LF characters becomes one space before an ordinal comparison, so
            // "a\r\nb" equals both "a\nb" and "a\n\nb".
            return string.Equals(
                leRegex.Replace(s1, " "),
                leRegex.Replace(s2, " "));
        }

        public static string FixLineEnding(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            // Only LF and CRLF are rewritten; a lone CR is left unchanged.
            return leFixRegex.Replace(s, Environment.NewLine);
        }

        private static readonly Regex leRegex = new Regex(@"[\r\n]+");

        private static readonly Regex leFixRegex = new Regex(@"\r?\n");

        #endregion line ending
    }
}
