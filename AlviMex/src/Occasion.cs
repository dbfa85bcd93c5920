/*
 * Named period from StartDate to EndDate with a comment, to which transactions are linked.
 */
using System;

namespace AlviMex
{
    public class Occasion
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Comment { get; set; }
    }
}
