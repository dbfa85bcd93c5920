/*
 * Keeps one process-wide creator for database access objects. Initialize stores it, and a later
 * call replaces it. CreateInstance forwards path, read-only flag and password, and throws
 * InvalidOperationException until Initialize has run.
 */
using System;

namespace AlviMex
{
    public static class DbOperationsFactory
    {
        public delegate DbOperationsSqliteCommon DbOpCreator(string path, bool readOnly = false, string password = "");
        private static DbOpCreator _dbOpCreator;

        public static void Initialize(DbOpCreator dc)
        {
            _dbOpCreator = dc;
        }

        public static DbOperationsSqliteCommon CreateInstance(string path, bool readOnly = false, string password = "")
        {
            if (_dbOpCreator == null) throw new InvalidOperationException("Must call Initialize first");
            return _dbOpCreator.Invoke(path, readOnly, password);
        }
    }
}
