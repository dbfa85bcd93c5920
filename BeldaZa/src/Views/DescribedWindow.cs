using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using LorsaRix.CommonWPF;
using Microsoft.Win32;
using Syncfusion.Data;
using Syncfusion.Windows.Tools.Controls;

namespace BeldaZa.Views
{
    /// <summary>
    /// A document window of the main window's DockingManager. Subclasses describe their grids for
    /// export and print by overriding GetExportDescriptors.
    /// </summary>
    public class DescribedWindow : UserControl
    {
        public DescribedWindow()
        {
            // Only Document-state windows are saved as open at exit. The header is the type name
            // in words, e.g. "Edit items".
            DockingManager.SetState(this, DockState.Document);
            DockingManager.SetHeader(this, Regex.Replace(TypeName, "(?<=[a-z])(?=[A-Z])", " "));
        }

        /// <summary>
        /// The class name; the restore at start rebuilds the window from it.
        /// </summary>
        public string TypeName => GetType().Name;

        /// <summary>
        /// When true, opening it again focuses the open one.
        /// </summary>
        public bool SingleInstance { get; protected set; } = true;

        /// <summary>
        /// When true, it takes the main window's DataContext (MainViewModel).
        /// </summary>
        public bool InheritsDataContext { get; protected set; } = true;

        public double InitialWidth { get; protected set; } = 600;

        public double InitialHeight { get; protected set; } = 400;

        public bool CanBePrinted { get; protected set; } = true;

        public bool CanBeResized { get; protected set; } = true;

        /// <summary>
        /// Grids to export and print; none by default.
        /// </summary>
        protected virtual List<ExportDescriptor> GetExportDescriptors()
        {
            return new List<ExportDescriptor>();
        }

        /// <summary>
        /// Writes the grids, less their excluded columns and each under its description, to a CSV
        /// file the user picks. Returns its path, or null when nothing was saved.
        /// </summary>
        public string Export()
        {
            var dlg = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv|All files|*.*", FileName = TypeName + ".csv" };
            if (dlg.ShowDialog() != true)
                return null;
            System.IO.File.WriteAllText(dlg.FileName, BuildExport().ToCsv());
            return dlg.FileName;
        }

        /// <summary>
        /// Prints the grids, each under its description.
        /// </summary>
        public void Print()
        {
            var dlg = new PrintDialog();
            if (dlg.ShowDialog() != true)
                return;
            FlowDocument doc = BuildExport().ToFlowDocument();
            doc.PageWidth = dlg.PrintableAreaWidth;
            doc.PageHeight = dlg.PrintableAreaHeight;
            doc.ColumnWidth = dlg.PrintableAreaWidth;
            dlg.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, TypeName);
        }

        /// <summary>
        /// Moves keyboard focus to the first input of the window, once it is laid out.
        /// </summary>
        public void FixFocus()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
        }

        private TableExport BuildExport()
        {
            var export = new TableExport();
            foreach (ExportDescriptor d in GetExportDescriptors())
            {
                var rows = new List<object>();
                if (d.Grid?.View != null)
                {
                    foreach (RecordEntry r in d.Grid.View.Records)
                        rows.Add(r.Data);
                }
                export.Add(d.Description, rows, d.ExcludeColumns);
            }
            return export;
        }
    }
}
