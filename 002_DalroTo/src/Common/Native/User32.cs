using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
    /// <summary>
    /// P/Invoke declarations of the window device context functions.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    }
}
