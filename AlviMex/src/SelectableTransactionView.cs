using System;
using LorsaRix.MelveRio;

namespace AlviMex
{
    /// <summary>
    /// A spending row that can be ticked in a list; only IsSelected notifies.
    /// </summary>
    public class SelectableTransactionView : ObservableObject, IHasDate
    {
        public bool IsSelected { get => Get(false); set => Set(value); }
        public long TransactionID { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public decimal Value { get; set; }
        public string Account { get; set; }

        /// <summary>
        /// A copy with its own property bag and no subscribers.
        /// </summary>
        public SelectableTransactionView Clone()
        {
            return new SelectableTransactionView { IsSelected = IsSelected, TransactionID = TransactionID, Date = Date, Description = Description, Value = Value, Account = Account };
        }
    }
}
