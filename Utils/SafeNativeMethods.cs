/*
 * Declares two user32 functions: one finds a top-level window, and the other sends a text-carrying
 * message to a window.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils
{
    public static class SafeNativeMethods
    {
        /// <summary>
        /// SetLastError lets a zero result be explained through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, string lParam);
    }
}
