/*
 * Declares the share entry layout and the calls that add and remove a network share. NetShareAdd
 * takes its entry as a raw pointer, so a caller marshals a SHARE_INFO_502 into unmanaged memory it
 * owns, passes that buffer with the matching level and frees it after the call; NetShareDel needs
 * only the server and the share name.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.NativeMethods
{
    /// <summary>
    /// P/Invoke declarations of the network share functions.
    /// </summary>
    public static class Netapi32
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_502
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_netname;
            public uint shi502_type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_remark;
            public int shi502_permissions;
            public int shi502_max_uses;
            public int shi502_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_path;
            /// <summary>
            /// Password and security descriptor stay raw pointers; IntPtr.Zero passes none.
            /// </summary>
            public IntPtr shi502_passwd;
            public int shi502_reserved;
            public IntPtr shi502_security_descriptor;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetShareAdd(
            [MarshalAs(UnmanagedType.LPWStr)] string servername,
            int level,
            IntPtr buf,
            IntPtr parm_err);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetShareDel(
            [MarshalAs(UnmanagedType.LPWStr)] string servername,
            [MarshalAs(UnmanagedType.LPWStr)] string netname,
            int reserved);
    }
}
