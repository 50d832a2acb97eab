using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.Native
{
    /// <summary>
    /// P/Invoke declaration of the device capabilities query.
    /// </summary>
    public static class Gdi32
    {
        public const int LOGPIXELSY = 90;

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
