using System;
using System.Windows;
using LorsaRix.MelveRio;

namespace LorsaRix_Common_WPF
{
    /// <summary>
    /// Reports an exception nobody caught: logged, then shown under the program's name.
    /// </summary>
    public static class GuiException
    {
        public static string ProgramName { get; set; } = "";

        public static void Show(Exception xcp)
        {
            Alerts.Log(xcp);
            MessageBox.Show("Unexpected error: " + xcp.Message, ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
