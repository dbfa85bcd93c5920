using System;

namespace LorsaRix.JalreZoCloudServices
{
    public class PathFixer
    {
        private readonly bool supportsSubdirs;

        private readonly char[] separators = new[] { '/', '\\' };

        public PathFixer(bool supportsSubdirectories)
        {
            this.supportsSubdirs = supportsSubdirectories;
        }

        /// <summary>
        /// Removes one leading and one trailing separator character.
        /// </summary>
        /// <returns>The stripped path.</returns>
        /// <param name="path">The path to strip.</param>
        /// <param name="validate">If set to <c>true</c>, validate the path.</param>
        public string Strip(string path, bool validate)
        {
            string retval = path ?? "";

            // A lone separator becomes empty, so "/" or "\" strips to "" and then fails
            // validation.
            if (retval.Length == 1)
            {
                if (retval.IndexOfAny(separators) == 0)
                {
                    retval = "";
                }
            }
            else if (retval.Length > 1)
            {
                if (retval.IndexOfAny(separators) == 0)
                {
                    retval = retval.Substring(1);
                }

                // Checked after the leading cut, so "//" becomes "" and "/a/" becomes "a"; only
                // one separator is removed from each end.
                if (retval.LastIndexOfAny(separators) == retval.Length - 1)
                {
                    retval = retval.Substring(0, retval.Length - 1);
                }
            }

            if (validate && !this.IsValid(retval))
            {
                throw new ArgumentException("invalid path " + retval);
            }

            return retval;
        }

        /// <summary>
        /// Null or empty is invalid, but a separator without subdirectory support throws rather
        /// than returning false.
        /// </summary>
        public bool IsValid(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            else if (!this.supportsSubdirs && path.IndexOfAny(this.separators) >= 0)
            {
                throw new NotImplementedException("The current version does not support subdirectories");
            }
            return true;
        }

        /// <summary>
        /// Splits a path into a parent part and an item name.
        /// </summary>
        /// <returns>A tuple containing the parent and the name.</returns>
        /// <param name="path">The path to split.</param>
        /// <exception cref="ArgumentException">The path is invalid.</exception>
        public (string parent, string name) Split(string path)
        {
            // Not validated here, so a path with subfolders can still reach the checks below.
            string p = this.Strip(path, false);
            string parent = "";

            // Splits at the last separator: "a/b/c" gives parent "a/b" and name "c".
            int n = p.LastIndexOfAny(this.separators);

            string name;
            if (n == -1)
            {
                name = p;
            }
            else
            {
                parent = p.Substring(0, n);
                name = p.Substring(n + 1);
            }

            // An empty name means the input was empty or a separator was left at the end, as in
            // "a//".
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("invalid path " + path);
            }
            else if (!supportsSubdirs && parent.IndexOfAny(this.separators) >= 0)
            {
                throw new NotImplementedException("The current version does not support subdirectories");
            }

            return (parent, name);
        }
    }
}
