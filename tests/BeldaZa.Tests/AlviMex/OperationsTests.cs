/*
 * Tests Operations on a real encrypted SQLite file that OperationsSandbox creates fresh for each
 * test in its own temp folder and removes on Dispose. The sandbox registers the SQLite back end
 * before any Open, seeds definitions, and adds transactions in two calls, AddTransaction for the
 * row and then UpdateFunds for the balances. Tests trace balances through a fixed
 * three-transaction set and check filtering, statistics, occasions, loans, definitions and
 * compaction. Finally they replay one copy's operation log into another to show both end up with
 * the same rows and balances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AlviMex;
using BeldaZa.Helper;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.AlviMex
{
    /// <summary>A real encrypted file in a temp folder, opened the way the program's start does.</summary>
    public abstract class OperationsSandbox : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder, and xUnit makes one instance per test, so tests never
        /// share a file.
        /// </summary>
        protected readonly string Dir = ExtensionMethods.CreateTempDir();
        protected string DbPath => Path.Combine(Dir, "BeldaZa8.db");
        protected static readonly DateTime D1 = new DateTime(2024, 3, 1), D2 = new DateTime(2024, 3, 10), D3 = new DateTime(2024, 3, 20);

        protected OperationsSandbox()
        {
            // Registered before any Open, so that opening a file gets a DbOperationsSqlite for its
            // path, its operation log and its password.
            DbOperationsFactory.Initialize((p, r, pw) => new DbOperationsSqlite(p, r, pw));
        }

        public void Dispose()
        {
            // Deleting can throw IOException while a file is still held; that is swallowed so
            // Dispose itself does not throw.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The operation log sits beside the file with the .oplog extension, so BeldaZa8.db gives
        /// BeldaZa8.oplog; the first Open creates the file.
        /// </summary>
        protected Operations Open(string path = null, string password = "pw") => new Operations(path ?? DbPath, password, Path.ChangeExtension(path ?? DbPath, ".oplog"));

        /// <summary>
        /// An unencrypted SQLite file starts with the ASCII header "SQLite format 3", and an
        /// encrypted one does not, so the first 15 bytes tell them apart.
        /// </summary>
        protected static bool IsPlain(string path) => Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 15) == "SQLite format 3";

        /// <summary>Class Home > category Food > items Bread, Salary; account Bank (USD, 0 decimals) beside Cash (EUR).</summary>
        protected static Operations Seed(Operations op)
        {
            op.SaveClasses(new List<ClassView> { new ClassView { Name = "Home" } }, new List<ClassView>(), new List<ClassView>());
            op.SaveCategories(new List<CategoryView> { new CategoryView { Name = "Food", Class = "Home" } }, new List<CategoryView>(), new List<CategoryView>());
            op.SaveItems(new List<ItemView> { new ItemView { Name = "Bread", Category = "Food" }, new ItemView { Name = "Salary", Category = "Food" } }, new List<ItemView>(), new List<ItemView>());
            op.SaveAccounts(new List<AccountView> { new AccountView { Name = "Bank", Location = "", Currency = "USD", Decimals = 0, Date = D1, IsActive = true } }, new List<AccountView>(), new List<AccountView>());
            return op;
        }

        /// <summary>
        /// Single throws unless exactly one cached account has the name.
        /// </summary>
        protected static long Acc(Operations op, string name) => op.AccountCache.Single(x => x.Name == name).Id;

        protected static decimal Available(Operations op, string name) => op.AccountCache.Single(x => x.Name == name).Available;

        /// <summary>Adds the row, then moves the balances as the program does.</summary>
        protected static long Add(Operations op, DateTime date, string item, string from, decimal fromValue, string to, decimal toValue, string comment = "")
        {
            // Storing the row and moving the balances are two calls; a test below undoes a delete
            // the same way, with UpdateFunds given a negated value.
            var id = op.AddTransaction(new Transaction { Date = date, ItemId = op.ItemCache[item].Id, FromAccountId = Acc(op, from), FromValue = fromValue, ToAccountId = Acc(op, to), ToValue = toValue, Comment = comment });
            op.UpdateFunds(date, from, fromValue, to, toValue);
            return id;
        }

        /// <summary>Salary 100 in on D1, bread 30.25 out on D2, 40 out on D3, all on Cash.</summary>
        protected static Operations WithTransactions(Operations op)
        {
            Seed(op);
            // Cash traced: 0 + 100 = 100 on D1, 100 - 30.25 = 69.75 on D2, 69.75 - 40 = 29.75 on
            // D3; INOUT is the outside side and takes the zero value.
            Add(op, D1, "Salary", "INOUT", 0, "Cash", 100);
            Add(op, D2, "Bread", "Cash", 30.25m, "INOUT", 0, "rye");
            Add(op, D3, "Bread", "Cash", 40, "INOUT", 0);
            return op;
        }
    }

    public class OperationsTests : OperationsSandbox
    {
        [Fact]
        public void CreatesAnEncryptedFileThatOpensOnlyWithItsPassword()
        {
            var guid = Open().DbGuid;
            Assert.False(IsPlain(DbPath));
            Assert.True(Operations.CheckPassword(DbPath, "pw"));
            Assert.False(Operations.CheckPassword(DbPath, "bad"));
            // A wrong password fails both the check and the open.
            Assert.ThrowsAny<Exception>(() => Open(password: "bad"));
            var op = Open();
            Assert.Equal(guid, op.DbGuid);
            // A new file already holds the special INOUT account and the *Loan item, with no
            // description entries and no pending change.
            Assert.Contains(op.AccountCache, x => x.IsSpecial && x.Name == "INOUT");
            Assert.Contains("*Loan", op.ItemCache.Keys);
            Assert.Empty(op.GetDbDescription());
            Assert.False(op.DataHasChanged);
        }

        [Fact]
        public void ChangesThePasswordOfTheOpenFileAndRemovesItFromAnother()
        {
            var op = Open();
            // The password holds a semicolon and a quote, characters that connection strings and
            // SQL treat specially, so they must pass through intact.
            op.ChangePassword(DbPath, "pw", "n;e'w");
            Assert.True(Operations.CheckPassword(DbPath, "n;e'w"));
            Assert.False(Operations.CheckPassword(DbPath, "pw"));
            Assert.Equal(op.DbGuid, Open(password: "n;e'w").DbGuid);

            var copy = Path.Combine(Dir, "copy.db");
            File.Copy(DbPath, copy);
            // Changing to an empty password leaves the copy unencrypted, and changing from empty
            // encrypts it again.
            op.ChangePassword(copy, "n;e'w", "");
            Assert.True(IsPlain(copy));
            op.ChangePassword(copy, "", "other");
            Assert.True(Operations.CheckPassword(copy, "other"));
        }

        [Fact]
        public void TransactionsAndUpdateFundsMoveTheBalances()
        {
            var op = WithTransactions(Open());
            Assert.Equal(29.75m, Available(op, "Cash"));
            // One row per transaction date for Cash: 100, 69.75, 29.75; the INOUT account has no
            // rows.
            Assert.Equal(new[] { 100m, 69.75m, 29.75m }, op.GetFundsViewList(Acc(op, "Cash"), null, D1, D3).Select(x => x.Available));
            Assert.DoesNotContain(op.GetFundsViewList(Acc(op, "INOUT"), null, D1, D3), x => true);
            Assert.Equal((100m, 0m), op.GetDaysTransactionList(D1)[Acc(op, "Cash")]);
            Assert.Equal(D1, op.GetOldestTransactionDate());
            // The count is formatted with "N" in the current culture, so the expected text is
            // built the same way instead of being written out.
            Assert.Equal(3m.ToString("N"), op.GetDbDescription()["Number of transactions"]);
            Assert.True(op.DataHasChanged);

            // A transfer between two accounts of other decimals moves both.
            Add(op, D2, "Bread", "Cash", 10, "Bank", 11);
            // After 10 leaves Cash on D2 (11 into Bank), Cash reads 100, 59.75, 19.75, and Bank,
            // which starts at 0, holds 11.
            Assert.Equal(new[] { 100m, 59.75m, 19.75m }, op.GetFundsViewList(Acc(op, "Cash"), null, D1, D3).Select(x => x.Available));
            Assert.Equal(11m, Available(op, "Bank"));
        }

        [Fact]
        public void RedateAndDeleteTakeTheBalancesAlong()
        {
            var op = WithTransactions(Open());
            var fired = new List<long?>();
            Action<long?> h = fired.Add;
            // The handler goes on a static event, so finally removes it, keeping other tests from
            // seeing it.
            Triggers.FundChangedEvent += h;
            try
            {
                var bread = op.TransactionList(new TransactionFilter { UseDate = false, UseComment = true, Comment = "rye" }).Single();
                op.RedateTransaction(bread.TransactionID, D3);
                // Moving the 30.25 from D2 to D3 leaves D2 at 100 while D3 stays 29.75, and the
                // event fires once, with Cash's id.
                Assert.Equal(new[] { 100m, 100m, 29.75m }, op.GetFundsViewList(Acc(op, "Cash"), null, D1, D3).Select(x => x.Available));
                Assert.Equal(new long?[] { Acc(op, "Cash") }, fired);

                op.UpdateTransactionComment(bread.TransactionID, "white");
                Assert.Equal("white", op.TransactionList(new TransactionFilter { UseDate = false }).Single(x => x.TransactionID == bread.TransactionID).Comment);

                op.DeleteTransaction(bread.TransactionID);
                // The delete alone does not restore the balance here; adding -30.25 back does:
                // 29.75 + 30.25 = 60.
                op.UpdateFunds(D3, "Cash", -30.25m, "INOUT", 0);
                Assert.Equal(60m, Available(op, "Cash"));
                Assert.Equal(2, op.TransactionList(new TransactionFilter { UseDate = false }).Count);
            }
            finally
            {
                Triggers.FundChangedEvent -= h;
            }
        }

        [Fact]
        public void ListsByDateTextAccountAndValueRange()
        {
            var op = WithTransactions(Open());
            // Salary 500 into Bank on D2 gives the date, text, account and subject filters rows to
            // drop.
            Add(op, D2, "Salary", "INOUT", 0, "Bank", 500);
            List<string> Names(TransactionFilter f) => op.TransactionList(f).Select(x => $"{x.Name}:{x.FromValue + x.ToValue}").ToList();

            // Names adds FromValue and ToValue, since one of them is 0 in each row; D2 to D3 keeps
            // both D2 rows and the D3 one.
            Assert.Equal(new[] { "Bread:30.25", "Salary:500", "Bread:40" }, Names(new TransactionFilter { DateFrom = D2, DateTo = D3 }));
            // Upper-case "BREAD" still matches, so the name-or-comment filter ignores case.
            Assert.Equal(new[] { "Bread:30.25", "Bread:40" }, Names(new TransactionFilter { UseDate = false, UseNameOrComment = true, NameOrComment = "BREAD" }));
            var cash = op.AccountCache.Single(x => x.Name == "Cash");
            // Bounds of 35 to 50 on Cash's outgoing value keep only the 40.
            Assert.Equal(new[] { "Bread:40" }, Names(new TransactionFilter { UseDate = false, UseFromAccount = true, FromAccount = cash, UseFromValue = true, FromValueFrom = 35, FromValueTo = 50 }));
            // Subject Salary matches both incomes, 100 into Cash and 500 into Bank.
            Assert.Equal(new[] { "Salary:100", "Salary:500" }, Names(new TransactionFilter(op) { UseDate = false, UseToAccount = false, UseSubject = true, Subject = new NameId<long>("Salary", op.ItemCache["Salary"].Id) }));

            // Fractional bounds on a machine whose culture writes a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 30.25 is written 30,25; the filter must still find the 30.25 row, with
            // the lower bound included.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(30.25m, op.TransactionList(new TransactionFilter { UseDate = false, UseFromAccount = true, FromAccount = cash, UseFromValue = true, FromValueFrom = 30.25m, FromValueTo = 35.5m }).Single().FromValue);
            }
            finally
            {
                // Restored in finally, because CurrentCulture belongs to the thread and later code
                // runs under it.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StatisticsPerAccountAndPerCurrency()
        {
            var op = WithTransactions(Open());
            op.SaveAccounts(new List<AccountView> { new AccountView { Name = "Wallet", Location = "", Currency = "EUR", Decimals = 2, Date = D1, IsActive = true } }, new List<AccountView>(), new List<AccountView>());
            // Wallet, also in EUR, spends 5 on D2, so per-account and per-currency results differ.
            Add(op, D2, "Bread", "Wallet", 5, "INOUT", 0);

            var s = op.GetStatistics(Acc(op, "Cash"), null, D1, D3);
            // Cash's statistics are summed per item: Bread 30.25 + 40 = 70.25 out, Salary 100 in.
            Assert.Equal(new[] { ("Bread", 70.25m, 0m), ("Salary", 0m, 100m) }, s.Select(x => (x.Item, x.FromValue, x.ToValue)));
            // By currency, the Wallet's 5 joins Cash's bread: 70.25 + 5 = 75.25.
            Assert.Equal(75.25m, op.GetStatistics(null, "EUR", D1, D3).Single(x => x.Item == "Bread").FromValue);

            // Funds of the currency: both accounts' balances and movements on each date.
            var funds = op.GetFundsViewList(null, "EUR", D1, D3);
            // Per date over Cash and Wallet: D1 brings in 100; D2 spends 30.25 + 5 = 35.25,
            // leaving 64.75; D3 spends 40, leaving 24.75.
            Assert.Equal(new[] { (100m, 0m, 100m), (64.75m, 35.25m, 0m), (24.75m, 40m, 0m) }, funds.Select(x => (x.Available, x.Output, x.Input)));
        }

        [Fact]
        public void OccasionsKeepTheirTransactions()
        {
            var op = WithTransactions(Open());
            var spending = op.GetSpendingList(new TransactionFilter { UseDate = false });
            // Only the two outgoing rows are listed, each with its comment in brackets after the
            // item name; Salary's income is left out.
            Assert.Equal(new[] { "Bread [rye]", "Bread" }, spending.Select(x => x.Description));

            var id = op.AddOccasion(new Occasion { Name = "Trip", StartDate = D1, EndDate = D3 });
            // The lower-case name finds Trip, so the lookup by name ignores case; the lookup by id
            // is used below.
            var o = op.LoadOccasion("trip");
            Assert.Equal((id, D3), (o.Id, o.EndDate));
            o.Comment = "spring";
            op.UpdateOccasion(o);
            Assert.Equal("spring", op.LoadOccasion(id).Comment);
            // A second occasion named TRIP is refused, names being unique regardless of case.
            Assert.ThrowsAny<Exception>(() => op.AddOccasion(new Occasion { Name = "TRIP", StartDate = D1, EndDate = D1 }));

            var pairs = spending.Select(x => (id, x.TransactionID)).ToList();
            op.AddOccasionTransactions(pairs);
            // Adding a pair that is already present does not count it twice: the sum stays 30.25 +
            // 40 = 70.25.
            op.AddOccasionTransactions(pairs.Take(1).ToList());
            Assert.Equal(70.25m, op.GetOccasionTransactionList(id).Sum(x => x.Value));
            op.RemoveOccasionTransactions(pairs.Take(1).ToList());
            // Removing the first pair leaves only the 40.
            Assert.Equal(40m, op.GetOccasionTransactionList(id).Single().Value);

            op.RemoveOccasion(id);
            Assert.Empty(op.GetOccasionList());
            Assert.Null(op.LoadOccasion(id));
        }

        [Fact]
        public void LoanPaymentsChangeTheLoanAndDeletingOneGivesItBack()
        {
            var op = WithTransactions(Open());
            var loanId = op.AddLoan(new Loan { Subject = "Ann", Date = D1, Term = D3, Value = 50, Currency = "eur", Type = "Lend" });
            var pay = new Transaction { Date = D2, FromAccountId = Acc(op, "INOUT"), ToAccountId = Acc(op, "Cash"), ToValue = 52, Comment = "" };
            // The third argument, 2, appears below as the loan transaction's ToValue, beside the
            // 52 paid in.
            op.AddLoanTransaction(loanId, pay, 2);

            var loan = op.GetLoanList().Single();
            // After 52 is paid on D2, the loan of 50 stands at 0, with 52 paid in total.
            Assert.Equal(("Lend", 50m, 0m, 52m, (DateTime?)D2), (loan.Type, loan.Value, loan.CurrentValue, loan.TotalValue, loan.PayedDate));
            var t = op.GetLoanTransactionList(loan).Single();
            Assert.Equal((52m, 2m, "Cash"), (t.FromValue, t.ToValue, t.ToAccount));

            // Deleting the *Loan row gives the loan back: 50 open, nothing paid, no payment date.
            op.DeleteTransaction(op.TransactionList(new TransactionFilter { UseDate = false }).Single(x => x.Name == "*Loan").TransactionID);
            loan = op.GetLoanList().Single();
            Assert.Equal((50m, 0m, (DateTime?)null), (loan.CurrentValue, loan.TotalValue, loan.PayedDate));
            Assert.Empty(op.GetLoanTransactionList(loan));
        }

        [Fact]
        public void DefinitionsAreSavedAndRowsInUseAreRefused()
        {
            var op = WithTransactions(Open());
            var items = op.GetItemViewList();
            // Items come sorted by name, the built-in *Loan first, and it counts as used although
            // no transaction names it.
            Assert.Equal(new object[] { "*Loan", "Bread", "Salary" }, items.Select(x => x["Name"]));
            var bread = op.ItemCache["Bread"].Id;
            Assert.True(op.IsItemUsed(bread));
            Assert.True(op.IsItemUsed(op.ItemCache["*Loan"].Id));
            Assert.True(op.IsCategoryUsed(op.CategoryCache["Food"].Id));
            Assert.True(op.IsClassUsed(op.ClassCache["Home"]));
            Assert.False(op.IsAccountUsed(Acc(op, "Bank")));
            // Deleting an item that is in use throws and leaves the cache untouched.
            Assert.ThrowsAny<Exception>(() => op.SaveItems(new List<ItemView>(), new List<ItemView>(), new List<ItemView> { new ItemView { Id = bread } }));
            Assert.True(op.ItemCache.ContainsKey("Bread"));

            // Starts at -1, so a null afterwards shows that the event fired with null rather than
            // not at all.
            long? fired = -1;
            Action<long?> h = x => fired = x;
            Triggers.ItemChangedEvent += h;
            try
            {
                op.SaveItems(new List<ItemView>(), new List<ItemView> { new ItemView { Id = bread, Name = "Rye Bread", Category = "Food" } }, new List<ItemView>());
            }
            finally
            {
                Triggers.ItemChangedEvent -= h;
            }
            Assert.Null(fired);
            // The rename keeps the id, and the new name is found through a lower-case key.
            Assert.Equal(bread, op.ItemCache["rye bread"].Id);

            // The account list leaves out the special INOUT account.
            Assert.Equal(new object[] { "Bank", "Cash" }, op.GetAccountViewList().Select(x => x["Name"]));
            var bank = new AccountView { Id = Acc(op, "Bank"), Name = "Bank", Location = "", Currency = "USD", Decimals = 0, Date = D1, IsActive = true, IsDefault = true };
            op.SaveAccounts(new List<AccountView>(), new List<AccountView> { bank }, new List<AccountView>());
            Assert.Equal("Bank", op.AccountCache.Single(x => x.IsDefault).Name);
            // Bank was unused above, yet deleting it fails once it is the default.
            Assert.ThrowsAny<Exception>(() => op.SaveAccounts(new List<AccountView>(), new List<AccountView>(), new List<AccountView> { bank }));
            var cash = op.AccountCache.Single(x => x.Name == "Cash");
            // Saving Cash, which has transactions, with 3 decimals is expected to be refused.
            Assert.ThrowsAny<Exception>(() => op.SaveAccounts(new List<AccountView>(), new List<AccountView> { new AccountView { Id = cash.Id, Name = "Cash", Location = "", Currency = "EUR", Decimals = 3, Date = D1, IsActive = true } }, new List<AccountView>()));
        }

        [Fact]
        public void CompactKeepsTheDataAndTheChangeFlag()
        {
            var op = Open();
            op.CompactDb();
            // Compacting an unchanged file must not set DataHasChanged, and compacting after
            // changes must not clear it.
            Assert.False(op.DataHasChanged);
            WithTransactions(op);
            op.CompactDb();
            Assert.True(op.DataHasChanged);
            // A second Operations on the same file reads 29.75, so the compacted file kept the
            // data.
            Assert.Equal(29.75m, Available(Open(), "Cash"));
        }

        [Fact]
        public void ATransactionTheCopyAlreadyHasDoesNotMoveItsBalanceTwice()
        {
            var a = Seed(Open());
            var copy = Path.Combine(Dir, "copy", "BeldaZa8.db");
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            // The copy is made after Seed, so both files hold the same accounts and items with the
            // same ids.
            File.Copy(DbPath, copy);
            // Clearing a's log leaves only the transaction added next in it.
            a.OperationLog.ResetFile();
            Add(a, D2, "Bread", "Cash", 10, "INOUT", 0);
            var b = Open(copy);
            Add(b, D2, "Bread", "Cash", 10, "INOUT", 0);

            Assert.Empty(b.ReplayOperationList(a.OperationLog.Path).errors);
            // b already has the same row, so the replay counts it as present and does not subtract
            // again: Cash is 0 - 10 = -10, not -20.
            Assert.Equal(-10m, Available(b, "Cash"));
        }

        [Fact]
        public void TheOpLogOfOneCopyReplayedIntoAnotherGivesTheSameData()
        {
            Open();
            var copy = Path.Combine(Dir, "copy", "BeldaZa8.db");
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            // Copied before any change, so everything a does afterwards is in a's log.
            File.Copy(DbPath, copy);

            var a = WithTransactions(Open());
            var bread = a.TransactionList(new TransactionFilter { UseDate = false }).First(x => x.Name == "Bread");
            a.RedateTransaction(bread.TransactionID, D3);
            a.UpdateTransactionComment(bread.TransactionID, "white");
            var occ = a.AddOccasion(new Occasion { Name = "Trip", StartDate = D1, EndDate = D3 });
            a.AddOccasionTransactions(new List<(long, long)> { (occ, bread.TransactionID) });
            a.AddLoan(new Loan { Subject = "Ann", Date = D1, Term = D3, Value = 50, Currency = "EUR", Type = "Borrow" });

            var b = Open(copy);
            var (ok, errors) = b.ReplayOperationList(a.OperationLog.Path);
            Assert.Empty(errors);
            // Every logged operation is replayed without error, and replaying writes nothing to
            // b's own log.
            Assert.Equal(a.OperationLog.GetOperationList().Count, ok);
            Assert.False(File.Exists(b.OperationLog.Path));

            string Dump(Operations op) => string.Join("|", op.TransactionList(new TransactionFilter { UseDate = false }).Select(x => $"{x.TransactionID} {x.Date:d} {x.Name} {x.FromAccount} {x.FromValue} {x.ToAccount} {x.ToValue} {x.Comment}"));
            // The dump includes ids, so the replay must reproduce the ids as well as the values.
            Assert.Equal(Dump(a), Dump(b));
            Assert.Equal(a.AccountCache.Select(x => (x.Name, x.Available)), b.AccountCache.Select(x => (x.Name, x.Available)));
            Assert.Single(b.GetOccasionTransactionList(occ));
            Assert.Equal("Borrow", b.GetLoanList().Single().Type);

            // A replayed add that is already there counts as done; a failing op is reported.
            var log = new OperationLog(Path.Combine(Dir, "x.oplog"));
            // This matches the Salary 100 on D1 that b now holds, so it counts as done.
            log.Add(OperationLog.Args(new Transaction { Date = D1, ItemId = b.ItemCache["Salary"].Id, FromAccountId = Acc(b, "INOUT"), ToAccountId = Acc(b, "Cash"), ToValue = 100, Comment = "" }), "AddTransaction");
            log.Add(OperationLog.Args(999L), "DeleteTransaction");
            log.Add(OperationLog.Args(1L), "NoSuchMethod");
            (ok, errors) = b.ReplayOperationList(log.Path);
            Assert.Equal(1, ok);
            // Deleting a missing id and calling an unknown method name are each reported as an
            // error.
            Assert.Equal(2, errors.Count);

            b.SetSyncData("abc", new DateTime(2024, 5, 1, 10, 20, 30), ok, errors.Count);
            b.SetSyncData("abc", new DateTime(2024, 4, 1), 1, 0);
            // An older date for the same descriptor does not replace the newer one.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30), b.GetSyncData()["abc"]);
        }
    }
}
