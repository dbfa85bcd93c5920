/*
 * Lists the transactions of one loan, loaded through App.Operations, under a heading of the form
 * 'Lend: subject date - term'; a ' / paid date' suffix appears only when PayedDate has a value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LorsaRix.CommonWPF;
using AlviMex;
using Syncfusion.UI.Xaml.Grid;

namespace BeldaZa.Views
{
	public partial class ViewLoanTransactions : DescribedWindow
	{
		public List<TransactionView> TransctionList { get; }

		public string Description { get; }

		public ViewLoanTransactions(Loan loan)
		{
			TransctionList = App.Operations.GetLoanTransactionList(loan);
			Description = $"{(loan.IsLend ? "Lend" : "Borrow")}: {loan.Subject} {loan.Date:d} - {loan.Term:d}";
			if (loan.PayedDate.HasValue)
			{
				Description += $" / {loan.PayedDate:d}";
			}

			// Both properties are get-only and set before InitializeComponent, so the bindings
			// created there read their final values.
			InitializeComponent();
			InheritsDataContext = false;
		}

		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor>
			{
				new ExportDescriptor
				{
					Grid = SfDataGrid,
					Description = "Loan transactions",
				}
			};
		}
	}
}
