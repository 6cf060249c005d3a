/*
 * Turns an IntPtr made from a GCHandle back into its target object, cast to T.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils
{
    public class PtrHolder
    {
        public static T IntPtrAsObject<T>(System.IntPtr intPtr)
        {
            GCHandle handle = (GCHandle)intPtr;
            return (T)handle.Target;
        }
    }
}
