// Stand-in for the Syncfusion WPF controls (a paid component library that is not served):
// the data grid, built on a plain WPF DataGrid, with its record view and helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// A data grid. Given a <see cref="GridVirtualizingCollectionView"/> as ItemsSource it shows
    /// the records' data.
    /// </summary>
    public class SfDataGrid : DataGrid
    {
        static SfDataGrid()
        {
            ItemsSourceProperty.OverrideMetadata(typeof(SfDataGrid), new FrameworkPropertyMetadata(null, CoerceItemsSource));
        }

        public SfDataGrid()
        {
            // A view model clearing the selected rows clears the grid's selection too.
            SelectedItems.CollectionChanged += (s, e) => { if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset) UnselectAll(); };
        }

        public event EventHandler<AddNewRowInitiatingEventArgs> AddNewRowInitiating;
        public event EventHandler<RecordDeletingEventArgs> RecordDeleting;
        public event EventHandler<GridItemsSourceChangedEventArgs> ItemsSourceChanged;

        /// <summary>The selected rows, kept in step with the user's selection.</summary>
        public new ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>The rows as shown (sorted and filtered), each wrapped in a record.</summary>
        public GridVirtualizingCollectionView View => new GridVirtualizingCollectionView(Rows.ToList());

        internal IEnumerable<object> Rows => Items.Cast<object>().Where(item => item != CollectionView.NewItemPlaceholder);

        /// <summary>Scrolls to a row; row 0 is the header row, so row 1 is the first record.</summary>
        public void ScrollInView(RowColumnIndex index)
        {
            List<object> rows = Rows.ToList();
            if (rows.Count == 0)
                return;
            object row = rows[Math.Max(0, Math.Min(index.RowIndex - 1, rows.Count - 1))];
            if (index.ColumnIndex >= 0 && index.ColumnIndex < Columns.Count)
                ScrollIntoView(row, Columns[index.ColumnIndex]);
            else
                ScrollIntoView(row);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (object item in e.RemovedItems)
                SelectedItems.Remove(item);
            foreach (object item in e.AddedItems)
            {
                if (item != CollectionView.NewItemPlaceholder && !SelectedItems.Contains(item))
                    SelectedItems.Add(item);
            }
        }

        protected override void OnInitializingNewItem(InitializingNewItemEventArgs e)
        {
            base.OnInitializingNewItem(e);
            AddNewRowInitiating?.Invoke(this, new AddNewRowInitiatingEventArgs(e.NewItem));
        }

        /// <summary>Deletes the selected rows unless a RecordDeleting handler cancels.</summary>
        protected override void OnExecutedDelete(ExecutedRoutedEventArgs e)
        {
            var args = new RecordDeletingEventArgs(SelectedItems.ToList());
            RecordDeleting?.Invoke(this, args);
            if (args.Cancel)
                e.Handled = true;
            else
                base.OnExecutedDelete(e);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ItemsSourceChanged?.Invoke(this, new GridItemsSourceChangedEventArgs());
        }

        private static object CoerceItemsSource(DependencyObject d, object value)
        {
            var grid = (SfDataGrid)d;
            object source = value is GridVirtualizingCollectionView view ? view.Source : value;
            if (source != grid.ItemsSource)
                grid.CancelEdit();
            return source;
        }
    }

    public class AddNewRowInitiatingEventArgs : EventArgs
    {
        public AddNewRowInitiatingEventArgs(object newObject)
        {
            NewObject = newObject;
        }

        /// <summary>The new row, already constructed.</summary>
        public object NewObject { get; }
    }

    public class RecordDeletingEventArgs : CancelEventArgs
    {
        public RecordDeletingEventArgs(IList<object> items)
        {
            Items = items;
        }

        /// <summary>The rows about to be deleted.</summary>
        public IList<object> Items { get; }
    }

    public class GridItemsSourceChangedEventArgs : EventArgs
    {
    }

    /// <summary>A view over a list, enumerating its items as <see cref="RecordEntry"/>s.</summary>
    public class GridVirtualizingCollectionView : IEnumerable, IDisposable
    {
        public GridVirtualizingCollectionView(IEnumerable source)
        {
            Source = source;
        }

        internal IEnumerable Source { get; private set; }

        public IEnumerable<RecordEntry> Records => Source.Cast<object>().Select(item => new RecordEntry(item));

        public IEnumerator GetEnumerator() => Records.GetEnumerator();

        /// <summary>Lets go of the list; the view is empty afterwards.</summary>
        public void Dispose()
        {
            Source = Array.Empty<object>();
        }
    }
}

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    public static class SelectionHelper
    {
        /// <summary>The number of rows shown, the add-new row left out.</summary>
        public static int GetRecordsCount(this SfDataGrid grid) => grid.Rows.Count();
    }
}

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    /// <summary>A row and column position in a grid.</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }
}

namespace Syncfusion.Data
{
    /// <summary>A grid record: one row object.</summary>
    public class RecordEntry
    {
        internal RecordEntry(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }

    /// <summary>A custom summary of grid rows.</summary>
    public interface ISummaryAggregate
    {
        Action<IEnumerable, string, PropertyDescriptor> CalculateAggregateFunc();
    }
}
