/*
 * Loan record with its dates, term, amounts, currency, kind and comment; PayedDate is null when
 * not set.
 */
using System;

namespace AlviMex
{
    public class Loan : IHasDate
    {
        public long Id { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public DateTime Term { get; set; }
        public DateTime? PayedDate { get; set; }
        public decimal Value { get; set; }
        public decimal CurrentValue { get; set; }
        public decimal TotalValue { get; set; }
        public string Currency { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }

        public bool IsLend
        {
            // True when Type begins with 'l' or 'L', ignoring case; Type must not be null here.
            get { return Type.StartsWith("l", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
