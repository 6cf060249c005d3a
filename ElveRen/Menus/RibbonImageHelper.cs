using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace ElveRen.Menus
{
    /// <summary>
    /// This is the class we are going to use to convert C# images to
    /// IPictureDisp at run time.
    /// </summary>
    public sealed class RibbonImageHelper : AxHost
    {
        /// <summary>
        /// A private constructor that is never called. It is only here to
        /// suppress the default constructor which would include the public
        /// modifier.
        /// </summary>
        private RibbonImageHelper() : base(null)
        {
            // no initialization to do.
        }

        /// <summary>
        /// This method is the actual invocation of the conversion process. This
        /// conversion process turns the System.Drawing.Image object
        /// into a stdole.IPictureDisp.
        /// </summary>
        /// <param name="image">The System.Drawing.Image instance to convert.</param>
        /// <returns>The IPictureDisp instance that was created as a result of this conversion.</returns>
        public static IPictureDisp Convert(Image image)
        {
            // GetIPictureDispFromPicture is a protected static member of AxHost, which is why this
            // class derives from AxHost.
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
