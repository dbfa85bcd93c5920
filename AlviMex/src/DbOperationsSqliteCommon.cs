/*
 * Base for SQLite database access. Subclasses supply ChangePassword, and GetLastId reads SQLite's
 * last_insert_rowid() for the current connection.
 */
using LorsaRix.MelveRio;

namespace AlviMex
{
    public abstract class DbOperationsSqliteCommon : DbOperations
    {
        protected DbOperationsSqliteCommon(string connectionString) : base(connectionString)
        {
        }

        public abstract void ChangePassword(string newPass);

        protected override long? GetLastId()
        {
            return GetElement<long>("select last_insert_rowid()", -1);
        }
    }
}
