using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace LorsaRix.CommonWPF
{
    /// <summary>
    /// Titled tables of row objects, written as CSV text or as a printable FlowDocument. The columns
    /// are the rows' public properties, less the excluded ones.
    /// </summary>
    public class TableExport
    {
        private readonly List<(string Title, string[] Columns, List<string[]> Rows)> tables = new List<(string, string[], List<string[]>)>();

        public void Add(string title, IEnumerable rows, ICollection<string> excludeColumns)
        {
            var list = rows.Cast<object>().ToList();
            PropertyInfo[] props = list.Count == 0
                ? new PropertyInfo[0]
                : list[0].GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && !excludeColumns.Contains(p.Name)).ToArray();
            tables.Add((title, props.Select(p => p.Name).ToArray(), list.Select(r => props.Select(p => Format(p.GetValue(r))).ToArray()).ToList()));
        }

        private static string Format(object value)
        {
            if (value is DateTime d)
                return d.TimeOfDay == TimeSpan.Zero ? d.ToString("d", CultureInfo.CurrentCulture) : d.ToString(CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        }

        /// <summary>
        /// Each table as its title line, a header line and its rows, followed by an empty line.
        /// </summary>
        public string ToCsv()
        {
            var sb = new StringBuilder();
            foreach (var t in tables)
            {
                sb.AppendLine(CsvField(t.Title));
                sb.AppendLine(string.Join(",", t.Columns.Select(CsvField)));
                foreach (string[] row in t.Rows)
                    sb.AppendLine(string.Join(",", row.Select(CsvField)));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private static string CsvField(string s)
        {
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Each table under its title as a header.
        /// </summary>
        public FlowDocument ToFlowDocument()
        {
            var doc = new FlowDocument { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), FontSize = 11 };
            foreach (var t in tables)
            {
                doc.Blocks.Add(new Paragraph(new Bold(new Run(t.Title))) { FontSize = 16 });
                var table = new Table { CellSpacing = 0 };
                var group = new TableRowGroup();
                group.Rows.Add(Row(t.Columns, FontWeights.Bold));
                foreach (string[] row in t.Rows)
                    group.Rows.Add(Row(row, FontWeights.Normal));
                table.RowGroups.Add(group);
                doc.Blocks.Add(table);
            }
            return doc;
        }

        private static TableRow Row(IEnumerable<string> cells, FontWeight weight)
        {
            var row = new TableRow { FontWeight = weight };
            foreach (string c in cells)
                row.Cells.Add(new TableCell(new Paragraph(new Run(c))) { BorderBrush = System.Windows.Media.Brushes.Gray, BorderThickness = new Thickness(0, 0, 0, 0.5), Padding = new Thickness(2) });
            return row;
        }
    }
}
