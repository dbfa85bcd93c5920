/*
 * Two document windows built on DescribedWindow, each constructor setting an initial width and
 * allowing several instances that keep their own data context. Their GetExportDescriptors lists
 * name the grids the base class exports and the description of each. Occasions also initializes
 * its view model once loaded and offers check, uncheck and invert selection over its grid records.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Syncfusion.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;
using System.CodeDom.Compiler;
using Syncfusion.XlsIO;

namespace BeldaZa.Views
{
    public partial class Occasions : BeldaZa.Views.DescribedWindow
    {

        /// <summary>
        /// With SingleInstance false, CreateWindow opens a new window on every request; with
        /// InheritsDataContext false it leaves DataContext alone, and Occasions_OnLoaded casts that
        /// context to OccasionsViewModel.
        /// </summary>
        public Occasions()
        {
            this.InitializeComponent();
            InitialWidth = 550;
            SingleInstance = false;
            InheritsDataContext = false;
        }

        /// <summary>
        /// async void, so an exception from Initialize is raised on the UI thread and not returned
        /// to any caller.
        /// </summary>
        private async void Occasions_OnLoaded(object sender, RoutedEventArgs e)
        {
            await ((ViewModels.OccasionsViewModel)DataContext).Initialize();
        }

        protected override List<ExportDescriptor> GetExportDescriptors()
        {
            return new List<ExportDescriptor>
                       {
                           new ExportDescriptor()
                               {
                                   // The TransactionID and IsSelected columns are left out of the
                                   // export.
                                   Grid = SfDataGrid,
                                   ExcludeColumns = new List<string> {"TransactionID", "IsSelected"},
                                   Description = "Occasions"
                               }
                       };
        }

        private void TargetCheckAll_OnClick(object sender, RoutedEventArgs e)
        {
            // Sets IsSelected on the SelectableTransactionView behind every record in the grid's
            // view.
            foreach (Syncfusion.Data.RecordEntry item in SfDataGrid.View.Records)
            {
                ((AlviMex.SelectableTransactionView)item.Data).IsSelected = true;
            }
        }

        private void TargetUncheckAll_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (Syncfusion.Data.RecordEntry item in SfDataGrid.View.Records)
            {
                ((AlviMex.SelectableTransactionView)item.Data).IsSelected = false;
            }
        }

        private void TargetInvertCheck_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (Syncfusion.Data.RecordEntry item in SfDataGrid.View.Records)
            {
                var data = (AlviMex.SelectableTransactionView)item.Data;
                // Each record's selection is flipped on its own, so checked rows become unchecked
                // and unchecked rows become checked.
                data.IsSelected = !data.IsSelected;
            }
        }
    }

    public partial class Statistics : BeldaZa.Views.DescribedWindow
    {
        /// <summary>
        /// Same settings as Occasions apart from a width of 500; it has no load handler of its own.
        /// </summary>
        public Statistics()
        {
            this.InitializeComponent();
            InitialWidth = 500;
            SingleInstance = false;
            InheritsDataContext = false;
        }

        protected override List<ExportDescriptor> GetExportDescriptors()
        {
            // Three grids are exported in this order: items, categories, classes, each under its
            // own description.
            return new List<ExportDescriptor>
                       {
                           new ExportDescriptor() {Grid = SfDataGridI, Description = "Item stats"},
                           new ExportDescriptor() {Grid = SfDataGridT, Description = "Category stats"},
                           new ExportDescriptor() {Grid = SfDataGridC, Description = "Class stats"}
                       };
        }
    }
}
