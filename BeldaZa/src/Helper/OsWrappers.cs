using LorsaRix.MelveRio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BeldaZa.Helper
{
    public static class OsWrappers
    {
        #region Native
        [DllImport("user32", EntryPoint = "LoadKeyboardLayout")]
        static extern int LoadKeyboardLayoutA(string pwszKLID, int flags);
        [DllImport("user32.dll")]
        static extern bool GetKeyboardLayoutName([Out] StringBuilder pwszKLID);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern int PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        // https://msdn.microsoft.com/de-de/library/aa376389.aspx
        const int KLF_ACTIVATE = 0x00000001; // Activates the keyboard layout. 
        const int KLF_SUBSTITUTE_OK = 0x00000002; // Substitutes the specified keyboard layout with the system default layout.
        const int KLF_SETFORPROCESS = 0x00000100; // Activates the keyboard layout for the entire process rather than the current thread. This is useful for thread-owning windowless applications changing the layout for the entire process.
        const int WM_CHAR = 0x0102;
        private const int SW_RESTORE = 9;
        #endregion

        public static string DefaultKeyboardLayout { get; set; } = "";

        /// <summary>
        /// Null or empty returns 0 without calling Windows. The flags let a substitute layout be
        /// used and apply the layout to the whole process, not just this thread.
        /// </summary>
        public static int LoadKeyboardLayout(string klid)
        {
            if (string.IsNullOrEmpty(klid))
                return 0;
            return LoadKeyboardLayoutA(klid, KLF_ACTIVATE | KLF_SUBSTITUTE_OK | KLF_SETFORPROCESS);
        }
        /// <summary>
        /// Returns "" when the name cannot be read, so callers can treat "" as unknown.
        /// </summary>
        public static string GetKeyboardLayout()
        {
            try
            {
                var klid = new StringBuilder();
                if (GetKeyboardLayoutName(klid))
                {
                    return klid.ToString();
                }
            }
            catch (Exception error)
            {
                Alerts.Debug(error);
            }
            return "";
        }

        /// <summary>
        /// Types the amount into the calculator with WM_CHAR messages. Digits go through as they
        /// are. The culture's decimal separator becomes '.', and every other character, including a
        /// minus sign or group separator, is dropped.
        /// </summary>
        private static bool StartCalculator_old(string number)
        {
            try
            {
                var p = Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + "calc.exe");
                if (p == null)
                    return false;
                p.WaitForInputIdle(5000);
                IntPtr calc = p.MainWindowHandle;
                // If the process reports no main window, fall back to looking it up by two known
                // window class names.
                if (calc == IntPtr.Zero)
                {
                    calc = FindWindow("CalcFrame", "Calculator");
                    if (calc == IntPtr.Zero)
                    {
                        calc = FindWindow("SciCalc", "Calculator");
                        if (calc == IntPtr.Zero)
                            return false;
                    }
                }
                // The pauses give the calculator time to take each character in order.
                Thread.Sleep(500);
                for (int i = 0; i < number.Length; i++)
                {
                    if (number[i] >= '0' && number[i] <= '9')
                    {
                        PostMessage(calc, WM_CHAR, number[i], 0);
                        Thread.Sleep(100);
                    }
                    else if (number[i].ToString() == (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                    {
                        PostMessage(calc, WM_CHAR, '.', 0);
                        Thread.Sleep(100);
                    }
                }
                // A trailing '-' leaves the calculator ready to subtract from the amount.
                PostMessage(calc, WM_CHAR, '-', 0);
            }
            catch
            {
                return false;
            }
            return true;
        }
        public static void StartCalculator(decimal n)
        {
            try
            {
                // "F" uses the current culture and two decimals, e.g. 1234.5 becomes "1234.50" or
                // "1234,50".
                string number = n.ToString("F");
                if (Environment.OSVersion.Version.Major >= 10)
                {
                    // A WinCalc.exe next to the program takes precedence and gets the amount as
                    // its argument.
                    string file = Path.Combine(AppInfo.Current.ExeDirectory, "WinCalc.exe");
                    if (File.Exists(file))
                        Process.Start(file, number);
                    else
                        StartCalculator_10(number);
                }
                else
                {
                    StartCalculator_old(number);
                }
            }
            catch (Exception error)
            {
                Alerts.Error($"Can not start calculator: {error.GetFullMessage()}");
            }
        }
        private static bool StartCalculator_10(string number)
        {
            try
            {
                using (var p = Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + "calc.exe"))
                {
                    if (p == null)
                        return false;
                    // Waits up to 5 s for the started process to end before looking for the
                    // calculator window.
                    p.WaitForExit(5000);
                }

                Thread.Sleep(500);

                // The window is found by its exact title, so it has to read "Calculator".
                IntPtr calc = FindWindow("ApplicationFrameWindow", "Calculator");
                if (calc == IntPtr.Zero)
                    return false;
                SetForegroundWindow(calc);

                // The amount is typed in DefaultKeyboardLayout when one is set and differs from
                // the current layout. The previous layout comes back before the subtract key is
                // sent.
                string cl = GetKeyboardLayout();
                bool changeKeyboard = !string.IsNullOrEmpty(DefaultKeyboardLayout) && DefaultKeyboardLayout != cl;

                if (changeKeyboard)
                    LoadKeyboardLayout(DefaultKeyboardLayout);
                SendKeys.SendWait(number);
                if (changeKeyboard)
                    LoadKeyboardLayout(cl);

                SendKeys.SendWait("{SUBTRACT}");
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Brings another running copy of this same executable to the front. Copies from a
        /// different path, this process and windowless processes are skipped. Only the first match
        /// is acted on.
        /// </summary>
        public static bool FindAndActivatePrevious()
        {
            // https://social.msdn.microsoft.com/Forums/vstudio/de-DE/d45225b6-933b-457e-8eab-43ba4b6fc957/set-application-to-foreground-window?forum=wpf
            int currentID = Process.GetCurrentProcess().Id;
            var processes = Process.GetProcessesByName("BeldaZa");
            if (processes.Length > 0)
            {
                for (int i = 0; i < processes.Length; i++)
                {
                    var p = processes[i];
                    if (p.Id == currentID || p.MainWindowHandle == IntPtr.Zero)
                        continue;
                    if (!string.Equals(p.MainModule.FileName, Application.ExecutablePath, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // SetForegroundWindow is tried only when ShowWindow returns true; otherwise
                    // the result is false.
                    if (ShowWindow(p.MainWindowHandle, SW_RESTORE))
                        return SetForegroundWindow(p.MainWindowHandle);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds 8-character layout ids from the low four hex digits of each handle, e.g. handle
        /// "ABCD1234" gives "00001234". A hex string shorter than four digits makes Substring
        /// throw.
        /// </summary>
        public static List<NameId> GetAvailableKeyboardLayouts()
        {
            var l = new List<NameId>();
            foreach (InputLanguage il in InputLanguage.InstalledInputLanguages)
            {
                string n = il.Handle.ToString("X");
                l.Add(new NameId(il.LayoutName, $"0000{n.Substring(n.Length - 4, 4)}"));
            }
            return l;
        }
    }
}
