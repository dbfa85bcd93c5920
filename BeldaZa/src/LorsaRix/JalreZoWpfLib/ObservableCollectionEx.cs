using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LorsaRix.JalreZoWpfLib
{
    /// <summary>
    /// ObservableCollection with range operations and a switch that holds back notifications; each
    /// range operation, and switching the hold off, raises one Reset.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private bool _supressNotification;

        /// <summary>
        /// While true, changes are not announced; setting it false raises one Reset.
        /// </summary>
        public bool SupressNotification
        {
            get => _supressNotification;
            set
            {
                _supressNotification = value;
                if (!value)
                    RaiseReset();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_supressNotification)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_supressNotification)
                base.OnPropertyChanged(e);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Items.Add(item);
            RaiseReset();
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (T item in new List<T>(items))
                Items.Remove(item);
            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
