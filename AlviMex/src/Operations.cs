using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using LorsaRix.MelveRio;
using Newtonsoft.Json.Linq;

namespace AlviMex
{
    /// <summary>
    /// The program's data operations over one open database. Money is kept as integers scaled by
    /// the account's factor (10^decimals); dates are written as yyyy-MM-dd text. Every public
    /// data-changing method is a [SyncMethod] that logs its own arguments after commit, so an
    /// operation log can be replayed on a copy that shares the id history.
    /// </summary>
    public class Operations
    {
        /// <summary>
        /// Id of a row and of its parent: class id for categories, category id for items.
        /// </summary>
        public class IdParentId
        {
            public long Id { get; }
            public long ParentId { get; }

            public IdParentId(long id, long parentId)
            {
                Id = id;
                ParentId = parentId;
            }
        }

        private readonly DbOperationsSqliteCommon dbOps;
        private readonly SpecificQueries queries;
        private readonly string dbPath;
        private Dictionary<long, decimal> factors;
        // Rows changed before the last CompactDb, which resets the connection's count.
        private long changedRows;

        public List<AccountWithValue> AccountCache { get; private set; }
        public Dictionary<string, IdParentId> ItemCache { get; private set; }
        public Dictionary<string, IdParentId> CategoryCache { get; private set; }
        public Dictionary<string, long> ClassCache { get; private set; }
        public Guid DbGuid { get; }
        /// <summary>
        /// Null when no log path was given.
        /// </summary>
        public OperationLog OperationLog { get; }
        public bool DataHasChanged => changedRows + dbOps.ChangedRowCount > 0;

        /// <summary>
        /// Opens the file, or creates it with the schema when missing; a wrong password or another
        /// schema version throws. DbOperationsFactory.Initialize must have been called.
        /// </summary>
        public Operations(string dbPath, string password, string opLogPath)
        {
            this.dbPath = dbPath;
            var exists = DbFileOps.CheckFile(dbPath);
            dbOps = DbOperationsFactory.CreateInstance(dbPath, false, password);
            try
            {
                dbOps.Connect();
                if (!exists) DbFileOps.CreateDb(dbOps, false);
                var version = dbOps.GetElement<long>("select version from db_info", 0);
                if (version != DbFileOps.CurrentDbVersion) throw new CodeException($"Database version {version} is not supported");
                DbGuid = Guid.Parse(dbOps.GetElement("select guid from db_info"));
            }
            catch
            {
                dbOps.Disconnect();
                throw;
            }
            queries = new SpecificQueries(dbOps);
            LoadAccounts();
            LoadDefinitions();
            if (!string.IsNullOrEmpty(opLogPath)) OperationLog = new OperationLog(opLogPath);
            dbOps.DataChangeCountReset();
        }

        public static bool CheckPassword(string dbPath, string password)
        {
            return DbFileOps.CheckPassword(dbPath, password);
        }

        /// <summary>
        /// An empty old password means the file has none, an empty new one removes it. On the open
        /// file the live connection is rekeyed.
        /// </summary>
        public void ChangePassword(string dbPath, string oldPassword, string newPassword)
        {
            if (string.Equals(Path.GetFullPath(dbPath), Path.GetFullPath(this.dbPath), StringComparison.OrdinalIgnoreCase))
                DbFileOps.ChangePassword(dbOps, newPassword ?? "", false);
            else
                DbFileOps.ChangePassword(DbOperationsFactory.CreateInstance(dbPath, false, oldPassword ?? ""), newPassword ?? "", true);
        }

        /// <summary>
        /// Reindexes and vacuums; DataHasChanged keeps what it was.
        /// </summary>
        public void CompactDb()
        {
            changedRows += dbOps.ChangedRowCount;
            DbFileOps.Clean(dbOps, false);
            dbOps.DataChangeCountReset();
        }

