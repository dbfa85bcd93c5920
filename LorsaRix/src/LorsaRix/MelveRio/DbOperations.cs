/*
 * Runs SQL through an ADO.NET connection and shapes each result as a scalar, a first column, a
 * first row, key/value pairs, a list of rows, objects filled by reflection, or a lazily streamed
 * sequence of rows. Every helper obtains its command from CreateCommand, which rejects an empty
 * query, reports the query to QueryLogger, lets the subclass build the provider command and
 * enlists the open transaction. Subclasses supply Connect, CreateCommandSpecific and, for
 * InsertGetId, GetLastId. Execute accumulates affected rows in ChangedRowCount until
 * DataChangeCountReset. Begin must come before Commit or Rollback, and every command created in
 * between shares that transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace LorsaRix.MelveRio
{
    public abstract class DbOperations
    {
        /// <summary>
        /// When true, Convert falls back to Convert.ChangeType for values not already of the target
        /// type; when false, such values throw InvalidCastException.
        /// </summary>
        public bool TryTypeConversion { get; set; } = true;

        /// <summary>
        /// Called with each query and its parameter dictionary, which may be null, before the
        /// command is built, so it also sees queries that fail later.
        /// </summary>
        public Action<string, Dictionary<string, object>> QueryLogger;
        protected IDbConnection connection;
        /// <summary>
        /// Set by Begin and cleared by Commit or Rollback; while it is non-null, CreateCommand
        /// attaches it to every new command.
        /// </summary>
        protected IDbTransaction currentTransaction;

        public IDbConnection Connection => connection;

        /// <summary>
        /// Reports Closed while no connection has been assigned, as with the string constructor
        /// before a subclass sets one.
        /// </summary>
        public ConnectionState ConnectionState => connection?.State ?? ConnectionState.Closed;

        protected readonly string connectionString;

        /// <summary>
        /// Set to true by Execute before the statement runs, so it stays true even if
        /// ExecuteNonQuery throws.
        /// </summary>
        public bool DataChangesAttempted { get; protected set; }
        /// <summary>
        /// Sum of ExecuteNonQuery results over every Execute call since the last
        /// DataChangeCountReset.
        /// </summary>
        public long ChangedRowCount { get; protected set; }

        /// <summary>
        /// Only stores the string; connection stays null until a subclass assigns it.
        /// </summary>
        protected DbOperations(string connectionString) { this.connectionString = connectionString; }
        /// <summary>
        /// Wraps an existing connection; connectionString stays null in this case.
        /// </summary>
        protected DbOperations(IDbConnection conn) { connection = conn; }

        public abstract void Connect();

        /// <summary>
        /// Only closes the connection; it is neither disposed nor detached, and a pending
        /// transaction is left in currentTransaction.
        /// </summary>
        public void Disconnect() { connection?.Close(); }

        protected abstract IDbCommand CreateCommandSpecific(string query, Dictionary<string, object> parameters = null);

        public IDbCommand CreateCommand(string query, Dictionary<string, object> parameters = null)
        {
            // A null or empty query throws here, before QueryLogger is called.
            if (string.IsNullOrEmpty(query)) {
                throw new ArgumentException("Query string can not be empty");
            }

            QueryLogger?.Invoke(query, parameters);

            var command = CreateCommandSpecific(query, parameters);

            // Without this, commands built between Begin and Commit would run outside the
            // transaction.
            if (currentTransaction != null) {
                command.Transaction = currentTransaction;
            }

            return command;
        }

        /// <summary>
        /// Checks in a fixed order: null or DBNull gives defaultVal, a value already of type T is
        /// returned unchanged, and anything else goes through Convert.ChangeType when allowed. For
        /// example, a long 5 requested as int becomes 5 through ChangeType, while a long 5000000000
        /// throws OverflowException.
        /// </summary>
        protected T Convert<T>(object value, T defaultVal)
        {
            if (value == null || value is DBNull) {
                return defaultVal;
            }

            if (value is T t) {
                return t;
            }

            if (TryTypeConversion) {
                return (T)System.Convert.ChangeType(value, typeof(T));
            }

            throw new InvalidCastException($"Invalid conversion from {value.GetType()} to {typeof(T).Name}");
        }

        /// <summary>
        /// A .NET null gives ""; DBNull is not null here, but Convert.ToString turns DBNull.Value
        /// into "" as well. Strings are returned as they are.
        /// </summary>
        protected static string ConvertToString(object value)
        {
            if (value == null) {
                return "";
            }

            return value as string ?? System.Convert.ToString(value);
        }

        /// <summary>
        /// ExecuteScalar reads the first column of the first row, so both "no rows" and SQL NULL
        /// come back as "".
        /// </summary>
        public string GetElement(string query, Dictionary<string, object> parameters = null)
        {
            using var command = CreateCommand(query, parameters);
            return ConvertToString(command.ExecuteScalar());
        }

        /// <summary>
        /// The class constraint lets default(T), which is null, serve as the value for no row or
        /// SQL NULL.
        /// </summary>
        public T GetElement<T>(string query, Dictionary<string, object> parameters = null)
            where T : class
        {
            using var command = CreateCommand(query, parameters);
            return Convert(command.ExecuteScalar(), default(T));
        }

        /// <summary>
        /// Works for value types too: for example, GetElement("select count(*) ...", 0L) returns 0
        /// when the scalar is NULL.
        /// </summary>
        public T GetElement<T>(string query, T defaultForNull, Dictionary<string, object> parameters = null)
        {
            using var command = CreateCommand(query, parameters);
            return Convert(command.ExecuteScalar(), defaultForNull);
        }

        /// <summary>
        /// Reads only column 0 of each row and ignores any other columns; an empty result gives an
        /// empty list.
        /// </summary>
        public List<string> GetColumn(string query, Dictionary<string, object> parameters = null)
        {
            var result = new List<string>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    object value = reader.GetValue(0);
                    result.Add(ConvertToString(value));
                }

                return result;
            }
        }

        public List<T> GetColumn<T>(string query, Dictionary<string, object> parameters = null)
            where T : class
        {
            var result = new List<T>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    object value = reader.GetValue(0);
                    result.Add(Convert(value, default(T)));
                }

                return result;
            }
        }

        public List<T> GetColumn<T>(string query, T defaultForNull, Dictionary<string, object> parameters = null)
        {
            var result = new List<T>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    object value = reader.GetValue(0);
                    result.Add(Convert(value, defaultForNull));
                }

                return result;
            }
        }

        /// <summary>
        /// Only the first row is read, and no rows gives an empty dictionary. Column names must be
        /// unique, because Dictionary.Add throws on a repeated name.
        /// </summary>
        public Dictionary<string, string> GetRow(string query, Dictionary<string, object> parameters = null)
        {
            var row = new Dictionary<string, string>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                if (reader.Read()) {
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        object value = reader.GetValue(i);
                        row.Add(reader.GetName(i), ConvertToString(value));
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// DBNull is mapped to null, so callers can test entries against null.
        /// </summary>
        public Dictionary<string, object> GetObjectRow(string query, Dictionary<string, object> parameters = null)
        {
            var row = new Dictionary<string, object>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                if (reader.Read()) {
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        object value = reader.GetValue(i);
                        row.Add(reader.GetName(i), value is DBNull ? null : value);
                    }
                }
            }

            return row;
        }

        public Dictionary<string, T> GetRow<T>(string query, T defaultForNull, Dictionary<string, object> parameters = null)
        {
            var row = new Dictionary<string, T>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                if (reader.Read()) {
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        object value = reader.GetValue(i);
                        row.Add(reader.GetName(i), Convert(value, defaultForNull));
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// The object is created before the query runs, so an empty result returns a
        /// default-constructed T. Each column is matched to a public instance property by its exact
        /// name or by member.PascalCase(true), and columns with no match are skipped.
        /// SingleOrDefault throws if two properties match one column. No type conversion is done,
        /// so SetValue needs the column's runtime type to be assignable to the property.
        /// </summary>
        public T BuildFromRow<T>(string query, Dictionary<string, object> parameters = null)
            where T: new()
        {
            var row = new T();
            var properties = row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                if (reader.Read()) {
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        string member = reader.GetName(i);

                        var pi = properties.SingleOrDefault( x => x.Name == member || x.Name == member.PascalCase(true));
                        if (pi != null) {
                            var value = reader.GetValue(i);
                            pi.SetValue(row, value is DBNull ? null : value);
                        }
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// The two-column check runs per row, so an empty result never throws. Column 0 becomes the
        /// key and column 1 the value, and a repeated key makes Add throw.
        /// </summary>
        public Dictionary<string, string> GetKeyVal(string query, Dictionary<string, object> parameters = null)
        {
            var obj = new Dictionary<string, string>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    if (reader.FieldCount != 2) {
                        throw new ArgumentException("The select query " + query + " must have 2 columns");
                    }

                    var k = reader.GetValue(0);
                    if (k != null) {
                        var v = reader.GetValue(1);
                        obj.Add(ConvertToString(k), ConvertToString(v));
                    }
                }

                return obj;
            }
        }

        /// <summary>
        /// Keys are strings as in GetKeyVal; only the values go through Convert with
        /// defaultForNull.
        /// </summary>
        public Dictionary<string, T> GetKeyVal<T>(string query, T defaultForNull, Dictionary<string, object> parameters = null)
        {
            var obj = new Dictionary<string, T>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    if (reader.FieldCount != 2) {
                        throw new ArgumentException("The select query " + query + " must have 2 columns");
                    }

                    var k = reader.GetValue(0);
                    if (k != null) {
                        var v = reader.GetValue(1);
                        obj.Add(ConvertToString(k), Convert(v, defaultForNull));
                    }
                }

                return obj;
            }
        }

        /// <summary>
        /// Every row is read into memory and the reader is closed before the list is returned,
        /// unlike QueryAsString, which streams.
        /// </summary>
        public List<Dictionary<string, string>> GetMatrix(string query, Dictionary<string, object> parameters = null)
        {
            var matrix = new List<Dictionary<string, string>>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    var row = new Dictionary<string, string>();
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        object value = reader.GetValue(i);
                        row.Add(reader.GetName(i), ConvertToString(value));
                    }
                    matrix.Add(row);
                }

                return matrix;
            }
        }

        public List<Dictionary<string, object>> GetObjectMatrix(string query, Dictionary<string, object> parameters = null)
        {
            var matrix = new List<Dictionary<string, object>>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        object value = reader.GetValue(i);
                        row.Add(reader.GetName(i), value is DBNull ? null : value);
                    }
                    matrix.Add(row);
                }

                return matrix;
            }
        }

        /// <summary>
        /// Each cell goes through Convert, so one defaultForNull and one target type apply to all
        /// columns.
        /// </summary>
        public List<Dictionary<string, T>> GetMatrix<T>(string query, T defaultForNull, Dictionary<string, object> parameters = null)
        {
            var matrix  = new List<Dictionary<string, T>>();

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    var row = new Dictionary<string, T>();
                    for (int i = 0; i < reader.FieldCount; ++i) {
                        object value = reader.GetValue(i);
                        row.Add(reader.GetName(i), Convert(value, defaultForNull));
                    }
                    matrix.Add(row);
                }

                return matrix;
            }
        }

        /// <summary>
        /// Properties are looked up once and then reused for each row; each row gets a fresh T,
        /// matched by the same rules as BuildFromRow.
        /// </summary>
        public List<T> BuildFromMatrix<T>(string query, Dictionary<string, object> parameters = null)
            where T : new()
        {
            var resultMatrix = new List<T>();

            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            using var command = CreateCommand(query, parameters);
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) {
                    var row = new T();

                    for (int i = 0; i < reader.FieldCount; ++i) {
                        string member = reader.GetName(i);

                        var pi = properties.SingleOrDefault( x => x.Name == member || x.Name == member.PascalCase(true));
                        if (pi != null)
                        {
                            var value = reader.GetValue(i);
                            pi.SetValue(row, value is DBNull ? null : value);
                        }
                    }

                    resultMatrix.Add(row);
                }

                return resultMatrix;
            }
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts, including CreateCommand, its
        /// empty-query check and the logger. The command and reader stay open while the caller
        /// iterates and are disposed when enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> QueryAsString(string query, Dictionary<string, object> parameters = null)
        {
            using var cmd = CreateCommand(query, parameters);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) {
                var dictionary = new Dictionary<string, string>();
                for (int i = 0; i < reader.FieldCount; ++i) {
                    object value = reader.GetValue(i);
                    dictionary.Add(reader.GetName(i), ConvertToString(value));
                }

                yield return dictionary;
            }
        }

        /// <summary>
        /// Unlike GetObjectMatrix, SQL NULL stays as DBNull.Value in these dictionaries.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> Query(string query, Dictionary<string, object> parameters = null)
        {
            using var command = CreateCommand(query, parameters);
            using var reader = command.ExecuteReader();
            while (reader.Read()) {
                var dictionary = new Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; ++i) {
                    dictionary.Add(reader.GetName(i), reader.GetValue(i));
                }

                yield return dictionary;
            }
        }

        public void DataChangeCountReset()
        {
            DataChangesAttempted = false;
            ChangedRowCount = 0;
        }

        /// <summary>
        /// Marks DataChangesAttempted before running, then adds the provider's affected-row count
        /// to ChangedRowCount.
        /// </summary>
        public int Execute(string query, Dictionary<string, object> parameters = null)
        {
            DataChangesAttempted = true;

            int count;

            using (var command = CreateCommand(query, parameters)) {
                count = command.ExecuteNonQuery();
            }

            ChangedRowCount +=  count;
            return count;
        }

        /// <summary>
        /// The base version throws; InsertGetId needs a subclass to return the id of the last
        /// insert on this connection.
        /// </summary>
        protected virtual long? GetLastId() { throw new NotImplementedException(); }

        /// <param name="query">The insert query WITHOUT the last-id select part</param>
        public long? InsertGetId(string query, Dictionary<string, object> parameters = null)
        {
            // The query must begin with "insert" followed by a space, in any letter case; a query
            // that starts with whitespace or "insert" followed by a newline is rejected.
            if (!query.StartsWith("insert ", StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException("Works for 'insert' only!", query);
            }

            // GetLastId runs only when exactly one row was affected; a multi-row insert reporting
            // 3 returns null, although its count is still added to ChangedRowCount.
            if (Execute(query, parameters) != 1) {
                return null;
            }

            return GetLastId();
        }

        /// <summary>
        /// Needs connection to be set. The new transaction is stored so that CreateCommand enlists
        /// every command created afterwards.
        /// </summary>
        public void Begin() { currentTransaction = connection.BeginTransaction(); }

        public void Commit()
        {
            if (currentTransaction == null) {
                throw new InvalidOperationException("Must Begin a transaction first");
            }

            // If Commit throws, the field stays set, so Rollback can still be called. Clearing it
            // afterwards lets Begin run again and stops new commands from receiving a finished
            // transaction.
            currentTransaction.Commit();
            currentTransaction.Dispose();
            currentTransaction = null;
        }

        public void Rollback()
        {
            if (currentTransaction == null) {
                throw new InvalidOperationException("Must Begin a transaction first");
            }

            currentTransaction.Rollback();
            currentTransaction.Dispose();
            currentTransaction = null;
        }
    }
}
