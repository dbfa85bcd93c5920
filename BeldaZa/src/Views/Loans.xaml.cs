using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using LorsaRix.MelveRio;
using LorsaRix.JalreZoWpfLib;
using BeldaZa.ViewModels;
using AlviMex;

namespace BeldaZa.Views
{
	/// <summary>
	/// Interaction logic for Loans.xaml
	/// </summary>
	public partial class Loans : DescribedWindow
	{
		/// <inheritdoc />
		public Loans()
		{
			InitializeComponent();
			
			CanBePrinted = true;
			CanBeResized = true;
		}

		/// <summary>
		/// Null when DataContext is not a MainViewModel.
		/// </summary>
		private MainViewModel ViewModel => DataContext as MainViewModel;

		private void Loans_OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Clears the pending loan transaction first, then disposes both calculator text boxes;
			// they must not be used after this.
			ViewModel!.ClearLoanAddTransaction(true);
			LoanValueEdit.Dispose();
			LoanInterestEdit.Dispose();
		}

		/// <summary>
		/// Show a lists of transactions for the selected loan
		/// </summary>
		private void ShowLoanDetails_OnClick(object sender, RoutedEventArgs e)
		{
			// Does nothing when no loan is selected, or when the main window is not a MainWindow.
			if(SfDataGrid.SelectedItem is Loan selectedLoan)
			{
				(Application.Current.MainWindow as MainWindow)?.CreateWindow(new ViewLoanTransactions(selectedLoan));
			}
		}

		/// <summary>
		/// Describes the loan grid for export
		/// </summary>
		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor>
			{
				new ExportDescriptor //Loans grid
				{
					Grid = SfDataGrid,
					ExcludeColumns = new List<string> {"Id"},
					Description = "Loans"
				}
			};
		}
	}
}
