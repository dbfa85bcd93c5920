/*
 * Copies a whole older SQLite database into the current one inside one transaction. The source
 * file is attached as schema src, and each table is rebuilt from it with renamed columns, amounts
 * scaled to integer hundredths, and class, category and item ids shifted by one. The constructor
 * checks only that the source file exists. TryTransfer7To8 wraps the copy so that any failure is
 * logged and reported as false after the transaction has been rolled back.
 */
using LorsaRix.MelveRio;
using System;
using System.IO;
using System.Linq;

namespace AlviMex
{
    class DbSync
    {

        private readonly string sourcePath;
        private readonly DbOperationsSqliteCommon dbOp;

        /// <summary>
        /// Throws FileNotFoundException when path does not exist, so a constructed instance starts
        /// with a source file that was present at that moment.
        /// </summary>
        public DbSync(DbOperationsSqliteCommon db, string path)
        {
            this.dbOp = db;
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Can not find source file: " + path);
            }
            this.sourcePath = path;
        }

        public bool TryTransfer7To8()
        {
            try
            {
                Transfer7To8();
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the copy, including one rethrown after a rollback, ends here
                // and turns into a false result.
                Alerts.Debug(e);
                return false;
            }
        }

        private void Transfer7To8()
        {
            dbOp.Begin();

            try
            {
                // Single quotes in the path are doubled so it stays a valid SQL string literal. A
                // failed attach rolls back the transaction already begun before rethrowing.
                dbOp.Execute($"attach '{sourcePath.Replace("'", "''")}' as src");
            }
            catch (Exception)
            {
                dbOp.Rollback();
                throw;
            }

            try
            {
                // Only accounts and funds are emptied first; the other tables receive rows with
                // explicit ids as they are.
                dbOp.Execute("delete from accounts");
                // Every account gets decimals 2 to match the amounts multiplied by 100 below, and
                // null comments become empty strings.
                dbOp.Execute("insert into accounts (id, name, location, currency, comment, decimals, date, is_active, is_default, is_special) select id, name, location, currency, coalesce(comment, ''), 2, date, active, 0, special from src.accounts");
                // The lowest-id active, non-special account whose currency has no '*' becomes the
                // default, so at most one row is marked.
                dbOp.Execute("update accounts set is_default=1 where id= (select id from accounts where is_special=0 and is_active=1 and currency not like '%*%' order by id limit 1)");
                // The lowest-id non-special account with '*' in its currency is switched to
                // inactive.
                dbOp.Execute("update accounts set is_active=0 where id= (select id from accounts where is_special=0 and currency like '%*%' order by id limit 1)");

                // Ids are shifted by one here, and the class, category and item references in
                // categories, items and transactions are shifted the same way so the links still
                // match.
                dbOp.Execute("insert into classes (id, name, comment) select id+1, name, coalesce(comment, '') from src.classes");
                dbOp.Execute("insert into categories (id, name, class_id, comment) select id+1, name, classid+1, coalesce(comment, '') from src.categories");
                dbOp.Execute("insert into items (id, name, name_r, category_id, comment) select id+1, name, name_r, categoryid+1, coalesce(comment, '') from src.items");

                dbOp.Execute("delete from funds");
                // Amounts become integer hundredths: a source value of 12.34 is stored as 1234.
                dbOp.Execute("insert into funds (id, date, account_id, value) select id, date, accountid, round(100*value) from src.funds");

                dbOp.Execute("insert into transactions (id, date, item_id, from_account_id, from_value, to_account_id, to_value, comment) select id, date, itemid+1, fromaccountid, round(100*fromvalue), toaccountid, round(100*tovalue), coalesce(comment, '') from src.transactions");

                dbOp.Execute("insert into loans (id, subject, date, term, payed_date, value, current_value, total_value, currency, type, comment) select id, subject, date, term, payeddate, round(100*value), round(100*currentvalue), round(100*totalvalue), currency, type, coalesce(comment, '') from src.loans");
                dbOp.Execute("insert into loan_transactions (id, transaction_id, loan_id, interest) select id, transactionid, loanid, round(100*interest) from src.loantransactions");

                dbOp.Execute("insert into occasions (id, name, start_date, end_date, comment) select id, name, startdate, enddate, coalesce(comment, '') from src.occasions");
                dbOp.Execute("insert into occasion_transactions (occasion_id, transaction_id) select occasionid, transactionid from src.occasion_transactions");

                dbOp.Commit();
                // Reindexing runs after the commit, outside the transaction.
                dbOp.Execute("reindex");
            }
            catch (Exception)
            {
                dbOp.Rollback();
                throw;
            }
        }
    }
}
