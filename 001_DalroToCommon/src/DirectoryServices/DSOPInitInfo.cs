using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.DirectoryServices
{
	// Contains enum and flag types used in DSOP_INIT_INFO
	// Contains DSOP_INIT_INFO interop structures.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct DSOPInitInfo
	{
		/// <summary>
		/// Set to the marshalled size of this struct before passing it, so the native side can tell
		/// which layout it was given.
		/// </summary>
		public UInt32 cbSize;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwzTargetComputer;
        public UInt32 cDsScopeInfos;
        /// <summary>
        /// Points to unmanaged memory holding cDsScopeInfos consecutive DSOPScopeInitInfo structs;
        /// the caller owns and frees that block.
        /// </summary>
        public IntPtr aDsScopeInfos;
        public UInt32 flOptions;
        public UInt32 cAttributesToFetch;
        /// <summary>
        /// Points to an array of cAttributesToFetch wide-string pointers; leave zero and null when
        /// no attributes are requested.
        /// </summary>
        public IntPtr apwzAttributeNames;
	}

	// DSOP_INIT_INFO flags for flOptions
	[Flags]
	public enum DSOPInitInfoFlags : uint
	{
		DSOP_FLAG_MULTISELECT = 0x00000001,
		DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002
	}
}
