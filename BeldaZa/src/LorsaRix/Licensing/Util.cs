/*
 * Static helpers for paths and value conversion. PathSlash makes sure a path ends with the
 * platform directory separator, and the other members pass straight through to FileUtil or
 * ConvertUtil.
 */
using LorsaRix.Common;
using System;
using System.IO;

namespace LorsaRix.Licensing
{
    static class Util
    {
        /// <summary>
        /// Returns the application base directory, ending in a separator.
        /// </summary>
        public static string GetCurrentDirectory()
        => PathSlash(AppDomain.CurrentDomain.BaseDirectory);

        public static string PathSlash(string path)
        {
            var slash = Convert.ToString(Path.DirectorySeparatorChar);
            // An empty path is returned as is, not turned into a bare separator. For example,
            // "logs" becomes "logs/" on Unix, while "logs/" stays unchanged.
            if (path.Length == 0)
            {
                return path;
            }
            else if (path.EndsWith(slash))
            {
                return path;
            }
            return path + slash;
        }

        public static bool Writable(string path)
        => FileUtil.Writable(path);

        public static DateTime cDate(object value)
        => ConvertUtil.cDate(value);

        public static int cInt(object value)
        => ConvertUtil.cInt(value);

        public static String ExtractPath(String fullPath)
        => FileUtil.ExtractPath(fullPath);
    }
}
