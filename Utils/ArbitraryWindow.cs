using System;
using System.Windows.Forms;

namespace Utils
{
    /// <summary>
    /// Wraps a native window handle so it can own forms.
    /// </summary>
    public class ArbitraryWindow : IWin32Window
    {
        public ArbitraryWindow(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
