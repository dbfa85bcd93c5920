using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Language table for clients that need multilanguage dialogs wothout Resources[n]
    /// Language table files are text files with format |key - message|, # at first char mean comments
    /// This class is a singleton
    /// </summary>
    public class LangStringTable
    {
        /// <summary>
        /// Fallback language. If its file is missing, SetLang throws FileNotFoundException.
        /// </summary>
        public const string DefaultLang = "en";
		string path;
        string language;
        string languageFilesDirectory;
        static string ExeDir;
        static string ExeName;
        static LangStringTable instance;
        #region Properties
        /*
         * Set language to use
         * Language files must have a language file for |ExeName|.|XX|.txt| with |XX| additional ISO 639-1
         * If it is not set default uses 'en' for English language, for example:
         * |ExeName|.en.txt]
         */
        public string Language
        {
            get { return language; }
            set
            {
                // Validates the code and reloads the table immediately.
                SetLang(value);
            }
        }
        /*
         * Set language files directory, by default it uses directory |ExeDirectory|\lang
         */
        public string LanguageFilesDirectory
        {
            get { return languageFilesDirectory; }
            set
            {
                // Reloads the current language from the new directory. This may fall back to
                // another language or throw, as SetLang does.
                languageFilesDirectory = value;
                SetLang(language);
            }
        }

        /// <summary>
        /// If true, writes and alert if a language key is not found
        /// </summary>
        public bool AlertOnMissingKeys { get; set; }
        #endregion

        #region Indexer
        /// <summary>
        /// Gets the message depending on language selected
        /// </summary>
        /// <param name="index">Message identification</param>
        /// <returns></returns>
        public string this[string index]
        {
            get
            {
                // A missing key returns the key itself. A null key makes ContainsKey throw
                // ArgumentNullException.
                if (table.ContainsKey(index))
                {
                    return table[index];
                }
                if (AlertOnMissingKeys)
                    Alerts.Warning("Key missing " + index);
                // If no key is found, return the same key
                return index;
            }
        }
        #endregion

        #region Members
        readonly Dictionary<string, string> table = new Dictionary<string, string>();
        /// <summary>
        /// The key is the text before the first '=' and the value is everything after it, both
        /// trimmed. "  a = b = c " gives key "a" and value "b = c". Lines with no '=' or with an
        /// empty value do not match.
        /// </summary>
        readonly RegexCaptures rc = new RegexCaptures("^\\s*([^=]*[^\\s=])\\s*=\\s*(.*[^\\s])\\s*$");
        #endregion

        #region Static Creators
        /// <summary>
        /// Create a language instance. If a new instance is created, values are ignored
        /// </summary>
        /// <param name="lang">Select language by TwoLetterISOLanguageName, if null, uses default</param>
        /// <param name="dir">Select language files directory, if null, uses default(lang) or AppInfo.ExeDirectory</param>
        /// <returns></returns>
        public static LangStringTable GetInstance(string lang = null, string dir = null)
        {
            // ExeDir and ExeName must be set before the constructor runs, because it uses them.
            // Arguments passed after the first call are ignored.
            if (instance == null)
            {
                var appInfo = AppInfo.GetInstance();
                ExeDir = appInfo.ExeDirectory;
                ExeName = appInfo.ExeName;
                instance = new LangStringTable(lang, dir);
            }
            return instance;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Initialize from no arguments
        /// </summary>
        LangStringTable(string lang = null, string dir = null)
        {
            // The default directory is ExeDir/lang.
            languageFilesDirectory = string.IsNullOrEmpty(dir) ? Path.Combine(ExeDir, "lang") : dir ;
            SetLang(lang);
        }

        /// <summary>
        /// Builds the file path associated to language code
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        string BuildFilePath(string lang)
        {
            // ExeName "App" with "es" gives "<dir>/App.es.txt".
            return Path.Combine(LanguageFilesDirectory, ExeName + "." + lang + ".txt");
        }

        /// <summary>
        /// Sets the current language to be used.
        /// Exceptions: ArgumentException if lang is not a TwoLetterISOLanguageName,
        /// FileNotFoundException if it does not exists the default language.
        /// </summary>
        /// <param name="lang"></param>
        void SetLang(string lang)
        {
	        // With no code, the UI culture's language is used if its file exists, otherwise "en".
	        // An explicit code only has its length checked and is lowercased.
	        if (string.IsNullOrEmpty(lang))
	        {
				var twoLetterISOLanguageName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		        language = File.Exists(BuildFilePath(twoLetterISOLanguageName)) ? twoLetterISOLanguageName : DefaultLang;
	        }
	        else
	        {
		        if (lang.Length != 2)
			        throw new ArgumentException("Language must be the TwoLetterISOLanguageName");
		        language = lang.ToLower();
	        }

	        path = BuildFilePath(language);
	        if (File.Exists(path))
	        {
		        Load();
	        }
	        else
	        {
		        if (language == DefaultLang)
			        throw new FileNotFoundException("Can not found language file: ", path);
		        Alerts.Warning($"Can not find language file: {path}, try to load default language");
			        // This retry ends: it either finds the UI-culture file, or lands on "en",
			        // which either loads or throws.
			        SetLang(null);
	        }
        }

        /// <summary>
        /// Loads the language file for the selected language
        /// </summary>
        void Load()
        {
            try
            {
                using (var sr = new StreamReader(path))
                {
                    // The table is cleared only after the file has opened, so a failed open keeps
                    // the previous entries. A failure partway through reading leaves a partial
                    // table.
                    table.Clear();
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        rc.Match(line);
                        // A line whose key starts with '#' is a comment. A later duplicate key
                        // overwrites an earlier one.
                        if (!rc.IsMatched || rc[0].StartsWith("#"))
                            continue;

                        table[rc[0]] = rc[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Alerts.Error(ex);
                throw;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets all available languages on the language files directory
        /// </summary>
        /// <returns></returns>
        public List<Language> GetAvailableLanguages()
        {
            var resl = new List<Language>();
            // Lists files named ExeName.xx.txt, matched ignoring case.
            var rc = new RegexCaptures("^" + Regex.Escape(ExeName) + @"\.(\w{2})\.txt$", RegexOptions.IgnoreCase);
            var sysCultList = CultureInfo.GetCultures(CultureTypes.NeutralCultures);

            foreach (var f in Directory.EnumerateFiles(languageFilesDirectory))
            {
                rc.Match(Path.GetFileName(f));
                if (!rc.IsMatched)
                    continue;
                var langCode = rc[0].ToLower();
                // Codes without a matching neutral culture are skipped.
                var ci = sysCultList.FirstOrDefault(x => x.TwoLetterISOLanguageName == langCode);
                if (ci == null)
                    continue;
                resl.Add(new Language()
                {
                    Code = langCode,
                    Name = ci.EnglishName,
                    NativeName = ci.NativeName,
                });
            }
            return resl;
        }

        /// <summary>
        /// Test if a key exists in the current table, use it for tests
        /// </summary>
        /// <param name="index">Key to test</param>
        /// <returns>True if key exists</returns>
        public bool Exists(string index)
        {
            return table.ContainsKey(index);
        }
        #endregion
    }

    /// <summary>
    /// Convenience class to store available languages
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Culture language name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Native culture name
        /// </summary>
        public string NativeName { get; set; }
        /// <summary>
        /// ISO 639-1 culture name code, eg.: en, es, ca
        /// </summary>
        public string Code { get; set; }
    }
}
