using System.Runtime.InteropServices;

namespace DalroTo.Common.NativeMethods
{
    /// <summary>
    /// P/Invoke declaration of the group policy refresh.
    /// </summary>
    public static class Userenv
    {
        [DllImport("userenv.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RefreshPolicyEx([MarshalAs(UnmanagedType.Bool)] bool bMachine, int dwOptions);
    }
}
