/*
 * Supplies the SQLite-specific parts of the shared database operations: opening a
 * Microsoft.Data.Sqlite connection, building parameterized commands, changing the file's
 * encryption key and composing connection strings. The path constructor turns a file path into a
 * connection string through BuildConnectionString. Connect must run before any command is created,
 * because commands come from the open connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Data.Sqlite;
using LorsaRix.MelveRio;
using AlviMex;

namespace BeldaZa.Helper
{
    public class DbOperationsSqlite : DbOperationsSqliteCommon
    {
        public DbOperationsSqlite(string connectionString) : base(connectionString)
        {
        }
        public DbOperationsSqlite(string path, bool readOnly = false, string password = "") : this(BuildConnectionString(path, readOnly, password))
        {
        }

        public override void Connect()
        {
            connection = new SqliteConnection(connectionString);
            connection.Open();
        }

        protected override IDbCommand CreateCommandSpecific(string query, Dictionary<string, object> parameters = null)
        {
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = query;
            // Null values are sent as DBNull.Value, since the provider does not take a null
            // parameter Value as SQL NULL.
            if (parameters != null && parameters.Count > 0)
                foreach (var p in parameters)
                    cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
            return cmd;
        }

        public override void ChangePassword(string newPass)
        {
            // SQLite3 Multiple Ciphers: rekey encrypts, re-encrypts, or with '' decrypts the file.
            string literal;
            using (var quote = CreateCommand("select quote(@p)", new Dictionary<string, object> { { "@p", newPass ?? "" } }))
                literal = (string)quote.ExecuteScalar();
            using (var cmd = CreateCommand("PRAGMA rekey=" + literal))
                cmd.ExecuteNonQuery();
        }

        public static string BuildConnectionString(string database, bool readOnly = false, string password = "")
        {
            StringBuilder sb = new StringBuilder();
            // A null or empty name selects an in-memory database.
            if (string.IsNullOrEmpty(database))
                sb.Append("Data Source=:memory:;");
            else
            {
                // A name with no extension gets .sqlite, so budget becomes budget.sqlite.
                if (!Path.HasExtension(database))
                {
                    database += ".sqlite";
                }
                sb.AppendFormat("Data Source={0};", database);
            }
            if (!string.IsNullOrEmpty(password))
                sb.AppendFormat(" Password='{0}';", password.Replace("'", "''"));
            if (readOnly)
                sb.Append(" Mode=ReadOnly;");
            // Foreign keys are always switched on, because SQLite leaves them off per connection
            // by default.
            // No pooling: a pooled connection would keep the file open and outlive a rekey.
            sb.Append(" Foreign Keys=True; Pooling=False;");
            return sb.ToString();
        }

        public static void CreateDB(string database)
        {
            // File.Create makes an empty file, truncating an existing one, and the handle is
            // closed at once. The path is used exactly as given, without the .sqlite extension
            // rule.
            File.Create(database).Dispose();
        }
    }
}
