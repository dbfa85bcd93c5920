using System.Windows;
using System.Windows.Controls;

namespace LorsaRix_Common_WPF
{
    /// <summary>
    /// Program, version, contacts and licence status, one per line; empty values are left out.
    /// </summary>
    public class AboutWindow : Window
    {
        public AboutWindow(AboutSettings s)
        {
            Title = "About " + s.ProgramName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(12), MinWidth = 280 };
            panel.Children.Add(new TextBlock { Text = s.Version, FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
            foreach ((string label, string value) in new[] { ("Company", s.CompanyName), ("Web", s.WebSite), ("Sales", s.SalesEmail), ("Phone", s.SalesPhone), ("Support", s.SupportEmail), ("Licence", s.LicenseStatus) })
            {
                if (!string.IsNullOrEmpty(value))
                    panel.Children.Add(new TextBlock { Text = label + ": " + value });
            }
            panel.Children.Add(new Button { Content = "OK", IsCancel = true, IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) });
            Content = panel;
        }
    }
}
