/*
 * Mirrors a native browse-dialog structure field for field. Sequential layout keeps declaration
 * order, and CharSet.Unicode marshals each string field as a pointer to UTF-16 text, so reordering
 * or retyping a field changes what the native side reads.
 */
using System.Runtime.InteropServices;

namespace DalroTo.Common.DirectoryServices
{
	// Type is defined in <dsclient.h>
	// Contains DSBrowseInfo interop structures.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DSBrowseInfo
    {
        public int structSize;
        public System.IntPtr dlgOwner;
        public string dlgCaption;
        public string treeViewTitle;
        public System.IntPtr rootPath;
        public string path;
        public int pathSize;
        public int flags;
        public System.IntPtr callback;
        public System.IntPtr lParam;
        public int returnFormat;
        public string userName;
        public string password;
        public string objectClass;
        public int objectClassSize;
    }
}
