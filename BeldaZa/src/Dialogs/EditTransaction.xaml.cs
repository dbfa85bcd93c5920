/*
 * Code-behind for a dialog whose Date and Comment properties forward to the view model taken from
 * its DataContext, and whose OK button closes it with DialogResult true.
 */
using System;
using System.Windows;
using BeldaZa.ViewModels;

namespace BeldaZa.Dialogs
{
    public partial class EditTransaction
    {
        private readonly EditTransactionViewModel _vm;

        public DateTime Date
        {
            get => _vm.Date;
            set => _vm.Date = value;
        }

        public string Comment
        {
            get => _vm.Comment;
            set => _vm.Comment = value;
        }

        public EditTransaction()
        {
            InitializeComponent();
            // If DataContext is not an EditTransactionViewModel, _vm is null and Date and Comment
            // throw on access.
            _vm = DataContext as EditTransactionViewModel;
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
