/*
 * Observable collection that tracks which items were added, removed or edited since it was built,
 * and whether any live item has validation errors. Constructor items are subscribed directly and
 * added before the CollectionChanged handler is attached, so they form the unchanged baseline.
 * Later additions go to AddedObjects and are validated. Removing an added item just forgets it,
 * while removing a baseline item moves it to RemovedObjects. Edits to a baseline item put it in
 * ChangedObjects once, and every tracked change raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using LorsaRix.MelveRio;
using LorsaRix.JalreZoWpfLib;

namespace BeldaZa.Helper
{
    public sealed class ValidatingChangeTrackerList<T> : ObservableCollection<T>
        where T : ValidatedObject, new()
    {
        public List<T> AddedObjects { get; } = new List<T>();

        public List<T> RemovedObjects { get; } = new List<T>();

        public List<T> ChangedObjects { get; } = new List<T>();

        public bool HasAnyChange => AddedObjects.Any() || RemovedObjects.Any() || ChangedObjects.Any();

        /// <summary>
        /// Removed items are left out, so a removed invalid item no longer blocks the result.
        /// </summary>
        public bool HasErrors => AddedObjects.Any(x => x.HasErrors) || ChangedObjects.Any(x => x.HasErrors);

        /// <summary>
        /// ItemChanged forwards item property changes other than HasErrors. Changed fires after
        /// each add, remove or move and after each forwarded item change.
        /// </summary>
        public event PropertyChangedEventHandler ItemChanged;

        public event Action Changed;

        public ValidatingChangeTrackerList()
        {
            CollectionChanged += _list_CollectionChanged;
        }

        public ValidatingChangeTrackerList(IEnumerable<T> l)
        {
            if (l != null)
            {
                foreach (var t in l)
                {
                    t.PropertyChanged += O_PropertyChanged;
                    Add(t);
                }
            }

            CollectionChanged += _list_CollectionChanged;
        }

        public ValidatingChangeTrackerList(IEnumerable<Dictionary<string, object>> l, bool initiallyValid)
        {
            if (l != null)
            {
                foreach (var t in l)
                {
                    var o = ValidatedObject.Create<T>(t, initiallyValid);
                    o.PropertyChanged += O_PropertyChanged;
                    Add(o);
                }
            }

            CollectionChanged += _list_CollectionChanged;
        }

        public static implicit operator ValidatingChangeTrackerList<T>(List<T> l)
        {
            return new ValidatingChangeTrackerList<T>(l);
        }

        public static implicit operator ValidatingChangeTrackerList<T>(T[] l)
        {
            return new ValidatingChangeTrackerList<T>(l);
        }

        /// <summary>
        /// The dictionary conversions always pass initiallyValid as true.
        /// </summary>
        public static implicit operator ValidatingChangeTrackerList<T>(List<Dictionary<string, object>> l)
        {
            return new ValidatingChangeTrackerList<T>(l, true);
        }

        public static implicit operator ValidatingChangeTrackerList<T>(Dictionary<string, object>[] l)
        {
            return new ValidatingChangeTrackerList<T>(l, true);
        }

        private void _list_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T o in e.NewItems)
                    {
                        AddedObjects.Add(o);
                        // Items arriving after construction are validated and subscribed here,
                        // because they did not pass through a constructor.
                        o.ValidateObject(true);
                        o.PropertyChanged += O_PropertyChanged;
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (T o in e.OldItems)
                    {
                        o.PropertyChanged -= O_PropertyChanged;
                        // Example: an item added and then removed is in none of the three lists; a
                        // baseline item edited and then removed ends up only in RemovedObjects.
                        if (ChangedObjects.Contains(o)) ChangedObjects.Remove(o);
                        if (AddedObjects.Contains(o))
                            AddedObjects.Remove(o);
                        else
                            RemovedObjects.Add(o);
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    // Replace and Reset throw instead of being tracked; Clear raises Reset, so
                    // items must be removed one by one.
                    throw new NotSupportedException($"{e.Action} not implemented");
            }

            Changed?.Invoke();
        }

        private void O_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // HasErrors notifications are skipped, so validation alone never marks an item as
            // changed. Added items stay only in AddedObjects, and a changed item is listed once.
            if (!string.Equals(e.PropertyName, "HasErrors", StringComparison.Ordinal))
            {
                if (!AddedObjects.Contains((T) sender) && !ChangedObjects.Contains((T) sender))
                    ChangedObjects.Add((T) sender);

                ItemChanged?.Invoke(sender, e);
                Changed?.Invoke();
            }
        }
    }
}
