/*
 * Plain account records. Account holds the stored fields, with defaults of two decimals and
 * active. AccountView carries the same fields except IsSpecial. AccountWithValue adds an Available
 * amount to an Account.
 */
using System;

namespace AlviMex
{
    public class Account : IHasDate
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public string Currency { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Starts at 2, the same default as the decimals column in the accounts table created by
        /// DbFileOps.
        /// </summary>
        public int Decimals { get; set; } = 2;

        public DateTime Date { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsDefault { get; set; }

        public bool IsSpecial { get; set; }
    }

    public class AccountView
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public string Currency { get; set; }

        public string Comment { get; set; }

        public int Decimals { get; set; }

        public DateTime Date { get; set; }

        public bool IsActive { get; set; }

        public bool IsDefault { get; set; }
    }

    public class AccountWithValue : Account
    {
        public decimal Available { get; set; }
    }
}
