using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorsaRix.JalreZoWpfLib
{
    /// <summary>
    /// Small busy window shown between Start and Stop.
    /// </summary>
    public class Wait : Window
    {
        private readonly ProgressBar _progress = new ProgressBar { Width = 250, Height = 16 };
        private readonly Button _cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };
        private bool _stopped;

        public Wait()
        {
            Title = "Please wait";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _cancel.Click += (s, e) => Stop();
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(_progress);
            panel.Children.Add(_cancel);
            Content = panel;
        }

        /// <summary>
        /// Indeterminate progress (no known length).
        /// </summary>
        public bool Auto { get => _progress.IsIndeterminate; set => _progress.IsIndeterminate = value; }

        /// <summary>
        /// Shows a Cancel button that closes the window.
        /// </summary>
        public bool CanBeCancelled { get => _cancel.Visibility == Visibility.Visible; set => _cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }

        public void Start()
        {
            Show();
            // Lets the window draw before the caller's work keeps the thread busy.
            Dispatcher.Invoke(DispatcherPriority.Render, new System.Action(() => { }));
        }

        public void Stop()
        {
            if (_stopped)
                return;
            _stopped = true;
            Close();
        }
    }
}
