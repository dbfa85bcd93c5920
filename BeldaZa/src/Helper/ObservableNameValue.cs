using LorsaRix.MelveRio;

namespace BeldaZa.Helper
{
    /// <summary>
    /// Display pair, for example Name "Rent" with Value 500 shows as "Rent - 500".
    /// </summary>
    class ObservableNameValue<T> : ObservableObject
    {
        #region Constructor
        public ObservableNameValue(string n, T v)
        {
            Name = n;
            Value = v;
        }
        #endregion

        #region Properties
        public string Name { get => Get(""); set => Set(value); }
        public T Value { get => Get<T>(); set => Set(value); }
        #endregion

        #region ToString
        public override string ToString() => $"{Name} - {Value}";
        #endregion
    }
}
