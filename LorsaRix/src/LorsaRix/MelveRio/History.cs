using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// History of strings. Save serializes with the runtime type, so a file written by a History
    /// instance has to be read back with typeof(History), which is what this Load passes.
    /// </summary>
    public class History : History<string>
    {
        #region Constructors & new instance methods
        /// <summary>
        /// Initialize an empty instance
        /// </summary>
        History()
        { }

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="fpath">History path where we save the object</param>
        /// <param name="mSize">Number of items of the history</param>
        public History(string fpath, int? mSize = null) : base(fpath, mSize)
        { }
        #endregion

        #region Load
        /// <summary>
        /// Load a history instance from file
        /// </summary>
        /// <param name="fpath">Path to load</param>
        /// <returns></returns>
        public new static History Load(string fpath)
        {
            // A missing or unreadable file gives an empty history with DefaultMaxSize. path is a
            // protected field, which XmlSerializer does not write, so it is restored here.
            var h = LoadObj(fpath, typeof(History)) as History ?? new History(fpath, DefaultMaxSize);
            h.path = fpath;
            return h;
        }
        #endregion
    }

    /// <summary>
    /// Size-limited most-recently-used list. Items are kept in insertion order and are sorted
    /// newest first only when GetValues, MaxSize trimming or a walker reset needs it. Equality of
    /// values decides duplicates.
    /// </summary>
    [Serializable]
    public class History<T> where T : IEquatable<T>
    {
        public static int DefaultMaxSize = 50;
        public event Action OnHistoryChanged;

        #region Members
        private int maxSize;
        public List<HistoryItem> Items { get; }
        protected string path;

        public bool AutoSave { get; set; } = true;

        public int MaxSize
        {
            get => maxSize;
            set
            {
                maxSize = value;
                // Growing the limit only stores it. Shrinking drops the oldest items, and a limit
                // of zero or less empties the list. Neither case saves, even when AutoSave is set.
                if (Items.Count <= maxSize)
                    return;
                Items.Sort(new HistoryComparer());
                while (Items.Count > maxSize)
                    Items.RemoveAt(Items.Count - 1);
                OnHistoryChanged?.Invoke();
            }
        }

        public int Size => Items.Count;
        public string Path => path;
        /// <summary>
        /// On an empty history both Oldest and Newest give default(T), which is null for strings.
        /// </summary>
        public T Oldest => OldestItem().GetValueOrDefault().Val;
        public T Newest => NewestItem().GetValueOrDefault().Val;
        #endregion

        #region Constructors & new instance methods
        /// <summary>
        /// Initialize an empty instance
        /// </summary>
        protected History()
        {
            Items = new List<HistoryItem>();
        }

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="fpath">History path where we save the object</param>
        /// <param name="mSize">Number of items of the history</param>
        public History(string fpath, int? mSize = null)
        {
            // A null mSize reads DefaultMaxSize at construction time, so later changes to
            // DefaultMaxSize do not affect existing instances.
            maxSize = mSize ?? DefaultMaxSize;
            Items = new List<HistoryItem>(maxSize);
            path = fpath;
        }
        #endregion

        #region Load & Save (inside one creation we can only use a kind of mode (don't mix)
        /// <summary>
        /// Load a history instance from file
        /// </summary>
        /// <param name="fpath">Path to load</param>
        /// <returns></returns>
        public static History<T> Load(string fpath)
        {
            // We don't know if fpath is from a .His or .HiT instance
            var h = LoadObj(fpath, typeof(History<T>)) as History<T> ?? new History<T>(fpath, DefaultMaxSize);
            h.path = fpath;
            return h;
        }
        /// <summary>
        /// Returns null when the file is missing or anything fails; the error goes to Alerts.Debug.
        /// Callers then build a new empty history.
        /// </summary>
        protected static object LoadObj(string fpath, Type t)
        {
            object h = null;
            try
            {
                if (!File.Exists(fpath))
                    return null;
                XmlSerializer mSerializeHistory = new XmlSerializer(t);
                using (StreamReader mReadFileHistory = new StreamReader(fpath))
                using (XmlReader xr = XmlReader.Create(mReadFileHistory, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    h = mSerializeHistory.Deserialize(xr);
                }
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
            }
            return h;
        }
        /// <summary>
        /// Save the history to disk
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            return Save(path);
        }

        /// <summary>
        /// Save the history to disk
        /// </summary>
        /// <returns></returns>
        public bool Save(string fpath)
        {
            // Creates the parent directory when needed. Every failure, including a root-only path,
            // is logged and reported as false, and no exception is thrown.
            try
            {
                var dir = Directory.GetParent(fpath);
                // GetParent returns null when fpath is a root.
                if (dir == null)
                    throw new JalreZoException("Invalid path: "+fpath);
                
                if (!dir.Exists)
                    Directory.CreateDirectory(dir.FullName);
            
                // Using GetType() makes subclasses write their own root element, which their Load
                // expects.
                XmlSerializer xs = new XmlSerializer(GetType());

                using (StreamWriter wr = new StreamWriter(fpath))
                    xs.Serialize(wr, this);
            }
            catch (Exception ex)
            {
                Alerts.Debug(ex);
                return false;
            }

            return true;
        }
        #endregion

        #region General Methods
        /// <summary>
        /// Returns a list of objects without the date, you can not get the date from returned list
        /// </summary>
        /// <returns>List of objects from newer to oldest</returns>
        public List<T> GetValues()
        {
            var resList = new List<T>(Items.Count);
            // Sorts Items in place as a side effect, leaving them newest first.
            Items.Sort(new HistoryComparer());
            resList.AddRange(Items.Select(hi => hi.Val));
            return resList;
        }
        HistoryItem? Find(T o)
        {
            foreach (var hi in Items)
                if (hi.Val.Equals(o))
                    return hi;
            return null;
        }
        HistoryItem? NewestItem()
        {
            if (Items.Count == 0)
                return null;

            // On equal dates the earlier item in the list wins; the same applies to OldestItem.
            var newest = Items[0];
            for (int i = 1; i < Items.Count; i++)
                if (Items[i] > newest)
                    newest = Items[i];
            return newest;
        }

        HistoryItem? OldestItem()
        {
            if (Items.Count == 0)
                return null;
            var oldest = Items[0];
            for (int i = 1; i < Items.Count; i++)
                if (Items[i] < oldest)
                    oldest = Items[i];
            return oldest;
        }
        /// <summary>
        /// An existing value only gets its date refreshed. Otherwise, when the list is at or over
        /// its limit, the oldest item is evicted before the new one is added.
        /// </summary>
        void AddOne(T o)
        {
            if (JustTouch(o))
                return;

            if (Items.Count >= maxSize)
            {
                var olderItem = OldestItem();
                if (olderItem != null)
                    Items.Remove(olderItem.Value);
            }

            Items.Add(new HistoryItem(o));
        }

        /// <summary>
        /// Add an item to the history, if already exists then touch it
        /// </summary>
        /// <param name="o"></param>
        public void Add(T o)
        {
            AddOne(o);
            if (AutoSave)
                Save();
            // Raised even when Save fails. When o already existed, JustTouch has already raised
            // the event once before this call.
            OnHistoryChanged?.Invoke();
        }

        /// <summary>
        /// Add a group of items to the history, last item has the newer Date and first item, the older
        /// </summary>
        /// <param name="col"></param>
        public void AddRange(IEnumerable<T> col)
        {
            // Each item is added in turn, so later items get later or equal dates. Saving and the
            // final event happen once for the whole batch.
            foreach (T o in col)
                AddOne(o);
            if (AutoSave)
                Save();
            OnHistoryChanged?.Invoke();
        }

        /// <summary>
        /// Remove an item from the history
        /// </summary>
        /// <param name="o">Oject to be removed</param>
        public void Remove(T o)
        {
            var f = Find(o);
            if (f != null)
            {
                Items.Remove(f.Value);
                if (AutoSave)
                    Save();
                OnHistoryChanged?.Invoke();
            }
        }

        /// <summary>
        /// Clear the history
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            if (AutoSave)
                Save();
            OnHistoryChanged?.Invoke();
        }

        /// <summary>
        /// Touch an existing item in history. If not found it does not saves the item.
        /// </summary>
        /// <param name="o">Item to touch</param>
        /// <returns>True if found, false if not</returns>
        public bool Touch(T o)
        {
            if (!JustTouch(o))
                return false;

            if (AutoSave)
                Save();
            return true;
        }

        bool JustTouch(T o)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                if (!Items[i].Val.Equals(o))
                    continue;
                // HistoryItem is a struct, so Touch is called on a copy that is then written back.
                // Calling Touch directly on Items[i] would change only a temporary.
                var ch = Items[i];
                ch.Touch();
                Items[i] = ch;
                OnHistoryChanged?.Invoke();
                return true;
            }
            return false;
        }

        public bool Contains(T o)
        {
            return Find(o) != null;
        }

        /// <summary>
        /// History does not implement IEnumerable&lt;T&gt;; foreach still works through this
        /// method. The walker stays subscribed to OnHistoryChanged until it is disposed.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new HistoryWalker<T>(this);
        }
        #endregion

        #region Structs & Classes
        /// <summary>
        /// The HistoryItem joins an object with a date
        /// </summary>
        public struct HistoryItem : IEquatable<HistoryItem>
        {
            /// <summary>
            /// Equality and hash code use Val only and ignore Date. Ordering uses Date only.
            /// </summary>
            public T Val { get; set; }
            public DateTime Date { get; set; }

            public HistoryItem(T v)
            {
                Val = v;
                Date = DateTime.Now;
            }

            public void Touch()
            {
                Date = DateTime.Now;
            }

            public override bool Equals(Object obj)
            {
                return obj is HistoryItem && Val.Equals(((HistoryItem)obj).Val);
            }

            public bool Equals(HistoryItem hi)
            {
                return Val.Equals(hi.Val);
            }

            public override int GetHashCode()
            {
                return Val.GetHashCode();
            }

            public static bool operator ==(HistoryItem h1, HistoryItem h2)
            {
                return h1.Equals(h2);
            }

            public static bool operator !=(HistoryItem h1, HistoryItem h2)
            {
                return !(h1 == h2);
            }

            /// <summary>
            /// Returns 1 when this item is older, 0 when the dates are equal and -1 when it is
            /// newer. An ascending sort with this comparison therefore puts the newest item first.
            /// </summary>
            public int IsThisOlder(HistoryItem h)
            {
                if (Date < h.Date)
                    return 1;
                return Date == h.Date ? 0 : -1;
            }

            public static bool operator <(HistoryItem h1, HistoryItem h2)
            {
                return h1.IsThisOlder(h2) == 1;
            }

            public static bool operator >(HistoryItem h1, HistoryItem h2)
            {
                return h1.IsThisOlder(h2) == -1;
            }
        }

        /// <summary>
        /// Sorts newest first.
        /// </summary>
        public class HistoryComparer : IComparer<HistoryItem>
        {
            int IComparer<HistoryItem>.Compare(HistoryItem x, HistoryItem y)
            {
                return x.IsThisOlder(y);
            }
        }
        #endregion
    }

    public class HistoryWalker : HistoryWalker<string>
    {
        public HistoryWalker(History h) : base(h)
        { }
    }

    /// <summary>
    /// Walks the history from newest to oldest. Any change raised through OnHistoryChanged re-sorts
    /// the items and moves the walker back before the first item.
    /// </summary>
    public class HistoryWalker<T> : System.Collections.Generic.IEnumerator<T> where T : IEquatable<T>
    {
        #region Members
        readonly History<T> history;
        int index;

        public T Current
        {
            get
            {
                // index is -1 until the first successful move.
                if (index < 0 || index >= history.Items.Count)
                    throw new InvalidOperationException("A successfull Move command must be performed before");
                return history.Items[index].Val;
            }
        }

        /// <summary>
        /// On an empty history both CurrentIsTheOldest and CurrentIsTheNewest are true.
        /// </summary>
        public bool CurrentIsTheOldest => index >= history.Items.Count - 1;
        public bool CurrentIsTheNewest => index <= 0;
        #endregion

        #region Constructor
        public HistoryWalker(History<T> h)
        {
            history = h;
            Reset();
            h.OnHistoryChanged += Reset;
        }
        #endregion

        #region Inherited methods
        object System.Collections.IEnumerator.Current => Current;

        public void Reset()
        {
            // The items are in insertion order, so they are sorted newest first before walking.
            history.Items.Sort(new History<T>.HistoryComparer());
            index = -1;
        }

        public void Dispose()
        {
            if (history != null)
                history.OnHistoryChanged -= Reset;
        }

        public bool MoveNext()
        {
            return MoveToOlder();
        }
        #endregion

        #region Move methods
        /// <summary>
        /// Move to a history instance
        /// </summary>
        /// <returns>True if a move happens namely History is not empty or can move</returns>
        public bool MoveToOlder()
        {
            if (index >= history.Items.Count - 1)
                return false;
            ++index;
            return true;
        }

        /// <summary>
        /// Move to a history instance
        /// </summary>
        /// <returns>True if a move happens namely History is not empty or can move</returns>
        public bool MoveToNewer()
        {
            if (index <= 0)
                return false;
            --index;
            return true;
        }
        #endregion
    }
}
