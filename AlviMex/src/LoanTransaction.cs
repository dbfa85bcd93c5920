/*
 * Links one transaction to one loan, together with an interest amount.
 */
namespace AlviMex
{
    public class LoanTransaction
    {
        public long Id { get; set; }
        public long TransactionId { get; set; }
        public long LoanId { get; set; }
        public decimal Interest { get; set; }
    }
}
