using System.Windows.Forms;
using Utils;

namespace ElveRen.SynchronizationModule
{
    public static class TextBoxWatermarkExtensionMethod
    {
        /// <summary>
        /// Base value of the edit control message range.
        /// </summary>
        private const uint ECM_FIRST = 0x1500;     // Edit control messages

        private const uint EM_SETCUEBANNER = ECM_FIRST + 1;      // Set the cue banner with the lParm = LPCWSTR

        /// <summary>
        /// Use this extension method to set the watermark for a textbox.
        /// </summary>
        public static void SetWatermark(this TextBox textBox, string watermarkText)
        {
            // Uses Handle, which forces the control's window to be created. Wparam 0 hides the cue
            // text once the box has focus.
            SafeNativeMethods.SendMessage(textBox.Handle, EM_SETCUEBANNER, 0, watermarkText);
        }
    }
}
