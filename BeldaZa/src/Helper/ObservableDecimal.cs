using LorsaRix.MelveRio;

namespace BeldaZa.Helper
{
    /// <summary>
    /// A decimal that notifies its changes, so a bound list cell can edit it.
    /// </summary>
    public class ObservableDecimal : ObservableObject
    {
        public ObservableDecimal()
        {
        }

        public ObservableDecimal(decimal value)
        {
            Value = value;
        }

        public decimal Value { get => Get<decimal>(); set => Set(value); }
    }
}
