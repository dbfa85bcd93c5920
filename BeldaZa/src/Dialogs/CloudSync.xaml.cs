/*
 * Dialog code-behind that loads its XAML components and closes the window from a click handler.
 */
using System.Windows;

namespace BeldaZa.Dialogs
{
    public partial class CloudSync
    {
        internal CloudSync()
        {
            InitializeComponent();
        }

        void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
