using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Globalization;
using System.Reflection;

namespace LorsaRix.MelveRio
{
    public static class ExtensionMethods
    {
        #region StringExtensions
        // General regexes
        static readonly Lazy<Regex> nonWReg = new Lazy<Regex>(() => new Regex(@"[^\w\s]", RegexOptions.Compiled));
        /// <summary>
        /// Both patterns are compiled on first use only. extraSpaceReg matches runs of two or more
        /// whitespace characters, which ReduceText collapses to one space; nonWReg matches any
        /// character that is neither a word character nor whitespace.
        /// </summary>
        static readonly Lazy<Regex> extraSpaceReg = new Lazy<Regex>(() => new Regex(@"\s{2,}", RegexOptions.Compiled));
        #endregion

        #region General
        /// <summary>
        /// Default tolerance for Equals when none is passed. It is public and mutable, so changing
        /// it affects every caller that omits epsilon.
        /// </summary>
        public static double Epsilon = 0.000001;
        #endregion

        #region Dictionary
        /// <summary>
        /// Arguments alternate key, value. For example SSDB("a", "1", "b", "2") gives {a: "1", b:
        /// "2"}.
        /// </summary>
        public static Dictionary<string, string> SSDB(params string[] args)
        {
            return TTDB(args);
        }

        public static Dictionary<object, object> OODB(params object[] args)
        {
            return TTDB(args);
        }

        /// <summary>
        /// An odd argument count throws ArgumentException. A repeated key keeps its first value, so
        /// ("a", "1", "a", "2") gives {a: "1"}.
        /// </summary>
        private static Dictionary<T, T> TTDB<T>(params T[] args)
        {
            var d = new Dictionary<T, T>();
            if (args.Length % 2 != 0)
                throw new ArgumentException("Must have even number of arguments to build a dictionary");
            // After the even-length check, i + 1 is always a valid index.
            for (int i = 0; i < args.Length - 1; i += 2)
                if (!d.ContainsKey(args[i]))
                    d.Add(args[i], args[i + 1]);
            return d;
        }

        /// <summary>
        /// Build a String-Object Dictionary from a list of objects seen as a list of &lt;string, object&gt; pair where
        /// one position contains a string and the following position object is added to the dictionary
        /// </summary>
        /// <param name="args">Object list</param>
        /// <returns></returns>
        public static Dictionary<string, object> SODB(params object[] args)
        {
            // Same pairing as TTDB, except that a pair whose key is not a string is skipped
            // together with its value. A repeated key keeps its first value.
            var d = new Dictionary<string, object>();
            if (args.Length % 2 != 0)
                throw new ArgumentException("Must have even number of arguments to build a dictionary");
            for (int i = 0; i < args.Length-1; i += 2)
                if (args[i] is string s && !d.ContainsKey(s))
                    d.Add(s, args[i + 1]);
            return d;
        }

        /// <summary>
        /// Create a object-object dictionary by analazing a given object, key list without '@' is a property
        /// name, list with '@' is a column name
        /// </summary>
        /// <param name="o">Object to create dictionary</param>
        /// <param name="keys">List of property or db column name strings</param>
        /// <returns></returns>
        public static Dictionary<string, object> DSODB(object o, params string[] keys)
        {
            // Result keys are the properties' real names, not the keys as passed.
            var d = new Dictionary<string, object>();
            Type t = o.GetType();
            // With no keys, every public property of the runtime type is read.
            if (keys.Length > 0)
                foreach (string k in keys)
                {
                    // '@' is stripped and the name is looked up ignoring case, so "@userId" finds
                    // "UserId". GetProperty returns null for an unknown name, and the next line
                    // then throws NullReferenceException.
                    var pi = t.GetProperty(k.Replace("@","").Capitalize(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase);
                    d[pi.Name] = pi.GetValue(o, null);
                }
            else
            {
                var props = t.GetProperties();
                for (int i = 0; i < props.Length; ++i)
                {
                    d[props[i].Name] = props[i].GetValue(o, null);
                }
            }
            return d;
        }


        /* Create a object-object dictionary by analazing a given object and key list
         * Key list may separated by comma,semicolon, space or new lines */
        /// <summary>
        /// Create a object-object dictionary by analazing a given object, key list without '@' is a property
        /// name, list with '@' is a column name. Key list may separated by comma, semicolon, or space
        /// </summary>
        /// <param name="o">Object to create dictionary</param>
        /// <param name="keys">String of property or db column names that can be separated by comma, semicolon or space</param>
        /// <returns></returns>
        public static Dictionary<string, object> DSlODB(object o, string keys)
        {
            // Splits on runs of commas, semicolons and whitespace and drops empty pieces. For
            // example " id, name;@age " gives ["id", "name", "@age"].
            return DSODB(o, Regex.Split(keys, @"[,;\s]+").Where(k => k.Length > 0).ToArray());
        }
        #endregion

        /// <summary>
        /// The first character is uppercased and, unless keepExistingUpercase is set, the rest is
        /// lowercased: "hELLO" gives "Hello", or "HELLO" with the flag. Both use the current
        /// culture.
        /// </summary>
        public static string Capitalize(this string s, bool keepExistingUpercase = false)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (s.Length == 1)
                return s.ToUpper();

            return s.Substring(0, 1).ToUpper() + (keepExistingUpercase ? s.Substring(1) : s.Substring(1).ToLower());
        }
        
