/*
 * Maintains the local SQLite database file. It ensures the file and its directory exist, builds
 * the schema at CurrentDbVersion with seed rows, reindexes and vacuums, checks that the file
 * opens, and sets, changes or removes its password. Methods given an open-or-closed db connect
 * only when needed and disconnect only on request. Methods given a path create their own instance
 * through DbOperationsFactory, so Initialize must already have been called, and they always
 * disconnect.
 */
using System;
using System.Data;
using System.IO;
using LorsaRix.MelveRio;

namespace AlviMex
{
    internal static class DbFileOps
    {
        /// <summary>
        /// Written as both version and initial_version of a newly created database.
        /// </summary>
        public const int CurrentDbVersion = 8;

        /// <summary>
        /// Returns true when the file already existed. Otherwise it creates any missing directory
        /// and an empty file and returns false, which tells the caller the schema still has to be
        /// built. GetDirectoryName returns null for a root path, which is rejected.
        /// </summary>
        public static bool CheckFile(string dbPath)
        {
            var dir = Path.GetDirectoryName(dbPath);
            if (dir == null) throw new ArgumentException("Invalid path: + " + dbPath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (File.Exists(dbPath)) return true;
            File.Create(dbPath).Close();
            return false;
        }

        /// <summary>
        /// Runs in array order, so tables come before the indexes and foreign keys that use them.
        /// The partial unique indexes allow at most one default account and one special account,
        /// and the check allows a default only on an active account. INOUT is inserted before the
        /// funds trigger exists, so only Cash, inserted afterwards, gets its zero funds row from
        /// the trigger. The unique index on funds allows one row per account and date. The one on
        /// transactions rejects rows with equal date, item, accounts and comment.
        /// </summary>
        private static readonly string[] CreateCommands = {
            "create table db_info(" +
            @"    version integer not null," +
            @"    initial_version integer not null," +
            @"    coverage varchar," +
            @"    created_by varchar," +
            @"    changed_by varchar," +
            @"    creation_date datetime not null default (DATETIME('now'))," +
            @"    change_date datetime," +
            @"    guid varchar(40) not null)",
            "create table accounts (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,name varchar(50) not null unique collate NOCASE" +
            @"    ,location varchar(100) not null" +
            @"    ,currency varchar(3) not null" +
            @"    ,comment text not null default ''" +
            @"    ,decimals smallint not null default 2" +
            @"    ,date datetime not null default (DATE('now'))" +
            @"    ,is_active bit not null default 1" +
            @"    ,is_default bit check(is_default is null or is_default=0 or is_active=1)" +
            @"    ,is_special bit not null default 0" +
            @")",
            @"create unique index account_is_default on accounts (is_default) " +
            @"where is_default is not null and is_default!=0",
            @"create unique index account_is_special on accounts (is_special) " +
            @"where is_special!=0",
            @"insert into accounts (name, location, currency, comment, decimals, is_default, is_active, is_special)" +
            @"    values ('INOUT', '***', '***', 'generic account for input-output transactions', 0, null, 1, 1)"
            ,
            @"create table classes (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,name varchar(50) not null unique collate NOCASE" +
            @"    ,comment text not null default ''" +
            @")",
            @"create table categories (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,name varchar(50) not null unique collate NOCASE" +
            @"    ,class_id integer not null references classes (id) on update cascade on delete no action" +
            @"    ,comment text not null default ''" +
            @")",
            @"create index categories_class_id on categories (class_id)",
            @"create table items (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,name varchar(50) not null unique collate NOCASE" +
            @"    ,name_r varchar(50) not null" +
            @"    ,category_id integer not null references categories (id) on update cascade on delete no action" +
            @"    ,comment text not null default ''" +
            @")",
            @"create index items_category_id on items (category_id)",
            @"create index items_name_r on items (name_r)",
            @"create table funds (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,date datetime not null" +
            @"    ,account_id integer not null references accounts (id) on update cascade on delete cascade" +
            @"    ,value integer not null default 0" +
            @")",
            @"create index funds_account_id on funds (account_id)",
            @"create index funds_date on funds (date)",
            @"create unique index funds_account_id_date on funds (account_id, date)",
            @"create table loans (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,subject varchar(50) not null collate NOCASE" +
            @"    ,date datetime not null" +
            @"    ,term datetime not null" +
            @"    ,payed_date datetime" +
            @"    ,value integer not null default 0" +
            @"    ,current_value integer not null" +
            @"    ,total_value integer not null default 0" +
            @"    ,currency varchar(3) not null" +
            @"    ,type char(1) not null check(type='l' or type='b')" +
            @"    ,comment text not null default ''" +
            @")",
            @"create index loans_subject on loans (subject)",
            @"create unique index loans_subject_payed_date on loans (subject, payed_date)",
            @"create table transactions (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,date datetime not null default (DATE('now'))" +
            @"    ,item_id integer not null references items (id) on update no action on delete no action" +
            @"    ,from_account_id integer not null references accounts (id) on update cascade on delete no action" +
            @"    ,from_value integer not null" +
            @"    ,to_account_id integer not null references accounts (id) on update no action on delete no action" +
            @"    ,to_value integer not null" +
            @"    ,comment text not null default ''" +
            @")",
            @"create index transactions_item_id on transactions (item_id)",
            @"create index transactions_fromaccount_id on transactions (from_account_id)",
            @"create index transactions_toaccount_id on transactions (to_account_id)",
            @"create index transactions_date on transactions (date)",
            @"create unique index transactions_unique on transactions (date, item_id, from_account_id, to_account_id, comment)",
            @"create table loan_transactions (" +
            @"    id integer not null primary key autoincrement" +
            @"    ,transaction_id integer not null references transactions (id) on update cascade on delete no action" +
            @"    ,loan_id integer not null references loans (id) on update cascade on delete no action" +
            @"    ,interest integer" +
            @")",
            @"create unique index loantransactions_transactionid on loan_transactions (transaction_id)",
            @"create index loantransactions_loanid on loan_transactions (loan_id)",
            @"create table occasions(" +
            @"    id integer not null primary key autoincrement" +
            @"    ,name varchar(200) not null unique collate NOCASE" +
            @"    ,start_date datetime not null" +
            @"    ,end_date datetime not null" +
            @"    ,comment text" +
            @")",
            @"create table occasion_transactions(" +
            @"    occasion_id integer not null references occasions (id) on update cascade on delete cascade" +
            @"    ,transaction_id integer not null references transactions (id) on update cascade on delete cascade" +
            @"    ,primary key (occasion_id, transaction_id)" +
            @")",
            @"create index occasion_transactions_occasionid on occasion_transactions (occasion_id)",
            @"create index occasion_transactions_transactionid on occasion_transactions (transaction_id)",
            @"create trigger t_accounts_insert_fund after insert on accounts for each row " +
            @"begin" +
            @"    insert into funds (date, account_id, value) values (new.date, new.id, 0);" +
            @"end",
            @"insert into accounts (name, location, currency, comment, is_default, is_active, is_special) " +
            @"    values ('Cash', 'Home', 'EUR', 'this should be your default account, modify as needed', 1, 1, 0)",
            @"create table db_sync" +
            @"(" +
            @"    sync_date datetime not null" +
            @"    ,guid varchar(40) not null" +
            @"    ,ok_count int not null default 0" +
            @"    ,error_count int not null default 0" +
            @"    ,primary key (sync_date, guid)" +
            @")"
        };

        /// <summary>
        /// Builds a complete schema on a possibly empty file and writes a single db_info row with a
        /// fresh GUID. It then seeds a class, a category and an item. cid first holds the new class
        /// id and is then reused for the category id that the '*Loan' item refers to.
        /// </summary>
        public static void CreateDb(DbOperationsSqliteCommon db, bool disconnect)
        {
            if (db.ConnectionState != ConnectionState.Open) db.Connect();
            foreach (var sql in CreateCommands) db.Execute(sql);
            var ai = AppInfo.GetInstance();
            // Coverage is 'Full' and created_by joins the product name and app version. The GUID
            // uses the 32-hex "N" format.
            db.Execute(($"insert into db_info (version, initial_version, coverage, created_by, guid)"
                + $" values ({CurrentDbVersion}, {CurrentDbVersion}, 'Full', '{ai.ProductName} {ai.AppVersion}', '{Guid.NewGuid():N}')"));
            var cid = db.InsertGetId("insert into classes (name) values ('*Business')");
            cid = db.InsertGetId($"insert into categories (name, class_id) values ('*Transfer', {cid})");
            db.Execute("insert into items (name, name_r, category_id, comment)" +
                $" values ('*Loan', '*loan', {cid}, 'Implicit item used in loan transactions')");
            if (disconnect) db.Disconnect();
        }

        public static void Clean(DbOperationsSqliteCommon db, bool disconnect)
        {
            if (db.ConnectionState != ConnectionState.Open) db.Connect();
            // reindex rebuilds every index, and vacuum rewrites the file to drop unused pages.
            // SQLite does not allow vacuum inside an open transaction.
            db.Execute("reindex");
            db.Execute("vacuum");
            if (disconnect) db.Disconnect();
        }

        /// <summary>
        /// Connects and reads db_info.version, which succeeds only if the file opens with the
        /// instance's password and contains the schema. It returns null on success or the error
        /// message. On failure it always disconnects, whatever the flag says.
        /// </summary>
        public static string VerifyConnection(DbOperationsSqliteCommon db, bool disconnect)
        {
            try
            {
                db.Connect();
                db.GetElement("select version from db_info");
                if (disconnect) db.Disconnect();
                return null;
            }
            catch (Exception xcp)
            {
                db.Disconnect();
                return xcp.Message;
            }
        }

        public static bool CheckPassword(string dbPath, string password)
        {
            // Uses a read-only instance, so the check cannot change the file.
            return string.IsNullOrEmpty(VerifyConnection(DbOperationsFactory.CreateInstance(dbPath, true, password), true));
        }

        public static void ChangePassword(DbOperationsSqliteCommon db, string newPass, bool disconnect)
        {
            if (db.ConnectionState != ConnectionState.Open) db.Connect();
            db.ChangePassword(newPass);
            if (disconnect) db.Disconnect();
        }

        /// <summary>
        /// Opens the file writable with its current password and sets an empty one. UploadAsync
        /// applies this to its temporary copy. The finally block disconnects even when connecting
        /// or changing fails.
        /// </summary>
        public static void RemovePassword(string dbPath, string password)
        {
            var db = DbOperationsFactory.CreateInstance(dbPath, false, password);
            try
            {
                db.Connect();
                db.ChangePassword("");
            }
            finally
            {
                db.Disconnect();
            }
        }

        public static void SetPassword(string dbPath, string password)
        {
            // Connects with an empty password, so the file must not be protected yet, and then
            // applies the new password.
            var db = DbOperationsFactory.CreateInstance(dbPath, false, "");
            try
            {
                db.Connect();
                db.ChangePassword(password);
            }
            finally
            {
                db.Disconnect();
            }
        }
    }
}
