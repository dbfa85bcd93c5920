using LorsaRix.MelveRio;

namespace BeldaZa.Helper
{
    class RecentEntry : ObservableObject
    {
        /// <summary>
        /// Plain property with no change notification, unlike Input and Output.
        /// </summary>
        public string Account { get; set; }
        public decimal Input { get => Get<decimal>(); set => Set(value); }
        public decimal Output { get => Get<decimal>(); set => Set(value); }
    }
}
