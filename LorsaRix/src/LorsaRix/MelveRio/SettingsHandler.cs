using System;
using System.IO;
using System.Linq;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Keeps a settings object in a file of "Key=Value" lines, one per public property
    /// </summary>
    public class SettingsHandler<T> where T : class, new()
    {
        private readonly string path;

        public T Settings { get; } = new T();

        /// <summary>
        /// Loads the settings from path; a missing or unreadable file gives the defaults
        /// </summary>
        /// <param name="path">Settings file</param>
        /// <param name="throwOnError">False: errors are only logged with Alerts.Debug</param>
        public SettingsHandler(string path, bool throwOnError)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            try
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    int pos = line.IndexOf('=');
                    var pi = pos > 0 ? typeof(T).GetProperty(line.Substring(0, pos).Trim()) : null;
                    if (pi != null && pi.CanWrite)
                        pi.SetValue(Settings, Convert.ChangeType(line.Substring(pos + 1), pi.PropertyType));
                }
            }
            catch (Exception ex)
            {
                Alerts.Debug("Error loading settings from " + path + ": " + ex.Message);
                if (throwOnError)
                    throw;
            }
        }

        /// <summary>
        /// Writes the settings back, creating the folder
        /// </summary>
        /// <returns>True when the file was written</returns>
        public bool Save(bool throwOnError)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, typeof(T).GetProperties().Where(p => p.CanRead).Select(p => p.Name + "=" + p.GetValue(Settings)));
                return true;
            }
            catch (Exception ex)
            {
                Alerts.Debug("Error saving settings to " + path + ": " + ex.Message);
                if (throwOnError)
                    throw;
                return false;
            }
        }
    }
}
