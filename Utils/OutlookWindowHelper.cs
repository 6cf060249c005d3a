/*
 * Finds the main window handle of the first running process named outlook and exposes it as an
 * IWin32Window, wrapped in ArbitraryWindow at construction. The class also declares user32 imports
 * for reparenting and moving windows, which callers use with a handle directly.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Utils
{
    public class OutlookWindowHelper
    {
        [DllImport("user32.dll", EntryPoint="SetParent")]
        public static extern IntPtr SetParent(System.IntPtr hWndChild, System.IntPtr hWndNewParent);
        [DllImport("user32.dll", EntryPoint = "MoveWindow", SetLastError = true)]
        public static extern bool MoveWindow(System.IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        private const string OUTLOOK_PROCESS_NAME = "outlook";

        private IntPtr FindOutlookWindow()
        {
            var processes = Process.GetProcessesByName(OUTLOOK_PROCESS_NAME);
            if (processes == null || processes.Length == 0)
                return IntPtr.Zero;
            
            // With several matching processes, only the first one returned is used. Its
            // MainWindowHandle can itself be zero when that process has no main window.
            return processes[0].MainWindowHandle;
        }
        private System.Windows.Forms.IWin32Window _outlookWindow;
        public System.Windows.Forms.IWin32Window OutlookWindow { get => _outlookWindow; set => _outlookWindow = value; }
        public OutlookWindowHelper()
        {
            var windowHandle = FindOutlookWindow();
            this.OutlookWindow = new ArbitraryWindow(windowHandle);
        }
    }
}