        #region Helpers
        private static string D(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        private static Dictionary<string, object> P(params (string key, object value)[] p) => p.ToDictionary(x => x.key, x => x.value);

        private long Scale(decimal value, long accountId) => (long)Math.Round(value * factors[accountId], MidpointRounding.AwayFromZero);

        private AccountWithValue FindAccount(string name) => AccountCache.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        private decimal LoanFactor(string currency) => factors[AccountCache.First(x => string.Equals(x.Currency, currency, StringComparison.OrdinalIgnoreCase)).Id];

        private bool Exists(string query, long id) => dbOps.GetElement<long>($"select exists({query})", 0, P(("@id", id))) != 0;

        private void LoadAccounts()
        {
            AccountCache = queries.GetAccountWithValues();
            factors = AccountCache.ToDictionary(x => x.Id, x => (decimal)Math.Pow(10, x.Decimals));
        }

        private void LoadDefinitions()
        {
            ClassCache = new Dictionary<string, long>(dbOps.GetKeyVal<long>("select name, id from classes", 0L), StringComparer.OrdinalIgnoreCase);
            CategoryCache = new Dictionary<string, IdParentId>(queries.GetCategories(), StringComparer.OrdinalIgnoreCase);
            ItemCache = new Dictionary<string, IdParentId>(queries.GetItems(), StringComparer.OrdinalIgnoreCase);
        }

        private void InTransaction(Action action)
        {
            dbOps.Begin();
            try
            {
                action();
                dbOps.Commit();
            }
            catch
            {
                dbOps.Rollback();
                throw;
            }
        }

        private Transaction GetTransaction(long id) => queries.GetTransaction(factors, "id=@id", P(("@id", id))) ?? throw new CodeException($"Transaction {id} not found");

        /// <summary>
        /// Values in units; the special account's side is stored as 0.
        /// </summary>
        private long InsertTransaction(Transaction t)
        {
            var special = AccountCache.Single(x => x.IsSpecial).Id;
            return dbOps.InsertGetId("insert into transactions (date, item_id, from_account_id, from_value, to_account_id, to_value, comment) values (@d, @i, @fa, @fv, @ta, @tv, @c)",
                P(("@d", D(t.Date)), ("@i", t.ItemId), ("@fa", t.FromAccountId), ("@fv", t.FromAccountId == special ? 0 : Scale(t.FromValue, t.FromAccountId)),
                    ("@ta", t.ToAccountId), ("@tv", t.ToAccountId == special ? 0 : Scale(t.ToValue, t.ToAccountId)), ("@c", t.Comment ?? "")))
                ?? throw new CodeException("Can not add the transaction");
        }

        /// <summary>
        /// Adds delta (units) to the account's balance at date and every later one; a missing row at
        /// date starts from the latest earlier balance. The special account has no funds.
        /// </summary>
        private long? AdjustFund(AccountWithValue account, DateTime date, decimal delta)
        {
            if (account == null || account.IsSpecial) return null;
            var p = P(("@a", account.Id), ("@d", D(date)), ("@v", Scale(delta, account.Id)));
            if (queries.GetFund(factors, "account_id=@a and date=@d", p) == null)
                dbOps.Execute("insert into funds (date, account_id, value) values (@d, @a, coalesce((select value from funds where account_id=@a and date<@d order by date desc limit 1), 0))", p);
            dbOps.Execute("update funds set value=value+@v where account_id=@a and date>=@d", p);
            return account.Id;
        }

        private void RaiseFundChanged(IEnumerable<long?> ids)
        {
            foreach (var id in ids.Where(x => x != null).Distinct()) Triggers.FundChanged(id);
        }
        #endregion

        #region Transactions and funds
        public List<TransactionView> TransactionList(TransactionFilter filter)
        {
            var c = filter.ToString(factors);
            return queries.GetTransactionList(factors, c.Length > 0 ? " and " + c : "");
        }

        public List<SelectableTransactionView> GetSpendingList(TransactionFilter filter) => queries.GetSpendingList(factors, filter.ToString(factors));

        /// <summary>
        /// Writes the row only; the caller moves the balances through UpdateFunds.
        /// </summary>
        [SyncMethod(true)]
        public long AddTransaction(Transaction t)
        {
            var id = InsertTransaction(t);
            Triggers.TransactionChanged(id);
            OperationLog?.Add(OperationLog.Args(t));
            return id;
        }

        /// <summary>
        /// The from-account's balances at date and later go down by fromValue, the to-account's go
        /// up by toValue; the special account and unknown names are skipped.
        /// </summary>
        [SyncMethod]
        public void UpdateFunds(DateTime date, string fromAccount, decimal fromValue, string toAccount, decimal toValue)
        {
            var ids = new List<long?>();
            InTransaction(() => ids.AddRange(new[] { AdjustFund(FindAccount(fromAccount), date, -fromValue), AdjustFund(FindAccount(toAccount), date, toValue) }));
            LoadAccounts();
            RaiseFundChanged(ids);
            OperationLog?.Add(OperationLog.Args(date, fromAccount ?? "", fromValue, toAccount ?? "", toValue));
        }

        [SyncMethod]
        public void UpdateTransactionComment(long transactionId, string comment)
        {
            dbOps.Execute("update transactions set comment=@c where id=@id", P(("@c", comment ?? ""), ("@id", transactionId)));
            Triggers.TransactionChanged(transactionId);
            OperationLog?.Add(OperationLog.Args(transactionId, comment ?? ""));
        }

        /// <summary>
        /// Moves the date and the transaction's effect on both balances.
        /// </summary>
        [SyncMethod]
        public void RedateTransaction(long transactionId, DateTime date)
        {
            var t = GetTransaction(transactionId);
            var from = AccountCache.Single(x => x.Id == t.FromAccountId);
            var to = AccountCache.Single(x => x.Id == t.ToAccountId);
            var ids = new List<long?>();
            InTransaction(() =>
            {
                dbOps.Execute("update transactions set date=@d where id=@id", P(("@d", D(date)), ("@id", transactionId)));
                ids.AddRange(new[] { AdjustFund(from, t.Date, t.FromValue), AdjustFund(from, date, -t.FromValue), AdjustFund(to, t.Date, -t.ToValue), AdjustFund(to, date, t.ToValue) });
            });
            LoadAccounts();
            Triggers.TransactionChanged(transactionId);
            RaiseFundChanged(ids);
            OperationLog?.Add(OperationLog.Args(transactionId, date));
        }

        /// <summary>
        /// Deletes the row (a loan payment gives its values back to the loan); the caller takes the
        /// balances back through UpdateFunds.
        /// </summary>
        [SyncMethod]
        public void DeleteTransaction(long transactionId)
        {
            var t = GetTransaction(transactionId);
            var p = P(("@id", transactionId));
            var loanId = dbOps.GetElement<long>("select loan_id from loan_transactions where transaction_id=@id", 0, p);
            InTransaction(() =>
            {
                if (loanId != 0)
                {
                    var interest = dbOps.GetElement<long>("select coalesce(interest, 0) from loan_transactions where transaction_id=@id", 0, p);
                    dbOps.Execute("delete from loan_transactions where transaction_id=@id", p);
                    ChangeLoan(loanId, t, -1, interest);
                }
                dbOps.Execute("delete from transactions where id=@id", p);
            });
            Triggers.TransactionChanged(transactionId);
            if (loanId != 0) Triggers.LoanChanged(loanId);
            OperationLog?.Add(OperationLog.Args(transactionId));
        }

        /// <summary>
        /// Account id -> (incoming sum, outgoing sum) of the day.
        /// </summary>
        public Dictionary<long, (decimal input, decimal output)> GetDaysTransactionList(DateTime day) => queries.GetDaysTransactionList(factors, day);
        #endregion

        #region Views
        public List<StatisticsView> GetStatistics(long? accountId, string currency, DateTime from, DateTime to) => queries.GetStatistics(factors, accountId, currency, from, to);

        public List<FundsView> GetFundsViewList(long? accountId, string currency, DateTime from, DateTime to) => queries.GetFundsViewList(factors, accountId, currency, from, to);

        public DateTime GetOldestTransactionDate() => dbOps.GetElement<DateTime>("select min(date) from transactions", DateTime.Today);

        /// <summary>
        /// Empty when there are no transactions.
        /// </summary>
        public Dictionary<string, object> GetDbDescription()
        {
            return dbOps.GetElement<long>("select count(*) from transactions", 0) == 0 ? new Dictionary<string, object>() : queries.GetDbDescription();
        }
        #endregion

        #region Occasions
        public List<Occasion> GetOccasionList() => queries.GetOccasionList();

        public Occasion LoadOccasion(long id) => GetOccasionList().FirstOrDefault(x => x.Id == id);

        public Occasion LoadOccasion(string name) => GetOccasionList().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        public List<SelectableTransactionView> GetOccasionTransactionList(long occasionId) => queries.GetOccasionTransactionList(factors, occasionId);

        private static Dictionary<string, object> OccasionParams(Occasion o) => P(("@id", o.Id), ("@n", o.Name), ("@s", D(o.StartDate)), ("@e", D(o.EndDate)), ("@c", o.Comment ?? ""));

        [SyncMethod(true)]
        public long AddOccasion(Occasion o)
        {
            var id = dbOps.InsertGetId("insert into occasions (name, start_date, end_date, comment) values (@n, @s, @e, @c)", OccasionParams(o)) ?? throw new CodeException($"Can not add occasion {o.Name}");
            OperationLog?.Add(OperationLog.Args(o));
            return id;
        }

        [SyncMethod]
        public void UpdateOccasion(Occasion o)
        {
            dbOps.Execute("update occasions set name=@n, start_date=@s, end_date=@e, comment=@c where id=@id", OccasionParams(o));
            OperationLog?.Add(OperationLog.Args(o));
        }

        /// <summary>
        /// Its transaction links go with it.
        /// </summary>
        [SyncMethod]
        public void RemoveOccasion(long occasionId)
        {
            dbOps.Execute("delete from occasions where id=@id", P(("@id", occasionId)));
            OperationLog?.Add(OperationLog.Args(occasionId));
        }

        /// <summary>
        /// Pairs already present are ignored; an empty list does nothing.
        /// </summary>
        [SyncMethod(true)]
        public void AddOccasionTransactions(List<(long occasionId, long transactionId)> pairs)
        {
            if (pairs.Count == 0) return;
            InTransaction(() => pairs.ForEach(x => dbOps.Execute("insert or ignore into occasion_transactions (occasion_id, transaction_id) values (@o, @t)", P(("@o", x.occasionId), ("@t", x.transactionId)))));
            OperationLog?.Add(OperationLog.Args(pairs));
        }

        [SyncMethod]
        public void RemoveOccasionTransactions(List<(long occasionId, long transactionId)> pairs)
        {
            if (pairs.Count == 0) return;
            InTransaction(() => pairs.ForEach(x => dbOps.Execute("delete from occasion_transactions where occasion_id=@o and transaction_id=@t", P(("@o", x.occasionId), ("@t", x.transactionId)))));
            OperationLog?.Add(OperationLog.Args(pairs));
        }
        #endregion

        #region Loans
        public List<Loan> GetLoanList() => queries.GetLoanList(factors, AccountCache);

        public List<TransactionView> GetLoanTransactionList(Loan loan) => queries.GetLoanTransactionList(factors, AccountCache, loan);

        /// <summary>
        /// Stored with the factor of the first account in the loan's currency; nothing is paid yet.
        /// </summary>
        [SyncMethod]
        public long AddLoan(Loan l)
        {
            var f = LoanFactor(l.Currency);
            var id = dbOps.InsertGetId("insert into loans (subject, date, term, value, current_value, total_value, currency, type, comment) values (@s, @d, @t, @v, @v, 0, @c, @y, @m)",
                P(("@s", l.Subject), ("@d", D(l.Date)), ("@t", D(l.Term)), ("@v", (long)Math.Round(l.Value * f, MidpointRounding.AwayFromZero)), ("@c", l.Currency),
                    ("@y", l.Type.Substring(0, 1).ToLowerInvariant()), ("@m", l.Comment ?? ""))) ?? throw new CodeException($"Can not add loan {l.Subject}");
            Triggers.LoanChanged(id);
            OperationLog?.Add(OperationLog.Args(l));
            return id;
        }

        /// <summary>
        /// A payment of the loan: t (on the *Loan item, between an account and INOUT) carries the
        /// whole sum paid, interest included. The loan's current value drops by the sum less the
        /// interest, its total grows by the sum; a current value reaching 0 marks the loan payed.
        /// The caller moves the balances through UpdateFunds.
        /// </summary>
        [SyncMethod]
        public void AddLoanTransaction(long loanId, Transaction t, decimal interest)
        {
            long id = 0;
            t.ItemId = ItemCache["*Loan"].Id;
            var currency = dbOps.GetElement("select currency from loans where id=@id", P(("@id", loanId)));
            var i = (long)Math.Round(interest * LoanFactor(currency), MidpointRounding.AwayFromZero);
            InTransaction(() =>
            {
                id = InsertTransaction(t);
                dbOps.Execute("insert into loan_transactions (transaction_id, loan_id, interest) values (@t, @l, @i)", P(("@t", id), ("@l", loanId), ("@i", i)));
                ChangeLoan(loanId, t, 1, i);
            });
            Triggers.TransactionChanged(id);
            Triggers.LoanChanged(loanId);
            OperationLog?.Add(OperationLog.Args(loanId, t, interest));
        }

        /// <summary>
        /// sign 1 applies a payment of t's sum with interest (scaled) to the loan, -1 takes it back.
        /// </summary>
        private void ChangeLoan(long loanId, Transaction t, int sign, long interest)
        {
            var p = P(("@id", loanId), ("@d", D(t.Date)));
            var f = LoanFactor(dbOps.GetElement("select currency from loans where id=@id", p));
            var sum = sign * (long)Math.Round((t.FromValue + t.ToValue) * f, MidpointRounding.AwayFromZero);
            p["@p"] = sum - sign * interest;
            p["@s"] = sum;
            dbOps.Execute("update loans set current_value=current_value-@p, total_value=total_value+@s where id=@id", p);
            dbOps.Execute("update loans set payed_date=case when current_value<=0 then @d else null end where id=@id", p);
        }
        #endregion

        #region Definitions
        public List<Dictionary<string, object>> GetItemViewList() => queries.GetItemViewList();
        public List<Dictionary<string, object>> GetCategoryViewList() => queries.GetCategoryViewList();
        public List<Dictionary<string, object>> GetClassViewList() => queries.GetClassViewList();
        public List<Dictionary<string, object>> GetAccountViewList() => queries.GetAccountViewList();

        /// <summary>
        /// The *Loan item counts as used.
        /// </summary>
        public bool IsItemUsed(long id) => Exists("select 1 from transactions where item_id=@id union select 1 from items where id=@id and name='*Loan'", id);
        public bool IsCategoryUsed(long id) => Exists("select 1 from items where category_id=@id", id);
        public bool IsClassUsed(long id) => Exists("select 1 from categories where class_id=@id", id);
        public bool IsAccountUsed(long id) => Exists("select 1 from transactions where from_account_id=@id or to_account_id=@id", id);

        /// <summary>
        /// In one DB transaction: prepare (when given), deletes, updates, inserts; then the caches.
        /// </summary>
        private void SaveRows<T>(string table, List<T> added, List<T> changed, List<T> removed, Func<T, long> id, Func<T, Dictionary<string, object>> values, string update, string insert, string prepare = null)
        {
            InTransaction(() =>
            {
                if (prepare != null) dbOps.Execute(prepare);
                removed.ForEach(x => dbOps.Execute($"delete from {table} where id=@id", P(("@id", id(x)))));
                changed.ForEach(x => dbOps.Execute($"update {table} set {update} where id=@id", values(x)));
                added.ForEach(x => dbOps.Execute($"insert into {table} {insert}", values(x)));
            });
            LoadAccounts();
            LoadDefinitions();
        }

        [SyncMethod]
        public void SaveItems(List<ItemView> added, List<ItemView> changed, List<ItemView> removed)
        {
            SaveRows("items", added, changed, removed, x => x.Id, x => P(("@id", x.Id), ("@n", x.Name), ("@r", x.Name.ReduceText()), ("@c", CategoryCache[x.Category].Id), ("@m", x.Comment ?? "")),
                "name=@n, name_r=@r, category_id=@c, comment=@m", "(name, name_r, category_id, comment) values (@n, @r, @c, @m)");
            Triggers.ItemChanged(null);
            OperationLog?.Add(OperationLog.Args(added, changed, removed));
        }

        [SyncMethod]
        public void SaveCategories(List<CategoryView> added, List<CategoryView> changed, List<CategoryView> removed)
        {
            SaveRows("categories", added, changed, removed, x => x.Id, x => P(("@id", x.Id), ("@n", x.Name), ("@c", ClassCache[x.Class]), ("@m", x.Comment ?? "")),
                "name=@n, class_id=@c, comment=@m", "(name, class_id, comment) values (@n, @c, @m)");
            Triggers.CategoryChanged(null);
            OperationLog?.Add(OperationLog.Args(added, changed, removed));
        }

        [SyncMethod]
        public void SaveClasses(List<ClassView> added, List<ClassView> changed, List<ClassView> removed)
        {
            SaveRows("classes", added, changed, removed, x => x.Id, x => P(("@id", x.Id), ("@n", x.Name), ("@m", x.Comment ?? "")),
                "name=@n, comment=@m", "(name, comment) values (@n, @m)");
            Triggers.ClassChanged(null);
            OperationLog?.Add(OperationLog.Args(added, changed, removed));
        }

        /// <summary>
        /// A new default account takes the flag from the old one; the decimals of an account in use
        /// can not change.
        /// </summary>
        [SyncMethod]
        public void SaveAccounts(List<AccountView> added, List<AccountView> changed, List<AccountView> removed)
        {
            if (changed.Any(x => factors[x.Id] != (decimal)Math.Pow(10, x.Decimals) && IsAccountUsed(x.Id)))
                throw new CodeException("The decimals of an account in use can not change");
            var oldDefault = AccountCache.Single(x => x.IsDefault).Id;
            if (!added.Concat(changed).Any(x => x.IsDefault) && changed.Concat(removed).Any(x => x.Id == oldDefault))
                throw new CodeException("One account must stay the default");
            SaveRows("accounts", added, changed, removed, x => x.Id,
                x => P(("@id", x.Id), ("@n", x.Name), ("@l", x.Location ?? ""), ("@c", x.Currency), ("@m", x.Comment ?? ""), ("@d", x.Decimals), ("@t", D(x.Date)), ("@a", x.IsActive), ("@f", x.IsDefault ? 1 : (object)null)),
                "name=@n, location=@l, currency=@c, comment=@m, decimals=@d, date=@t, is_active=@a, is_default=@f",
                "(name, location, currency, comment, decimals, date, is_active, is_default) values (@n, @l, @c, @m, @d, @t, @a, @f)",
                added.Concat(changed).Any(x => x.IsDefault) ? "update accounts set is_default=null where is_default<>0" : null);
            Triggers.AccountChanged(null);
            OperationLog?.Add(OperationLog.Args(added, changed, removed));
        }
        #endregion

        #region Operation log
        /// <summary>
        /// Runs every logged operation of the file through the [SyncMethod] of that name, with this
        /// instance's logging paused. A duplicate refused where the method allows it counts as done.
        /// </summary>
        public (int okCount, List<string> errors) ReplayOperationList(string filePath)
        {
            var ok = 0;
            var errors = new List<string>();
            var active = OperationLog?.IsActive ?? false;
            if (OperationLog != null) OperationLog.IsActive = false;
            // The balances logged after a transaction that was not replayed (a duplicate or an error) are not moved again.
            var skipFunds = false;
            try
            {
                foreach (var op in new OperationLog(filePath).GetOperationList())
                {
                    if (skipFunds && op.Method == nameof(UpdateFunds)) { skipFunds = false; continue; }
                    skipFunds = false;
                    var m = GetType().GetMethods().FirstOrDefault(x => x.Name == op.Method && x.GetCustomAttribute<SyncMethodAttribute>() != null
                        && x.GetParameters().Length == op.Parameters.Count && x.GetParameters().Select((p, i) => op.Parameters[i].type != null && p.ParameterType.IsAssignableFrom(op.Parameters[i].type)).All(b => b));
                    try
                    {
                        if (m == null) throw new CodeException("unknown operation");
                        var args = op.GetArgs();
                        var ps = m.GetParameters();
                        for (var i = 0; i < args.Length; i++)
                            if (args[i] is JToken j) args[i] = j.ToObject(ps[i].ParameterType);
                        m.Invoke(this, args);
                        ok++;
                    }
                    catch (Exception xcp)
                    {
                        var e = xcp is TargetInvocationException ? xcp.InnerException : xcp;
                        skipFunds = true;
                        if (m?.GetCustomAttribute<SyncMethodAttribute>().IgnoreDuplicate == true && e.Message.Contains("UNIQUE constraint failed"))
                            ok++;
                        else
                            errors.Add($"{op.ExecDate:G} {op.Method}: {e.Message}");
                    }
                }
            }
            finally
            {
                if (OperationLog != null) OperationLog.IsActive = active;
            }
            return (ok, errors);
        }

        /// <summary>
        /// Descriptor -> latest synced log date.
        /// </summary>
        public Dictionary<string, DateTime> GetSyncData() => dbOps.GetKeyVal<DateTime>("select guid, max(sync_date) from db_sync group by guid", DateTime.MinValue);

        public void SetSyncData(string guid, DateTime syncDate, int okCount, int errorCount)
        {
            dbOps.Execute("insert or replace into db_sync (sync_date, guid, ok_count, error_count) values (@d, @g, @o, @e)",
                P(("@d", syncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)), ("@g", guid), ("@o", okCount), ("@e", errorCount)));
        }
        #endregion
    }
}