        /// <summary>
        /// This convert a string to PascalCase, not lower case separated
        /// </summary>
        /// <param name="s">The string to apply PascalCase</param>
        /// <param name="keepExistingUpercase">We keep or not uppercased words or letters</param>
        /// <returns></returns>
        public static string PascalCase(this string s, bool keepExistingUpercase = false)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (s.Length == 1)
                return s.ToUpper();

            // Each '_' or whitespace followed by a lowercase letter becomes that letter
            // uppercased, so "my_file name" gives "MyFileName". With keepExistingUpercase,
            // "my_File" stays "my_File", because an uppercase letter after '_' does not match the
            // pattern.
            return s.Substring(0, 1).ToUpper() + Regex.Replace(keepExistingUpercase ? s.Substring(1) : s.Substring(1).ToLower(),
                                            @"[_\s]\p{Ll}",
                                            m => m.ToString().Substring(1).ToUpper());
        }

        public static string TitleCase(this string s, bool keepExistingUpercase = false)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (s.Length == 1)
                return s.ToUpper();

            // Uppercases every lowercase letter that starts a word. Word boundaries include
            // punctuation, so "hello world-wide" gives "Hello World-Wide".
            return Regex.Replace(keepExistingUpercase ? s : s.ToLower(), @"\b\p{Ll}", m => m.ToString().ToUpper());
        }

        public static string ToSentence(this string s, string separator = " ")
        {
            if (string.IsNullOrEmpty(s))
                return s;
            if (s.Length == 1)
                return s.ToLower();

            // Every uppercase letter after the first character becomes separator plus its
            // lowercase form. "HelloWorld" gives "hello world" and "HTML" gives "h t m l".
            return s.Substring(0, 1).ToLower() + Regex.Replace(s.Substring(1),
                                            @"\p{Lu}",
                                            m => separator + m.Value.ToLower());
        }

        public static string RemoveDiacritics(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            // FormD splits an accented letter into its base letter and combining marks. The marks
            // are dropped and the rest is recomposed, so "café" gives "cafe". Letters with no
            // decomposition, such as "ø", are kept as they are.
            var normalizedString = s.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Get the grapheme clusters (characters) from a string
        /// </summary>
        /// <param name="s">The string</param>
        /// <returns></returns>
        public static IEnumerable<string> GraphemeClusters(this string s)
        {
            // A text element keeps a base character together with its combining marks. Because
            // this is an iterator, nothing runs, including the argument check, until the result is
            // enumerated.
            var enumerator = StringInfo.GetTextElementEnumerator(s);
            while (enumerator.MoveNext())
            {
                yield return (string)enumerator.Current;
            }
        }

        /// <summary>
        /// Reverse a string preserving grapheme clusters (diacritics)
        /// </summary>
        /// <param name="s">The string to revert</param>
        /// <returns></returns>
        public static string Reverse(this string s)
        {
            return String.Join("", GraphemeClusters(s).Reverse().ToArray());
        }

        /// <summary>
        /// Reduce text to make a dictionary entry, for example
        /// </summary>
        /// <param name="s">The string to reduce</param>
        /// <returns></returns>
        public static string ReduceText(this string s)
        {
            // Remove punctuation
            var sres = nonWReg.Value.Replace(s, "");
            // This removes multiple spaces between words, also those the punctuation stood between
            sres = extraSpaceReg.Value.Replace(sres.Trim(), " ");
            // Remove diacritics
            sres = sres.RemoveDiacritics();
            // To Lower
            return sres.ToLowerInvariant();
        }

        /// <summary>
        /// Yields consecutive pieces of spliceLength characters, and only the last piece may be
        /// shorter: "abcdefg" with 3 gives "abc", "def", "g". An empty string yields nothing.
        /// Because this is an iterator, the argument checks run only on first enumeration.
        /// </summary>
        public static IEnumerable<string> Splice(this string s, int spliceLength)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (spliceLength < 1)
                throw new ArgumentOutOfRangeException("spliceLength");
            if (s.Length == 0)
                yield break;
            int start = 0;
            // The loop stops once end reaches the length, so the final Substring never yields an
            // empty piece. Length 6 with size 3 gives "abc", "def".
            for (int end = spliceLength; end < s.Length; end += spliceLength)
            {
                yield return s.Substring(start, spliceLength);
                start = end;
            }
            yield return s.Substring(start);
        }
        #region Stringcollection
        /// <summary>
        /// Convert a string collection in a string list
        /// </summary>
        /// <param name="sc">String collection</param>
        /// <returns></returns>
        public static List<string> ToList(this StringCollection sc)
        {
            var l = new List<string>();

            foreach (string s in sc)
                l.Add(s);

            return l;
        }

        /// <summary>
        /// Convert a string collection in a string dictionary
        /// </summary>
        /// <param name="sc">String collection</param>
        /// <returns></returns>
        public static Dictionary<string, string> ToDictionary(this StringCollection sc)
        {
            var d = new Dictionary<string, string>();

            // Every value is an empty string. A duplicate entry in the collection makes Add throw
            // ArgumentException.
            foreach (string s in sc)
                d.Add(s, "");

            return d;
        }
        #endregion

        /// <summary>
        /// Messages run from outermost to innermost, one per line. Each outer level adds its own
        /// trailing newline, so A→B gives "A\nB\n" and A→B→C gives "A\nB\nC\n\n".
        /// </summary>
        public static string GetFullMessage(this Exception xcp)
        {
            if (xcp.InnerException == null)
                return xcp.Message;

            var sb = new StringBuilder();

            sb.AppendLine(xcp.Message);
            sb.AppendLine(GetFullMessage(xcp.InnerException));

            return sb.ToString();
        }

        /// <summary>
        /// The comparison is strict, so a difference of exactly epsilon is not equal. A NaN on
        /// either side always gives false.
        /// </summary>
        public static bool Equals(double d1, double d2, double? epsilon = null)
        {
            return Math.Abs(d1 - d2) < (epsilon ?? Epsilon);
        }
        #region File&Directory
        /// <summary>
        /// Picks random names until one does not exist yet. The returned path ends with a directory
        /// separator.
        /// </summary>
        public static string CreateTempDir()
        {
            string tempDir;
            do
            {
                tempDir = $"{Path.GetTempPath()}{Path.DirectorySeparatorChar}{Path.GetRandomFileName()}{Path.DirectorySeparatorChar}";
            } while (Directory.Exists(tempDir));
            Directory.CreateDirectory(tempDir);
            return tempDir;
        }

        /// <summary>
        /// Get the files of a given location filtered by extensions
        /// </summary>
        /// <param name="dir">Location to start search</param>
        /// <param name="extensions">Lowercase extensions list with '.', eg: { ".jpg", ".png", ".bmp" }"</param>
        /// <param name="recursive">Enumerate subdirectories</param>
        public static IEnumerable<string> EnumerateFiles(string dir, IEnumerable extensions, bool recursive = false)
        {
            // Elements that are not strings are ignored.
            return EnumerateFiles(dir, extensions.OfType<string>(), recursive);
        }

        /// <summary>
        /// Get the files of a given location filtered by extensions
        /// </summary>
        /// <param name="dir">Location to start search</param>
        /// <param name="extensions">Lowercase extensions list with '.', eg: { ".jpg", ".png", ".bmp" }"</param>
        /// <param name="recursive">Enumerate subdirectories</param>
        public static IEnumerable<string> EnumerateFiles(string dir, IEnumerable<string> extensions, bool recursive = false)
        {
            // The extensions are materialized once, so the Any check below does not re-enumerate
            // the caller's sequence for every file.
            var extArray = extensions as string[] ?? extensions.ToArray();

            if (extArray.Length == 0)
                yield break;

            // With a single extension, matching is left to the platform's search pattern, so its
            // case and wildcard rules apply. With several extensions, every file is listed and its
            // extension is compared ignoring case.
            if (extArray.Length == 1)
            {
                string searchPattern = "*" + extArray[0];
                foreach (var item in Directory.EnumerateFiles(dir, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    yield return item;
                yield break;
            }

            foreach (string f in Directory.EnumerateFiles(dir, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                if (extArray.Any(x => string.Equals(x, Path.GetExtension(f), StringComparison.OrdinalIgnoreCase)))
                    yield return f;
        }
        #region Path management
        /* ISO 9660 file system only allows names up to 8 characters
         * HFS up to 31 characters because this is an extension
         * NTFS 255 */
        public const int MaxFilenameLength = 248; // 255 - MAX_PATH (260)
        public const int MaxPathLength = 260;
        /// <summary>
        /// String form of the separator, used by the Contains and EndsWith checks below.
        /// </summary>
        static readonly string dirSeparator = Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// File system case sensitiveness
        /// </summary>
        public static bool IsCaseSensitiveFileSystem
        {
            get
            {
                // The answer comes from the platform ID alone. The file system is not probed, so a
                // case-insensitive volume on Unix or macOS still reports true.
                var p = Environment.OSVersion.Platform;
                // Linux and MacOs are case sensitive: https://developer.apple.com/library/content/documentation/FileManagement/Conceptual/APFS_Guide/FAQ/FAQ.html
                if (p == PlatformID.Unix || p == PlatformID.MacOSX)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Computed once when the type is initialized. It is used by AreDirectoriesTheSame and
        /// AreFilesTheSame.
        /// </summary>
        static StringComparison strCmpOpt = IsCaseSensitiveFileSystem
                    ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// We do not use the default method because does not check filename length
        /// </summary>
        /// <param name="f">The filename to check if free of filesystem invalid chars</param>
        /// <returns>false if invalid char detected</returns>
        public static bool IsValidFilename(string f)
        {
            // The length limit applies to the name alone, not to a full path.
            if (string.IsNullOrEmpty(f) || f.Length > MaxFilenameLength)
                return false;

            // File system don't allow path separators, but IsValidPath is faster because uses a build-in method, so we check the separator first
            if (f.Contains(dirSeparator))
                return false;

            return !Path.GetInvalidFileNameChars().Any(x => f.Contains(x.ToString(CultureInfo.InvariantCulture)));
        }

        public static bool IsValidPath(string p)
        {
            if (string.IsNullOrEmpty(p))
                return false;

            // SecurityException falls back to the manual checks below. Any other exception from
            // GetFullPath means the path is invalid.
            try
            {
                p = Path.GetFullPath(p);
            }
            catch (System.Security.SecurityException)
            {
                /* GetFullPath unable to resolve the path (access rights?)
                 * I don't trust when reporting an invalid path so, do some checks before report an invalid path */
                if (p.Length > MaxPathLength)
                    return false;

                // Does the path contain any invalid char?
                if (Path.GetInvalidPathChars().Any(x => p.Contains(x.ToString(CultureInfo.InvariantCulture))))
                    return false;

                // Check if it is a valid Drive: "^[a-z]:" (only used for Windows file systems, weird)
                if (!Regex.IsMatch(p, @"^[a-z]:", RegexOptions.IgnoreCase) && !p.StartsWith(@"\\"))
                    return false;
            }
            catch
            {
                return false;
            }
            p = p.Remove(0, Path.GetPathRoot(p).Length); // We remove the root, for example "C:\" or "/"

            // We check the directory scructure, also checks valid filename
            return p.Split(new[] {Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries).All(IsValidFilename);
        }
        
        /// <summary>
        /// Sanitize path and check if the directories are the same
        /// </summary>
        /// <param name="d1">Directory 1</param>
        /// <param name="d2">Directory 2</param>
        /// <returns></returns>
        public static bool AreDirectoriesTheSame(string d1, string d2)
        {
            // Relative paths are resolved against the current directory. A trailing separator is
            // added to both, so "C:\a" and "C:\a\" compare equal. Exceptions from GetFullPath are
            // not caught.
            if (string.IsNullOrEmpty(d1) || string.IsNullOrEmpty(d2))
                return false;
            d1 = Path.GetFullPath(d1);
            d2 = Path.GetFullPath(d2);

            if (!d1.EndsWith(dirSeparator))
                d1 += dirSeparator;
            if (!d2.EndsWith(dirSeparator))
                d2 += dirSeparator;

            return d1.Equals(d2, strCmpOpt);
        }

        /// <summary>
        /// Sanitize path and check if the files are the same
        /// </summary>
        /// <param name="f1">File 1</param>
        /// <param name="f2">File 2</param>
        /// <returns></returns>
        public static bool AreFilesTheSame(string f1, string f2)
        {
            // Only the resolved path text is compared, so two links to the same file are reported
            // as different.
            if (string.IsNullOrEmpty(f1) || string.IsNullOrEmpty(f2))
                return false;

            f1 = Path.GetFullPath(f1);
            f2 = Path.GetFullPath(f2);

            return f1.Equals(f2, strCmpOpt);
        }

        /// <summary>
        /// Walks up from dir to the nearest existing ancestor. Empty input, or reaching the top
        /// without a match, returns the first logical drive. Any exception, including having no
        /// drives at all, returns "".
        /// </summary>
        public static string TryFindFirstExistingParent(string dir)
        {
            try
            {
                string firstDrive = Directory.GetLogicalDrives().First();
                if (string.IsNullOrEmpty(dir))
                    return firstDrive;
                if (Directory.Exists(dir))
                    return dir;

                string p = dir;

                // GetDirectoryName returns null at a root, which ends the walk.
                while (!string.IsNullOrEmpty(p = Path.GetDirectoryName(p)))
                    if (Directory.Exists(p))
                        return p;

                return firstDrive;
            }
            catch
            {
                return "";
            }
        }
        #endregion
        #endregion
    

        #region RSA
        static readonly string[] rsaXmlNames = { "Modulus", "Exponent", "P", "Q", "DP", "DQ", "InverseQ", "D" };

        /// <summary>
        /// Exports the public key as a "BEGIN PUBLIC KEY" PEM block
        /// </summary>
        public static string ExportPublicKeyAsPEM(this System.Security.Cryptography.RSA rsa) => rsa.ExportSubjectPublicKeyInfoPem();

        /// <summary>
        /// Exports the full key pair as &lt;RSAKeyValue&gt; XML (fallback of ToXmlString(true))
        /// </summary>
        public static string ToXmlString2(this System.Security.Cryptography.RSA rsa)
        {
            var p = rsa.ExportParameters(true);
            byte[][] parts = { p.Modulus, p.Exponent, p.P, p.Q, p.DP, p.DQ, p.InverseQ, p.D };
            var sb = new StringBuilder("<RSAKeyValue>");
            for (int i = 0; i < parts.Length; i++)
                sb.Append($"<{rsaXmlNames[i]}>{Convert.ToBase64String(parts[i])}</{rsaXmlNames[i]}>");
            return sb.Append("</RSAKeyValue>").ToString();
        }

        /// <summary>
        /// Imports a public or full key pair from &lt;RSAKeyValue&gt; XML (fallback of FromXmlString)
        /// </summary>
        public static void FromXmlString2(this System.Security.Cryptography.RSA rsa, string xml)
        {
            var root = System.Xml.Linq.XElement.Parse(xml);
            byte[] Part(string name) => root.Element(name) is System.Xml.Linq.XElement e ? Convert.FromBase64String(e.Value) : null;
            rsa.ImportParameters(new System.Security.Cryptography.RSAParameters
            {
                Modulus = Part("Modulus"), Exponent = Part("Exponent"), P = Part("P"), Q = Part("Q"),
                DP = Part("DP"), DQ = Part("DQ"), InverseQ = Part("InverseQ"), D = Part("D")
            });
        }
        #endregion
    }
}
