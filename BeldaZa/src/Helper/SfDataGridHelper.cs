using Syncfusion.UI.Xaml.Grid;
using System.Collections.ObjectModel;
using System.Windows;

namespace BeldaZa.Helper
{
    class SfDataGridHelper
    {
        #region SelectedItems
        /// <summary>
        /// The default collection is one instance, shared by every grid that never sets the
        /// property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems",
            typeof(ObservableCollection<object>), typeof(SfDataGridHelper), new PropertyMetadata(new ObservableCollection<object>(),
            OnSelectedItemsChanged));
        public static void SetSelectedItems(DependencyObject element, object value)
        {
            // Only an SfDataGrid may set the property; any other element throws
            // NotSupportedException.
            if (element is SfDataGrid)
                element.SetValue(SelectedItemsProperty, value);
            else
                throw new System.NotSupportedException("This property can be used only with SfDataGrid");
        }
        public static object GetSelectedItems(DependencyObject element)
        {
            return element.GetValue(SelectedItemsProperty);
        }
        /// <summary>
        /// Each assigned value adds one more handler. Writing back the grid's own SelectedItems is
        /// the same reference, so it does not call this method again.
        /// </summary>
        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is SfDataGrid sfDataGrid)
            {
                sfDataGrid.SelectedItems.CollectionChanged += (sender, e) =>
                {
                    SetSelectedItems(sfDataGrid, sfDataGrid.SelectedItems);
                };
            }
        }
        #endregion
    }
}
