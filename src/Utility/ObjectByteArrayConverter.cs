/*
 * Copies a struct's marshaled bytes into a caller's array through a temporary unmanaged buffer,
 * which is freed even if either step throws.
 */
using System;
using System.Runtime.InteropServices;

namespace ServerCheck.Utility
{
    public static class ObjectByteArrayConverter
    {
        // Marshals a struct into the array at the offset.
        public static void ObjectToByteArray(object obj, ref byte[] array, int offset = 0)
        {
            int size = Marshal.SizeOf(obj);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, ptr, false);
                // The array must have size bytes free from offset onward, or Copy throws.
                Marshal.Copy(ptr, array, offset, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
