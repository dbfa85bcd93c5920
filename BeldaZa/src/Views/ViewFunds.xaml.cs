/*
 * Hosts the funds grid in a window with InitialWidth 400, SingleInstance false and no inherited
 * DataContext, and exports that grid as 'Funds'.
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
	public partial class ViewFunds : DescribedWindow
	{
		public ViewFunds()
		{
			InitializeComponent();

			InitialWidth = 400;
			SingleInstance = false;
			InheritsDataContext = false;
		}

		protected override List<ExportDescriptor> GetExportDescriptors()
		{
			return new List<ExportDescriptor>
			{
				new ExportDescriptor
				{
					Grid = SfDataGrid,
					Description = "Funds",
				}
			};
		}
	}
}
