/*
 * Wraps an ObservableCollection so that every insertion, removal and item property change made
 * after construction is sorted into three lists: added, removed and changed items. Initial items
 * are hooked but not recorded, because the collection handler is attached only after they are in.
 * The collection handler fills AddedObjects and RemovedObjects and hooks or unhooks each item's
 * PropertyChanged. The item handler fills ChangedObjects. Both handlers then raise Changed, so
 * HasAnyChange can be checked after each notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using LorsaRix.MelveRio;

namespace BeldaZa.Helper
{
    /// <summary>
    /// List that manages the changes
    /// The objects inside the lists must heritate of ObservableObject
    /// </summary>
    /// <typeparam name="T">The objects inside the list must be ObservableObject</typeparam>
    public sealed class ChangeTrackerList<T> : ObservableCollection<T>
        where T : ObservableObject, new()
    {
        public ChangeTrackerList()
        {
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(_list_CollectionChanged);
        }

        /// <summary>
        /// Items are hooked by hand here because the collection handler is not attached yet, which
        /// keeps them out of AddedObjects; a null sequence gives an empty list.
        /// </summary>
        public ChangeTrackerList(IEnumerable<T> l)
        {
            if (l != null)
                foreach (var i in l)
                {
                    i.PropertyChanged += new PropertyChangedEventHandler(O_PropertyChanged);
                    this.Add(i);
                }
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(_list_CollectionChanged);
        }

        public ChangeTrackerList(IEnumerable<Dictionary<string, object>> l)
        {
            if (l != null)
                foreach (var d in l)
                {
                    // Each dictionary becomes a new T through ObservableObject.Create and is then
                    // hooked the same way as in the typed constructor.
                    T t = ObservableObject.Create<T>(d);
                    t.PropertyChanged += new PropertyChangedEventHandler(O_PropertyChanged);
                    this.Add(t);
                }
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(_list_CollectionChanged);
        }

        /// <summary>
        /// Lists and arrays convert implicitly through the constructors, so a null source becomes
        /// an empty tracker rather than null.
        /// </summary>
        public static implicit operator ChangeTrackerList<T>(List<T> l)
        {
            return new ChangeTrackerList<T>(l);
        }

        public static implicit operator ChangeTrackerList<T>(T[] l)
        {
            return new ChangeTrackerList<T>(l);
        }

        public static implicit operator ChangeTrackerList<T>(List<Dictionary<string, object>> l)
        {
            return new ChangeTrackerList<T>(l);
        }

        public static implicit operator ChangeTrackerList<T>(Dictionary<string, object>[] l)
        {
            return new ChangeTrackerList<T>(l);
        }

        private void _list_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New items get the property handler and count as added, so later edits to
                    // them never reach ChangedObjects.
                    foreach (T o in e.NewItems)
                    {
                        o.PropertyChanged += O_PropertyChanged;
                        AddedObjects.Add(o);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T o in e.OldItems)
                    {
                        o.PropertyChanged -= O_PropertyChanged;
                        // A removed item leaves ChangedObjects. If it was added after
                        // construction, the add and the remove cancel out; otherwise it is
                        // recorded as removed. For example, Add and then Remove of the same item
                        // leaves all three lists as they were.
                        if (ChangedObjects.Contains(o))
                            ChangedObjects.Remove(o);
                        if (AddedObjects.Contains(o))
                            AddedObjects.Remove(o);
                        else
                            RemovedObjects.Add(o);
                    }
                    break;

                // Indexer assignment (Replace) and Clear (Reset) throw instead of being tracked.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    throw new NotImplementedException(string.Format("{0} not implemented", e.Action));
            }
            Changed?.Invoke();
        }

        private void O_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An item is listed as changed at most once, and only if it was present from
            // construction; added items stay only in AddedObjects.
            if( !AddedObjects.Contains( (T)sender ) && !ChangedObjects.Contains( (T)sender ) )
                ChangedObjects.Add((T)sender);
            ItemChanged?.Invoke(sender, e);
            Changed?.Invoke();
        }

        public List<T> AddedObjects { get; } = new List<T>();

        public List<T> RemovedObjects { get; } = new List<T>();

        public List<T> ChangedObjects { get; } = new List<T>();

        public bool HasAnyChange
        {
            get
            {
                return AddedObjects.Any() || RemovedObjects.Any() || ChangedObjects.Any();
            }
        }

        /// <summary>
        /// ItemChanged forwards an item's own PropertyChanged with the item as sender; Changed
        /// carries no details and fires after every tracked change.
        /// </summary>
        public event PropertyChangedEventHandler ItemChanged;
        public event Action Changed;
    }
}
