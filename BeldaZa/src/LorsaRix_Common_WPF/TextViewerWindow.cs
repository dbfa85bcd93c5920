using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorsaRix_Common_WPF
{
    /// <summary>
    /// Modeless window showing a text.
    /// </summary>
    public class TextViewerWindow : Window
    {
        private readonly TextBox _textBox = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily("Consolas"),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public TextViewerWindow()
        {
            Width = 700;
            Height = 500;
            Content = _textBox;
        }

        public string WindowTitle { get => Title; set => Title = value; }

        public string WindowText { get => _textBox.Text; set => _textBox.Text = value; }

        public bool IsTextReadOnly { get => _textBox.IsReadOnly; set => _textBox.IsReadOnly = value; }
    }
}
