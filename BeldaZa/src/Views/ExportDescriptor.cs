using System.Collections.Generic;
using Syncfusion.UI.Xaml.Grid;

namespace BeldaZa.Views
{
	public class ExportDescriptor
	{
		/// <summary>
		/// Grid to print
		/// </summary>
		public SfDataGrid Grid { get; set; }

		private List<string> _excludeColumns;
		/// <summary>
		/// Columns to exclude
		/// </summary>
		public List<string> ExcludeColumns
		{
			// Never returns null; a missing list is created empty on first read.
			get => _excludeColumns ?? (_excludeColumns = new List<string>());
			set => _excludeColumns = value;
		}

		private string _description = "BeldaZa";
		/// <summary>
		/// Small description for PDF header
		/// </summary>
		public string Description
		{
			get => _description;
			set
			{
				// Empty or whitespace-only text keeps the previous description; stored text is
				// trimmed.
				if(!string.IsNullOrEmpty(value.Trim()))
				{
					_description = value.Trim();
				}
			}
		}
	}
}
