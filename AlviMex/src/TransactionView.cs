/*
 * Display row for a transaction: the item, category, class and accounts appear as text rather than
 * ids, alongside the date, both amounts and the comment. It shares IHasDate with Transaction.
 */
using System;

namespace AlviMex
{
    public class TransactionView : IHasDate
    {
        public long TransactionID { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Class { get; set; }
        public string Comment { get; set; }
        public string FromAccount { get; set; }
        public decimal FromValue { get; set; }
        public string ToAccount { get; set; }
        public decimal ToValue { get; set; }
    }
}
