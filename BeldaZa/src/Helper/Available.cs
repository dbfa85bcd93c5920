/*
 * Pairs an account string with a decimal Value that is stored through the ObservableObject Get/Set
 * store.
 */
using AlviMex;
using LorsaRix.MelveRio;

namespace BeldaZa.Helper
{
    class Available: ObservableObject
    {
        public string Account { get; set; }

        public decimal Value
        {
            get { return Get<decimal>(); }
            set { Set(value); }
        }
    }
}
