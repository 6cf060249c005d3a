/*
 * Wraps an Office window object as an IWin32Window for use as a dialog owner. The constructor
 * reads the object's Caption through late-bound reflection, then looks up a window with that
 * caption and a fixed, explicitly null-terminated class name.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Utils;

namespace ElveRen.WinApi
{
    public class OfficeWin32Window : IWin32Window
    {
        public IntPtr Handle
        {
            get { return _windowHandle; }
        }
        private IntPtr _windowHandle = IntPtr.Zero;


        public OfficeWin32Window(object windowObject)
        {
            var caption = windowObject.GetType().InvokeMember("Caption",
                BindingFlags.GetProperty, null,
                windowObject, null)
                .ToString();
            _windowHandle = SafeNativeMethods.FindWindow("rctrl_renwnd32\0", caption);
        }
    }
}
