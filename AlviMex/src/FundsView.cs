/*
 * Per-date row holding available, output and input amounts.
 */
using System;

namespace AlviMex
{
    public class FundsView
    {
        public DateTime Date { get; set; }
        public decimal Available { get; set; }
        public decimal Output { get; set; }
        public decimal Input { get; set; }
    }
}
