/*
 * Static notification hub with one event per kind of record (class, category, item, account,
 * transaction, fund, loan). Each event carries an optional id and is raised through its matching
 * method. Any code can subscribe, and the static event keeps subscribers referenced until they
 * remove themselves.
 */
using System;

namespace AlviMex
{
    public static class Triggers
    {
        public static event Action<long?> ClassChangedEvent;
        public static event Action<long?> CategoryChangedEvent;
        public static event Action<long?> ItemChangedEvent;
        public static event Action<long?> AccountChangedEvent;
        public static event Action<long?> TransactionChangedEvent;
        public static event Action<long?> FundChangedEvent;
        public static event Action<long?> LoanChangedEvent;
        public static void ClassChanged(long? id)
        {
            // The null-conditional call does nothing when no handler is subscribed, and handlers
            // run synchronously on the caller's thread.
            ClassChangedEvent?.Invoke(id);
        }
        public static void CategoryChanged(long? id)
        {
            CategoryChangedEvent?.Invoke(id);
        }
        public static void ItemChanged(long? id)
        {
            ItemChangedEvent?.Invoke(id);
        }
        public static void AccountChanged(long? id)
        {
            AccountChangedEvent?.Invoke(id);
        }
        public static void TransactionChanged(long? id)
        {
            TransactionChangedEvent?.Invoke(id);
        }
        public static void FundChanged(long? id)
        {
            FundChangedEvent?.Invoke(id);
        }
        public static void LoanChanged(long? id)
        {
            LoanChangedEvent?.Invoke(id);
        }
    }
}
