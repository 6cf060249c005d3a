/*
 * Watches messages before they are dispatched. It raises MouseDown for each left-button-down
 * message and KeyUp, with the receiving window handle, for each key-up message.
 */
using System;
using System.Windows.Forms;

namespace ElveRen.SynchronizationModule
{
    public class MyFilter : IMessageFilter
    {
        private const int WM_KEYUP = 0x101;
        private const int WM_LBUTTONDOWN = 0x201;

        public delegate void LeftButtonDown();
        public event LeftButtonDown MouseDown;
        public delegate void KeyPressUp(IntPtr target);
        public event KeyPressUp KeyUp;

        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_KEYUP:
                    {
                        if (KeyUp != null)
                        {
                            KeyUp(m.HWnd);
                        }
                        break;
                    }
                case WM_LBUTTONDOWN:
                    {
                        if (MouseDown != null)
                        {
                            MouseDown();
                        }

                        break;
                    }
            }
            // Returning false lets every message go on to its target control.
            return false;
        }
    }
}
