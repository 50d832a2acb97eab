/*
 * Declares the lock and unlock calls for a global memory handle: a caller reads the block only
 * through the pointer GlobalLock returns and calls GlobalUnlock once per lock when done.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
    /// <summary>
    /// P/Invoke declarations of the global memory functions.
    /// </summary>
    public static class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalUnlock(IntPtr hMem);
    }
}
