/*
 * Dialog for editing several transactions: clicking OK copies the date and comment from its
 * EditTransactionViewModel data context into properties the caller can read once DialogResult is
 * true.
 */
using System;
using System.Windows;
using BeldaZa.ViewModels;

namespace BeldaZa.Dialogs
{
    public partial class EditMultipleTransactions
    {
        public DateTime? Date { get; private set; }
        public string Comment { get; private set; }
        public EditMultipleTransactions()
        {
            InitializeComponent();
        }

        void ok_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as EditTransactionViewModel;
            // A set Keep flag yields null instead of the model's value, so KeepDate true gives a
            // null Date even when model.Date holds a date.
            Date = model.KeepDate ? (DateTime?)null : model.Date;
            Comment = model.KeepComment ? null : model.Comment;
            DialogResult = true;
            Close();
        }
    }
}
