using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using LorsaRix.MelveRio;
using BeldaZa.Helper;
using BeldaZa.ViewModels;

namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for EditClasses.xaml; its DataContext is the MainViewModel.
	/// </summary>
	public partial class EditClasses : DescribedWindow
	{
		/// <inheritdoc />
		public EditClasses()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Refuses the whole deletion when one of the rows is in use.
		/// </summary>
		private void SfDataGrid_OnRecordDeleting(object sender, RecordDeletingEventArgs e)
		{
			ValidatedClassView used = e.Items.OfType<ValidatedClassView>().FirstOrDefault(x => !((MainViewModel)DataContext).CanBeDeleted(x));
			if (used != null)
			{
				Alerts.Error($"'{used.Name}' is in use, can not be deleted");
				e.Cancel = true;
			}
		}

		private void CloseButton_OnClick(object sender, RoutedEventArgs e)
		{
			MainWindow.CloseDocumentWindow(this);
		}

		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor> { new ExportDescriptor { Grid = SfDataGrid, ExcludeColumns = new List<string> { "Id", "HasErrors" }, Description = "Classes" } };
		}
	}
}
