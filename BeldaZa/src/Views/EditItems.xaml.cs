using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using LorsaRix.MelveRio;
using LorsaRix.JalreZoWpfLib;
using BeldaZa.Helper;
using BeldaZa.ViewModels;
using AlviMex;

namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for EditItems.xaml
	/// </summary>
	public partial class EditItems : DescribedWindow
	{
		/// <inheritdoc />
		public EditItems()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Prevents user from trying to delete an item that is in use
		/// </summary>
		private void SfDataGrid_OnRecordDeleting(object sender, RecordDeletingEventArgs e)
		{
			// Stops at the first item still in use, so only that one is reported, and the whole
			// deletion is cancelled.
			foreach(ValidatedItemView itemView in e.Items)
			{
				if(!((MainViewModel) DataContext).CanBeDeleted(itemView))
				{
					Alerts.Error($"'{itemView.Name}' is in use, can not be deleted");
					e.Cancel = true;
					break;
				}
				
				// Reached only while every item so far can be deleted; a later refusal still
				// cancels the deletion.
				e.Cancel = false;
			}
		}

		private void CloseButton_OnClick(object sender, RoutedEventArgs e)
		{
			MainWindow.CloseDocumentWindow(this);
		}

		/// <summary>
		/// Sets the default category for new item
		/// </summary>
		private void SfDataGrid_OnAddNewRowInitiating(object sender, AddNewRowInitiatingEventArgs e)
		{
			if(e.NewObject is ValidatedItemView newItem)
			{
				// A new item starts in the first category of the list.
				newItem.Category = ((MainViewModel) DataContext).CategoryList.FirstOrDefault()?.Name ?? "";
			}
		}

		/// <summary>
		/// Describes the items grid for export
		/// </summary>
		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor>
			{
				new ExportDescriptor //Items grid
				{
					Grid = SfDataGrid,
					ExcludeColumns = new List<string> {"Id", "HasErrors"},
					Description = "Items"
				}
			};
		}
	}
}
