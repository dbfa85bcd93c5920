using System;
using System.IO;

namespace LorsaRix.Common
{
    static class FileUtil
    {
        /// <summary>
        /// True when the file (or, for a folder or a file still to be made, a probe file in the
        /// folder) can be opened for writing.
        /// </summary>
        public static bool Writable(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    string probe = Path.Combine(path, Path.GetRandomFileName());
                    File.WriteAllText(probe, "");
                    File.Delete(probe);
                }
                else if (File.Exists(path))
                {
                    using (new FileStream(path, FileMode.Open, FileAccess.Write)) { }
                }
                else
                {
                    // A file still to be made: its folder must be writable.
                    string dir = Path.GetDirectoryName(path);
                    return !string.IsNullOrEmpty(dir) && Writable(dir);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The folder part of a path, ending with a separator ("" when there is none).
        /// </summary>
        public static string ExtractPath(string fullPath)
        {
            string dir = Path.GetDirectoryName(fullPath);
            return string.IsNullOrEmpty(dir) ? "" : dir + Path.DirectorySeparatorChar;
        }
    }
}
