/*
 * Stores one transaction: its date, item id, a source and a destination account id each with its
 * own amount, and a free-text comment.
 */
using System;

namespace AlviMex
{
    public class Transaction : IHasDate
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public long ItemId { get; set; }
        public long FromAccountId { get; set; }
        public decimal FromValue { get; set; }
        public long ToAccountId { get; set; }
        public decimal ToValue { get; set; }
        public string Comment { get; set; }
    }
}
