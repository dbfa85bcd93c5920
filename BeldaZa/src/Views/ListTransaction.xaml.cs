/*
 * Shows a list of transactions in a grid that scrolls to its last rows when the window loads and
 * whenever the grid gets a new items source. Filter checkboxes can be set or cleared all at once,
 * and the grid is described for export under the heading "Transactions".
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorsaRix.JalreZoWpfLib;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for ListTransaction.xaml
	/// </summary>
	public partial class ListTransaction : DescribedWindow
	{
		/// <inheritdoc />
		public ListTransaction()
		{
			InitializeComponent();

			InitialWidth = 550;
			// Several transaction lists may be open at once, and none takes the main window's data
			// context.
			SingleInstance = false;
			InheritsDataContext = false;
		}

		private void ListTransaction_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Passing the record count as the row index scrolls the grid to its end, so the last
			// records are in view.
			SfDataGrid.ScrollInView(new RowColumnIndex(SelectionHelper.GetRecordsCount(SfDataGrid), 0));
		}

		private void SfDataGrid_OnItemsSourceChanged(object sender, Syncfusion.UI.Xaml.Grid.GridItemsSourceChangedEventArgs e)
		{
			// The same scroll is repeated for each new source, because a new list would otherwise
			// open at its top.
			SfDataGrid.ScrollInView(new RowColumnIndex(SelectionHelper.GetRecordsCount(SfDataGrid), 0));
		}

		private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Select all filters
		/// </summary>
		private void CheckAll_OnClick(object sender, RoutedEventArgs e)
		{
			CheckAll(true);
		}

		/// <summary>
		/// Unselect all filters
		/// </summary>
		private void UncheckAll_OnClick(object sender, RoutedEventArgs e)
		{
			CheckAll(false);
		}

		private void CheckAll(bool check)
		{
			// Every CheckBox that the visual-tree search finds under FilterControlsGrid is set, so
			// CheckAll(true) checks every filter and CheckAll(false) clears them.
			foreach(CheckBox child in WpfHelpers.FindVisualChildren<CheckBox>(FilterControlsGrid))
			{
				child.IsChecked = check;
			}
		}

		/// <summary>
		/// Describes the transaction grid for export
		/// </summary>
		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor>
			{
				new ExportDescriptor //Transactions grid
				{
					// The TransactionID column is left out of the export.
					Grid = SfDataGrid,
					ExcludeColumns = new List<string> {"TransactionID"},
					Description = "Transactions"
				}
			};
		}
	}
}
