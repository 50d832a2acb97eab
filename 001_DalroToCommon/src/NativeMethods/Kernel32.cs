using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DalroTo.Common.NativeMethods
{
    /// <summary>
    /// P/Invoke declarations of the kernel functions the spooler helpers use.
    /// </summary>
    public static class Kernel32
    {
        private const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int FormatMessage(
            int dwFlags,
            IntPtr lpSource,
            int dwMessageId,
            int dwLanguageId,
            StringBuilder lpBuffer,
            int nSize,
            IntPtr arguments);

        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory", SetLastError = false)]
        public static extern void ZeroMemory(ref PRINTER_INFO_2 destination, int length);

        /// <summary>
        /// The system's text for a Win32 error code, or the code itself when there is none.
        /// </summary>
        public static string FormatMessage(int errorCode)
        {
            StringBuilder message = new StringBuilder(512);
            int length = FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS,
                IntPtr.Zero, errorCode, 0, message, message.Capacity, IntPtr.Zero);
            if (length == 0)
            {
                return string.Format("Error {0}", errorCode);
            }
            return message.ToString().Trim();
        }
    }
}
