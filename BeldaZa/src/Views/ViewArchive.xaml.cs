/*
 * Shows archived data, read once in the constructor from the database at App.ArchivePath. Three
 * queries fill the transaction, savings and loan lists with anonymous objects, and the connection
 * is closed. Only then does the window become its own DataContext. GetExportDescriptors names the
 * three grids for export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Microsoft.Data.Sqlite;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LorsaRix.MelveRio;
using LorsaRix.CommonWPF;
using AlviMex;
using Syncfusion.UI.Xaml.Grid;

namespace BeldaZa.Views
{
	public partial class ViewArchive : DescribedWindow
	{
		public List<object> TransctionList { get; } = new List<object>();

		public List<object> SavingsList { get; } = new List<object>();

		public List<object> LoanList { get; } = new List<object>();

		public ViewArchive()
		{
			InitializeComponent();
			InheritsDataContext = false;

			var db = DbOperationsFactory.CreateInstance(App.ArchivePath, false, App.DbPassword);
			db.Connect();

			// Transactions
			using (IDbCommand dbCommand = db.CreateCommand("SELECT Date, Item, Value, Type from archive UNION select Date, case when length(comment)>0 then Item || '  ' || Comment else Item end, Value, Type from transactions order by date, item"))
			{
				// The UNION merges archive rows with current transactions and appends a non-empty
				// comment to the item after two spaces, so 'Food' and 'lunch' give 'Food  lunch'.
				// Like any SQL UNION, it drops identical rows, and results sort by date, then
				// item.
				using (IDataReader reader = dbCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						var item = new
						{
							Date = reader.GetDateTime(0),
							Item = reader.GetString(1),
							Value = reader.GetDecimal(2),
							Type = reader.GetString(3),
						};
						TransctionList.Add(item);
					}
				}
			}

			// Savings
			using (IDbCommand dbCommand = db.CreateCommand("select Date, Value, Currency, Account from Savings order by date, account"))
			{
				using (IDataReader reader = dbCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						var item = new
						{
							Date = reader.GetDateTime(0),
							Value = reader.GetDecimal(1),
							Currency = reader.GetString(2),
							Account = reader.GetString(3),
						};
						SavingsList.Add(item);
					}
				}
			}

			// Loans
			using (IDbCommand dbCommand = db.CreateCommand("SELECT Loans.Date, Term, PayedDate, Subject, Loans.Comment, Loans.Value, LoanTransactions.Date, LoanTransactions.Value, LoanTransactions.Interest, Currency, Loans.Type FROM Loans, LoanTransactions WHERE Loans.ID=LoanTransactions.LoanID ORDER BY Term, Subject, LoanTransactions.Date"))
			{
				using (IDataReader reader = dbCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						// The join yields one row per loan transaction, so a loan with three
						// payments appears three times and a loan with none does not appear; a
						// null PayedDate stays null and a null comment becomes an empty string.
						var item = new
						{
							Date = reader.GetDateTime(0),
							Term = reader.GetDateTime(1),
							PayedDate = !reader.IsDBNull(2) ? new DateTime?(reader.GetDateTime(2)) : null,
							Subject = reader.GetString(3),
							Comment = !reader.IsDBNull(4) ? reader.GetString(4) : "",
							LoanValue = reader.GetDecimal(5),
							LoanTransactionDate = reader.GetDateTime(6),
							LoanTransactionValue = reader.GetDecimal(7),
							LoanTransactionInterest = reader.GetDecimal(8),
							Currency = reader.GetString(9),
							Type = reader.GetString(10),
						};
						LoanList.Add(item);
					}
				}
			}

			db.Disconnect();
			// The grids bind to the lists above, filled by now.
			DataContext = this;
		}

		/// <summary>
		/// The list order matches the three grids (transactions, savings, loans), each paired with
		/// the description used for its export.
		/// </summary>
		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor>
			{
				new ExportDescriptor
				{
					Grid = SfDataGridT,
					Description = "Transactions",
				},
				new ExportDescriptor
				{
					Grid = SfDataGridS,
					Description = "Savings",
				},
				new ExportDescriptor
				{
					Grid = SfDataGridL,
					Description = "Loans",
				}
			};
		}
	}
}
