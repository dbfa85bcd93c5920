/*
 * Pairs one occasion id with one transaction id as a link row.
 */
namespace AlviMex
{
    public class OccasionTransaction
    {
        public long OccasionId { get; set; }
        public long TransactionId { get; set; }
    }
}
