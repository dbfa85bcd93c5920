/*
 * Amount recorded for one account on one date.
 */
using System;

namespace AlviMex
{
    public class Fund : IHasDate
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public long AccountId { get; set; }
        public decimal Value { get; set; }
    }
}
