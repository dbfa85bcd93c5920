using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Returns true when the two values are equal (the binding is then not notified)
    /// </summary>
    public delegate bool EqualityChecker<T>(T oldValue, T newValue);

    /// <summary>
    /// INotifyPropertyChanged base whose properties live in a per-instance bag, keyed by property name
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        #region Members
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Static Creators
        /// <summary>
        /// Creates an object and assigns each entry to the public property of that name (or to the bag
        /// when there is none), without raising notifications
        /// </summary>
        public static T Create<T>(Dictionary<string, object> values) where T : ObservableObject, new()
        {
            var o = new T();
            var handler = o.PropertyChanged;
            o.PropertyChanged = null;
            foreach (var kv in values)
            {
                var pi = typeof(T).GetProperty(kv.Key);
                if (pi != null && pi.CanWrite)
                    pi.SetValue(o, kv.Value);
                else
                    o.values[kv.Key] = kv.Value;
            }
            o.PropertyChanged = handler;
            return o;
        }
        #endregion

        #region Get / Set
        /// <summary>
        /// Gets the stored value of the property, or <paramref name="defaultValue"/> when it was never set
        /// (the default is not stored)
        /// </summary>
        protected T Get<T>(T defaultValue = default, [CallerMemberName] string propertyName = null)
        {
            return values.TryGetValue(propertyName, out var v) ? (T)v : defaultValue;
        }

        /// <summary>
        /// Stores the value and notifies the binding when it differs from the stored one; a property
        /// never set before counts as changed
        /// </summary>
        /// <returns>True if the property has changed</returns>
        protected bool Set<T>(T value, EqualityChecker<T> equalityChecker = null, [CallerMemberName] string propertyName = null)
        {
            if (values.TryGetValue(propertyName, out var old) && AreEqual((T)old, value, equalityChecker))
                return false;
            values[propertyName] = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Set property value through its backing field, with INotifyPropertyChanged support
        /// </summary>
        /// <returns>True if the property has changed</returns>
        protected bool Set<T>(ref T storage, T value, EqualityChecker<T> equalityChecker = null, [CallerMemberName] string propertyName = null)
        {
            if (AreEqual(storage, value, equalityChecker))
                return false;
            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static bool AreEqual<T>(T oldValue, T newValue, EqualityChecker<T> equalityChecker)
        {
            return equalityChecker?.Invoke(oldValue, newValue) ?? EqualityComparer<T>.Default.Equals(oldValue, newValue);
        }
        #endregion
    }
}
