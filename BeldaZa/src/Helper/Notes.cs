using System;
using System.IO;

namespace BeldaZa.Helper
{
    /// <summary>
    /// Free-text notes kept in one file per directory. Read or write errors are logged and never
    /// reach the caller.
    /// </summary>
    class Notes
    {
        #region Fields
        private readonly string _notesFile;

        #endregion

        #region Constructors
        public Notes(string dir)
        {
            _notesFile = Path.Combine(dir, "NotesStorage.txt");
        }
        #endregion

        #region Methods
        public string Load()
        {
            // A missing file counts as no notes yet, which is not an error.
            if (!File.Exists(_notesFile))
                return "";

            try
            {
                using (var sr = new StreamReader(_notesFile))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception error)
            {
                LorsaRix.MelveRio.Alerts.Debug(error);
            }

            // Reached only after a failed read, so the caller gets the same empty result as for a
            // missing file.
            return "";
        }

        /// <summary>
        /// Overwrites the whole file with s. The directory must already exist; otherwise the
        /// failure is only logged.
        /// </summary>
        public void Save(string s)
        {
            try
            {
                using (var sw = new StreamWriter(_notesFile))
                {
                    sw.Write(s);
                }
            }
            catch (Exception error)
            {
                LorsaRix.MelveRio.Alerts.Debug(error);
            }
        }
        #endregion
    }
}
