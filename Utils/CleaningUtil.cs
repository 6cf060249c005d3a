using System;
using System.Runtime.InteropServices;

namespace Utils
{
    /// <summary>
    /// Releases COM references; anything that is not a COM object is left alone, and a failed
    /// release is only logged.
    /// </summary>
    public static class CleaningUtil
    {
        public static void Clear(object comObject)
        {
            Clear(comObject, comObject == null ? "" : comObject.GetType().Name);
        }

        public static void Clear(object comObject, string name)
        {
            release(comObject, name, false);
        }

        /// <summary>
        /// Releases every reference the runtime holds, not just one.
        /// </summary>
        public static void ClearComObject(object comObject)
        {
            release(comObject, comObject == null ? "" : comObject.GetType().Name, true);
        }

        private static void release(object comObject, string name, bool final)
        {
            try
            {
                if (comObject != null && Marshal.IsComObject(comObject))
                {
                    if (final)
                    {
                        Marshal.FinalReleaseComObject(comObject);
                    }
                    else
                    {
                        Marshal.ReleaseComObject(comObject);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<object>("unable to release " + name, exception);
            }
        }
    }
}
