/*
 * Runs read-only SQL queries against a SQLite database through one shared DbOperationsSqliteCommon
 * and turns the rows into view objects, dictionaries and lists for the rest of the program. Money
 * columns are stored as integers, and most methods divide them by a per-account divisor from the
 * caller's factors dictionary, keyed by account id. GetAccountWithValues instead computes
 * 10^decimals itself. Several methods take a caller-built condition string that is appended to the
 * SQL text, so its syntax must fit where it is inserted. Each method creates and disposes its own
 * command and reader, and no state is shared between calls beyond the database object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AlviMex
{
    /// <summary>
    /// Groups the program's fixed read queries. Each public method needs only the database
    /// operations object given at construction and returns freshly built collections.
    /// </summary>
    internal class SpecificQueries
    {
        /// <summary>
        /// Every query goes through this object's CreateCommand, and GetElement is used for the
        /// currency lookups. It is set once and never replaced.
        /// </summary>
        readonly private DbOperationsSqliteCommon dbOps;

        /// <summary>
        /// The object is stored as given. The null check, if any, happens at the first query that
        /// uses it.
        /// </summary>
        public SpecificQueries(DbOperationsSqliteCommon dbOps)
        {
            this.dbOps = dbOps;
        }

        /// <summary>
        /// Builds a summary keyed by display labels. The aggregate query returns one row, so the
        /// loop adds each key once; a second row would make Add throw on the duplicate key. With
        /// the "N" format, a count of 1234 becomes "1,234.00" under an en-US culture.
        /// </summary>
        public Dictionary<string, object> GetDbDescription()
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            using (IDbCommand cmd = dbOps.CreateCommand("select min(date), max(date), count(*) from transactions", null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    fields.Add("First transaction", reader.GetDateTime(0).ToLongDateString());
                    fields.Add("Last transaction", reader.GetDateTime(1).ToLongDateString());
                    fields.Add("Number of transactions", reader.GetInt64(2).ToString("N"));
                }
            return fields;
        }

        /// <summary>
        /// Lists every account, including special ones, with its latest balance. The scalar
        /// subquery takes the funds row with the newest date for that account. An account with no
        /// funds rows gets Available 0. Otherwise the stored integer is divided by 10^decimals, for
        /// example 12345 with decimals 2 gives 123.45.
        /// </summary>
        public List<AccountWithValue> GetAccountWithValues()
        {
            var list = new List<AccountWithValue>();
            StringBuilder query = new StringBuilder();
            query.Append("select a.id, a.name, a.location, a.currency, a.comment, a.decimals, a.date, a.is_active, a.is_default, a.is_special, ");
            query.Append("(select value from funds where account_id=a.id order by date desc limit 1) ");
            query.Append("from accounts a");
            using (IDbCommand cmd = dbOps.CreateCommand(query.ToString(), null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new AccountWithValue()
                    {
                        Id = reader.GetInt64(0),
                        Name = reader.GetString(1),
                        Location = reader.GetString(2),
                        Currency = reader.GetString(3),
                        Comment = reader.IsDBNull(4) ? "" : reader.GetString(4),
                        Decimals = reader.GetInt32(5),
                        Date = reader.GetDateTime(6),
                        IsActive = reader.GetBoolean(7),
                        IsDefault = !reader.IsDBNull(8) && reader.GetBoolean(8),
                        IsSpecial = reader.GetBoolean(9),
                        Available = reader.IsDBNull(10) ? 0 : reader.GetInt64(10) / (decimal)Math.Pow(10, reader.GetInt32(5))
                    };
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Maps category name to its id and class id. Names are the keys, so two categories with
        /// the same name make Add throw an ArgumentException.
        /// </summary>
        public Dictionary<string, Operations.IdParentId> GetCategories()
        {
            var categories = new Dictionary<string, Operations.IdParentId>();
            const string query = "select id, class_id, name from categories";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    categories.Add(reader.GetString(2), new Operations.IdParentId(reader.GetInt64(0), reader.GetInt64(1)));
                }
            return categories;
        }

        /// <summary>
        /// Same shape as GetCategories but for items, pairing each item id with its category id.
        /// Duplicate item names also make Add throw.
        /// </summary>
        public Dictionary<string, Operations.IdParentId> GetItems()
        {
            var items = new Dictionary<string, Operations.IdParentId>();
            const string query = "select id, category_id, name from items";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    items.Add(reader.GetString(2), new Operations.IdParentId(reader.GetInt64(0), reader.GetInt64(1)));
                }
            return items;
        }

        /// <summary>
        /// Returns one dictionary per item with the keys Id, Name, Comment, Category and Class. The
        /// comma joins act as inner joins, so an item without a matching category and class is left
        /// out. A null comment becomes an empty string.
        /// </summary>
        public List<Dictionary<string, object>> GetItemViewList()
        {
            var list = new List<Dictionary<string, object>>();
            const string query = "select i.id, i.name, i.comment, ct.name, c.name " +
                "from categories ct, classes c, items i " +
                "where i.category_id=ct.id and ct.class_id=c.id " +
                "order by i.name_r";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new Dictionary<string, object>();
                    item["Id"] = reader.GetInt64(0);
                    item["Name"] = reader.GetString(1);
                    item["Comment"] = (reader.IsDBNull(2) ? "" : reader.GetString(2));
                    item["Category"] = reader.GetString(3);
                    item["Class"] = reader.GetString(4);
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Returns one dictionary per category with its class name, ordered by category name.
        /// Categories whose class_id matches no class are dropped by the join.
        /// </summary>
        public List<Dictionary<string, object>> GetCategoryViewList()
        {
            var list = new List<Dictionary<string, object>>();
            const string query = "select ct.id, ct.name, ct.comment, c.name from categories ct, classes c where ct.class_id=c.id order by ct.name";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new Dictionary<string, object>();
                    item["Id"] = reader.GetInt64(0);
                    item["Name"] = reader.GetString(1);
                    item["Comment"] = (reader.IsDBNull(2) ? "" : reader.GetString(2));
                    item["Class"] = reader.GetString(3);
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Returns one dictionary per class ordered by name. A null comment is turned into an empty
        /// string so callers can treat Comment as always present.
        /// </summary>
        public List<Dictionary<string, object>> GetClassViewList()
        {
            var list = new List<Dictionary<string, object>>();
            const string query = "select id, name, comment from classes order by name";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new Dictionary<string, object>();
                    item["Id"] = reader.GetInt64(0);
                    item["Name"] = reader.GetString(1);
                    item["Comment"] = (reader.IsDBNull(2) ? "" : reader.GetString(2));
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Lists only accounts with is_special equal to 0, unlike GetAccountWithValues. A null
        /// is_default reads as false, while is_active is read directly and must not be null.
        /// </summary>
        public List<Dictionary<string, object>> GetAccountViewList()
        {
            var list = new List<Dictionary<string, object>>();
            const string query = "select id, name, location, currency, comment, decimals, date, is_active, is_default from accounts where is_special=0 order by name";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new Dictionary<string, object>()
                    {
                        ["Id"] = reader.GetInt64(0),
                        ["Name"] = reader.GetString(1),
                        ["Location"] = reader.GetString(2),
                        ["Currency"] = reader.GetString(3),
                        ["Comment"] = (reader.IsDBNull(4) ? "" : reader.GetString(4)),
                        ["Decimals"] = reader.GetInt32(5),
                        ["Date"] = reader.GetDateTime(6),
                        ["IsActive"] = reader.GetBoolean(7),
                        ["IsDefault"] = (!reader.IsDBNull(8) && reader.GetBoolean(8))
                    };
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Maps each non-special account id to its active flag. Ids are primary keys, so Add meets
        /// no duplicates here.
        /// </summary>
        public Dictionary<long, bool> GetAccountIdActive()
        {
            var list = new Dictionary<long, bool>();
            const string query = "select id, is_active from accounts where is_special=0";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                    list.Add(reader.GetInt64(0), reader.GetBoolean(1));
            return list;
        }

        /// <summary>
        /// Lists full transaction rows joined to item, category, class and both accounts. The
        /// condition is appended right after the last join clause with no connector, so it must be
        /// empty or start with "and". Each side's value is divided by its own account's factor. For
        /// example, from_value 1250 with factor 100 gives 12.5. An account id missing from factors
        /// throws KeyNotFoundException.
        /// </summary>
        public List<TransactionView> GetTransactionList(Dictionary<long, decimal> factors, string cond)
        {
            var list = new List<TransactionView>();
            string query = "select t.id, t.date, i.name, t.comment, t.from_value, fa.name, t.to_value, ta.name, ct.name, c.name, t.from_account_id, t.to_account_id " +
                "from transactions t, categories ct, classes c, accounts fa, accounts ta, items i " +
                "where t.item_id=i.id and i.category_id=ct.id and ct.class_id=c.id and t.from_account_id=fa.id and t.to_account_id=ta.id " +
                cond + " order by t.date, i.name_r";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new TransactionView()
                    {
                        TransactionID = reader.GetInt64(0),
                        Date = reader.GetDateTime(1),
                        Name = reader.GetString(2),
                        Comment = (reader.IsDBNull(3) ? "" : reader.GetString(3)),
                        FromValue = reader.GetInt64(4) / factors[reader.GetInt64(10)],
                        FromAccount = reader.GetString(5),
                        ToValue = reader.GetInt64(6) / factors[reader.GetInt64(11)],
                        ToAccount = reader.GetString(7),
                        Category = reader.GetString(8),
                        Class = reader.GetString(9)
                    };
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Shared reader for GetSpendingList and GetOccasionTransactionList. The query must return
        /// the columns id, date, item name, comment, value, account name and account id in that
        /// order. The account id picks the divisor for the value. Rows start unselected.
        /// </summary>
        private List<SelectableTransactionView> BuildSelectableTransactionViewList(Dictionary<long, decimal> factors, string query)
        {
            var list = new List<SelectableTransactionView>();
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // The comment is trimmed so that a whitespace-only comment counts as empty. In
                    // that case Description is just the item name; otherwise it becomes, for
                    // example, "Bread [weekly]".
                    var comment = (reader.IsDBNull(3) ? "" : reader.GetString(3).Trim());
                    var desc = (string.IsNullOrEmpty(comment) ? reader.GetString(2) : reader.GetString(2) + " [" + comment + "]");
                    var item = new SelectableTransactionView()
                    {
                        IsSelected = false,
                        TransactionID = reader.GetInt64(0),
                        Date = reader.GetDateTime(1),
                        Description = desc,
                        Value = reader.GetInt64(4) / factors[reader.GetInt64(6)],
                        Account = reader.GetString(5)
                    };
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Returns only transactions with a non-zero outgoing value. Unlike GetTransactionList,
        /// this method inserts the "and" itself when cond is non-empty, so callers pass the bare
        /// condition here.
        /// </summary>
        public List<SelectableTransactionView> GetSpendingList(Dictionary<long, decimal> factors, string cond)
        {
            string query = "select t.id, t.date, i.name, t.comment, t.from_value, a.name, t.from_account_id " +
                "from transactions t, accounts a, items i " +
                "where t.item_id=i.id and t.from_account_id=a.id and t.from_value<>0 " +
                (string.IsNullOrEmpty(cond) ? "" : "and") + " " + cond + " order by t.date, i.name_r";
            return BuildSelectableTransactionViewList(factors, query);
        }

        /// <summary>
        /// Selects the outgoing side of every transaction linked to the occasion through
        /// occasion_transactions. The occasion id is formatted into the SQL as a number, and the
        /// order matches GetSpendingList.
        /// </summary>
        public List<SelectableTransactionView> GetOccasionTransactionList(Dictionary<long, decimal> factors, long occasionId)
        {
            string query = "select t.id, t.date, i.name, t.comment, t.from_value, a.name, t.from_account_id " +
                "from transactions t, accounts a, items i, occasion_transactions o " +
                "where t.item_id=i.id and t.from_account_id=a.id and t.id=o.transaction_id and" +
                string.Format(" o.occasion_id={0}", occasionId) +
                " order by t.date, i.name_r";
            return BuildSelectableTransactionViewList(factors, query);
        }

        /// <summary>
        /// Totals one calendar day's movements per account as (input, output). The union returns a
        /// from-side sum flagged 0 and a to-side sum flagged 1. date(date) drops any time part
        /// before comparing. Because of "having s&gt;0", an account with zero total on one side
        /// yields no row for that side.
        /// </summary>
        public Dictionary<long, (decimal input, decimal output)> GetDaysTransactionList(
            Dictionary<long, decimal> factors, DateTime day)
        {
            var list = new Dictionary<long, (decimal input, decimal output)>();

            string query = "select sum(from_value) as s, from_account_id, 0 from transactions" +
                $" where date(date)='{day:yyyy-MM-dd}' group by from_account_id having s>0" +
                " union select sum(to_value) as s, to_account_id, 1 from transactions" +
                $" where date(date)='{day:yyyy-MM-dd}' group by to_account_id having s>0";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // An account with both outgoing and incoming totals arrives as two rows. The
                    // first row creates the entry and the second row is merged into it.
                    var id = reader.GetInt64(1);
                    if (list.TryGetValue(id, out var value))
                    {
                        // Outgoing totals go into output and incoming totals into input. For
                        // example, 1200 out and 500 in at factor 100 give (5, 12).
                        if (reader.GetInt32(2) == 0)
                            value.output += reader.GetInt64(0) / factors[id];
                        else
                            value.input += reader.GetInt64(0) / factors[id];
                        // The value tuple obtained from TryGetValue is a copy, so the updated pair
                        // must be written back or the added amount would be lost.
                        list[id] = value;
                    }
                    else
                    {
                        // First sight of the account: only the side named by the flag gets the
                        // amount, and the other side starts at zero so that a later row can add to
                        // it.
                        decimal input, output;
                        if (reader.GetInt32(2) == 0)
                        {
                            input = 0;
                            output = reader.GetInt64(0) / factors[id];
                        }
                        else
                        {
                            input = reader.GetInt64(0) / factors[id];
                            output = 0;
                        }
                        list.Add(id, (input, output));
                    }
                }
            return list;
        }

        /// <summary>
        /// Lists occasions alphabetically with their start and end dates. Only the comment may be
        /// null, and it becomes an empty string.
        /// </summary>
        public List<Occasion> GetOccasionList()
        {
            var list = new List<Occasion>();
            const string query = "select id, name, start_date, end_date, comment from occasions order by name";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var item = new Occasion()
                    {
                        Id = reader.GetInt64(0),
                        Name = reader.GetString(1),
                        StartDate = reader.GetDateTime(2),
                        EndDate = reader.GetDateTime(3),
                        Comment = (reader.IsDBNull(4) ? "" : reader.GetString(4))
                    };
                    list.Add(item);
                }
            return list;
        }

        /// <summary>
        /// Sums outgoing and incoming values per item between two dates, for one account or for
        /// every account of a currency. A non-null accountId wins and currency is then ignored. The
        /// dates are formatted as yyyy-MM-dd text and compared to t.date.
        /// </summary>
        public List<StatisticsView> GetStatistics(Dictionary<long, decimal> factors, long? accountId, string currency, DateTime fromDate, DateTime toDate)
        {
            string cond = string.Format("t.date>='{0:yyyy-MM-dd}' and t.date<='{1:yyyy-MM-dd}'", fromDate, toDate);
            string query;
            decimal factor;
            Dictionary<string, object> parameters = null;
            if (accountId != null)
            {
                // Account mode: the account id is written into the SQL text, and that account's
                // own factor scales every row.
                query = "select sum(from_value) as s, 0, i.name, c.name, l.name from transactions t, categories c, items i, classes l" +
                    $" where t.item_id=i.id and i.category_id=c.id and c.class_id=l.id and t.from_account_id={accountId} and {cond}" +
                    " group by i.name, c.name, l.name having s>0 union" +
                    " select 0, sum(to_value) as s, i.name, c.name, l.name from transactions t, categories c, items i, classes l" +
                    $" where t.item_id=i.id and i.category_id=c.id and c.class_id=l.id and t.to_account_id={accountId} and {cond}" +
                    " group by i.name, c.name, l.name having s>0";
                factor = factors[(long)accountId];
            }
            else
            {
                // Currency mode binds the currency as a parameter. One divisor is then taken for
                // all rows from the lowest-id account with that currency. The lookup passes -1 as
                // its fallback, and when that id has no factor the divisor is 2.
                parameters = new Dictionary<string, object> { ["@currency"] = currency };
                query = "select sum(from_value) as s, 0, i.name, c.name, l.name from transactions t, categories c, items i, classes l, accounts a where t.item_id=i.id and i.category_id=c.id and c.class_id=l.id and t.from_account_id=a.id and a.currency=@currency and " + cond +
                    " group by i.name, c.name, l.name having s>0 union" +
                    " select 0, sum(to_value) as s, i.name, c.name, l.name from transactions t, categories c, items i, classes l, accounts a where t.item_id=i.id and i.category_id=c.id and c.class_id=l.id and t.to_account_id=a.id and a.currency=@currency and " + cond +
                    " group by i.name, c.name, l.name having s>0";
                var acc = dbOps.GetElement<long>("select id from accounts where currency=@currency order by id limit 1", -1, parameters);
                factor = (factors.ContainsKey(acc) ? factors[acc] : 2);
            }

            var list = new List<StatisticsView>();
            using (IDbCommand cmd = dbOps.CreateCommand(query, parameters))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // Each union row has one real sum and a literal 0 in the other column, so f
                    // and t are never both set by the same row.
                    decimal f = reader.GetInt64(0) / factor;
                    decimal t = reader.GetInt64(1) / factor;
                    string itm = reader.GetString(2);
                    string cat = reader.GetString(3);
                    string cla = reader.GetString(4);

                    // Rows are merged by item name alone, so entries exist at most once per name
                    // and SingleOrDefault cannot find two. For example, (500, 0, Rent) and then
                    // (0, 200, Rent) at factor 100 give FromValue 5 and ToValue 2. Category and
                    // class come from the first row seen for that name.
                    var prev = list.SingleOrDefault(x => (string.Equals(x.Item, itm)));
                    if (prev == null)
                        list.Add(new StatisticsView()
                        {
                            Item = itm,
                            Category = cat,
                            Class = cla,
                            FromValue = f,
                            ToValue = t
                        });
                    else
                    {
                        prev.FromValue += f;
                        prev.ToValue += t;
                    }
                }
            // The list is sorted by item name before returning, because the union's row order is
            // not used.
            return list.OrderBy(x => x.Item).ToList();
        }

        /// <summary>
        /// Produces one row per funds date in the range, with the balance and that day's
        /// transaction totals, for one account or for a whole currency. The divisor is chosen as in
        /// GetStatistics, except that a missing lookup (-1) also falls back to 2.
        /// </summary>
        public List<FundsView> GetFundsViewList(Dictionary<long, decimal> factors, long? accountId, string currency, DateTime fromDate, DateTime toDate)
        {
            string cond = string.Format("f.date>='{0:yyyy-MM-dd}' and f.date<='{1:yyyy-MM-dd}'", fromDate, toDate);
            string query;
            decimal factor;
            Dictionary<string, object> parameters = null;
            if (accountId != null)
            {
                // Account mode: the subqueries add up transactions whose date equals the funds
                // row's date exactly, and the account id is written into the SQL text.
                query = "select f.date, f.value," +
                    $" (select sum(t1.from_value) from transactions t1 where t1.from_account_id={accountId} and t1.date=f.date)," +
                    $" (select sum(t2.to_value) from transactions t2 where t2.to_account_id={accountId} and t2.date=f.date)" +
                    $" from funds f where f.account_id={accountId} and {cond}" +
                    " order by f.date";
                factor = factors[(long)accountId];
            }
            else
            {
                parameters = new Dictionary<string, object> { ["@currency"] = currency };
                // In currency mode, each account's latest funds value up to the date and the
                // transactions of every account of the currency on that date are summed per date.
                query = "select f.date, (select sum(f2.value) from funds f2, accounts a2 where f2.account_id=a2.id and a2.currency=@currency and f2.date=(select max(f3.date) from funds f3 where f3.account_id=a2.id and f3.date<=f.date)), " +
                    "(select sum(t1.from_value) from transactions t1, accounts a1 where t1.from_account_id=a1.id and a1.currency=@currency and t1.date=f.date), (select sum(t2.to_value) from transactions t2, accounts a2 where t2.to_account_id=a2.id and a2.currency=@currency and t2.date=f.date) " +
                    "from funds f, accounts a where f.account_id=a.id and a.currency=@currency and " + cond + " group by f.date order by f.date";
                var acc = dbOps.GetElement<long>("select id from accounts where currency=@currency order by id limit 1", -1, parameters);
                factor = (acc >= 0 && factors.ContainsKey(acc) ? factors[acc] : 2);
            }

            var list = new List<FundsView>();
            using (IDbCommand cmd = dbOps.CreateCommand(query, parameters))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    DateTime date = reader.GetDateTime(0);
                    // Any sum with no matching rows is null and becomes 0. Outgoing sums fill
                    // Output and incoming sums fill Input.
                    decimal av = (reader.IsDBNull(1) ? 0 : reader.GetInt64(1) / factor);
                    decimal fv = (reader.IsDBNull(2) ? 0 : reader.GetInt64(2) / factor);
                    decimal tv = (reader.IsDBNull(3) ? 0 : reader.GetInt64(3) / factor);

                    list.Add(new FundsView { Date = date, Available = av, Input = tv, Output = fv });
                }
            return list;
        }

        /// <summary>
        /// Reads the lowest-id transaction matching cond, which follows "where" directly and may
        /// use the given parameters. Both values are scaled by the factors of their own accounts.
        /// </summary>
        public Transaction GetTransaction(Dictionary<long, decimal> factors, string cond, Dictionary<string, object> parameters = null)
        {
            var tr = new Transaction();
            string query = "select id, date, item_id, from_account_id, from_value, to_account_id, to_value, comment from transactions where " + cond + " order by id limit 1";
            using (IDbCommand cmd = dbOps.CreateCommand(query, parameters))
            using (IDataReader reader = cmd.ExecuteReader())
                if (reader.Read())
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // The assignments only read the current row, so the result is the same
                        // however many times they run.
                        tr.Id = reader.GetInt64(0);
                        tr.Date = reader.GetDateTime(1);
                        tr.ItemId = reader.GetInt64(2);
                        tr.FromAccountId = reader.GetInt64(3);
                        tr.FromValue = reader.GetInt64(4) / factors[reader.GetInt64(3)];
                        tr.ToAccountId = reader.GetInt64(5);
                        tr.ToValue = reader.GetInt64(6) / factors[reader.GetInt64(5)];
                        tr.Comment = reader.GetString(7);
                    }
            // Id stays 0 when no row was read, and that is how the method detects an empty result
            // and returns null.
            if (tr.Id == 0)
                return null;
            return tr;
        }

        /// <summary>
        /// Reads the first funds row matching cond and scales its value by that account's factor.
        /// The query has no ordering, so when several rows match, which one is returned depends on
        /// the database. No row leaves Id at 0 and gives null.
        /// </summary>
        public Fund GetFund(Dictionary<long, decimal> factors, string cond, Dictionary<string, object> parameters = null)
        {
            var ft = new Fund();
            string query = "select id, date, account_id, value from funds where " + cond;
            using (IDbCommand cmd = dbOps.CreateCommand(query, parameters))
            using (IDataReader reader = cmd.ExecuteReader())
                if (reader.Read())
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        ft.Id = reader.GetInt64(0);
                        ft.Date = reader.GetDateTime(1);
                        ft.AccountId = reader.GetInt64(2);
                        ft.Value = reader.GetInt64(3) / factors[reader.GetInt64(2)];
                    }
            if (ft.Id == 0)
                return null;
            return ft;
        }

        /// <summary>
        /// Lists loans by date and subject. Each loan's divisor is the factor of the first account
        /// in the given list whose currency matches the loan's, ignoring case. If no account has
        /// that currency, First throws InvalidOperationException.
        /// </summary>
        public List<Loan> GetLoanList(Dictionary<long, decimal> factors, List<AccountWithValue> accounts)
        {
            var list = new List<Loan>();
            string query = "select id, subject, date, term, payed_date, value, current_value, total_value, currency, type, comment from loans order by date, subject";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var currency = reader.GetString(8);
                    var factor = factors[accounts.First(x => string.Equals(x.Currency, currency, StringComparison.OrdinalIgnoreCase)).Id];
                    list.Add(new Loan()
                    {
                        Id = reader.GetInt64(0),
                        Subject = reader.GetString(1),
                        Date = reader.GetDateTime(2),
                        Term = reader.GetDateTime(3),
                        PayedDate = (reader.IsDBNull(4) ? default(DateTime?) : reader.GetDateTime(4)),
                        Value = reader.GetInt64(5) / factor,
                        CurrentValue = reader.GetInt64(6) / factor,
                        TotalValue = reader.GetInt64(7) / factor,
                        Currency = currency,
                        Type = (string.Equals(reader.GetString(9), "l", StringComparison.OrdinalIgnoreCase) ? "Lend" : "Borrow"),
                        Comment = (reader.IsDBNull(10) ? "" : reader.GetString(10))
                    });
                }
            return list;
        }

        /// <summary>
        /// Lists the transactions linked to one loan, in date and id order. All amounts use the
        /// divisor of the first account whose currency matches the loan's.
        /// </summary>
        public List<TransactionView> GetLoanTransactionList(Dictionary<long, decimal> factors,
            List<AccountWithValue> accounts, Loan loan)
        {
            var list = new List<TransactionView>();
            var factor = factors[accounts.First(x => string.Equals(x.Currency, loan.Currency, StringComparison.OrdinalIgnoreCase)).Id];

            // The second column takes from_value when it is positive and to_value otherwise,
            // giving one amount per transaction whatever its direction.
            string query = "select t.date, case when from_value>0 then from_value else to_value end, " +
                "l.interest, afr.name, ato.name, t.comment " +
                "from transactions t, loan_transactions l, accounts afr, accounts ato" +
                $" where l.loan_id={loan.Id} and l.transaction_id = t.id and" +
                " t.from_account_id=afr.id and t.to_account_id=ato.id order by t.date, t.id";
            using (IDbCommand cmd = dbOps.CreateCommand(query, null))
            using (IDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // FromValue carries the transaction amount and ToValue carries the loan
                    // interest column, both divided by the same factor. Id, Name, Category and
                    // Class are left unset.
                    list.Add(new TransactionView()
                    {
                        Date = reader.GetDateTime(0),
                        FromValue = reader.GetInt64(1) / factor,
                        ToValue = reader.GetInt64(2) / factor,
                        FromAccount = reader.GetString(3),
                        ToAccount = reader.GetString(4),
                        Comment = (reader.IsDBNull(5) ? "" : reader.GetString(5))
                    });
                }
            return list;
        }
    }

    /// <summary>
    /// Per-item totals built by GetStatistics, with FromValue for outgoing and ToValue for incoming
    /// amounts.
    /// </summary>
    public class StatisticsView
    {
        public string Item { get; set; }
        public string Category { get; set; }
        public string Class { get; set; }
        public decimal FromValue { get; set; }
        public decimal ToValue { get; set; }

        /// <summary>
        /// Net incoming minus outgoing, for example 2 - 5 = -3 for an item that spent more than it
        /// received.
        /// </summary>
        public decimal Diff
        {
            get { return ToValue - FromValue; }
        }
    }
}
