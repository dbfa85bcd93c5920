using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BeldaZa.Helper
{
    /// <summary>
    /// Lets plain decimal lists and arrays be assigned where an observable collection is expected.
    /// </summary>
    public class ObservableDecimalCollection : ObservableCollection<ObservableDecimal>
    {
        public static implicit operator ObservableDecimalCollection(List<decimal> l) => Convert(l);
        public static implicit operator ObservableDecimalCollection(decimal[] l) => Convert(l);

        /// <summary>
        /// A null source gives an empty collection rather than null. Order is kept, and each value
        /// is wrapped in its own ObservableDecimal.
        /// </summary>
        private static ObservableDecimalCollection Convert(IEnumerable<decimal> l)
        {
            var oc = new ObservableDecimalCollection();
            if (l != null)
            {
                foreach (decimal od in l)
                    oc.Add(new ObservableDecimal(od));
            }
            return oc;
        }
    }
}
