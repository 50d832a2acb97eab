/*
 * Declares the managed layout of one scope entry for the directory object picker, together with
 * its nested filter struct and the bit values for its fields. Sequential layout keeps fields in
 * declaration order, and the filter struct is embedded inline, so reordering or retyping any field
 * changes the memory image the native side reads. The enums supply bits that callers combine with
 * OR into the flag fields.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.DirectoryServices
{
	// Contains enum and flag types used in DSOP_SCOPE_INIT_INFO
	// Contains DSOP_SCOPE_INIT_INFO interop structures.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	[Serializable]
	public struct DSOPScopeInitInfo
	{
        /// <summary>
        /// flType takes DSOPScopeTypes bits and flScope takes DSOPScopeFlags bits, each cast to
        /// uint because these fields are plain UInt32.
        /// </summary>
        public UInt32 cbSize;
        public UInt32 flType;
        public UInt32 flScope;
        /// <summary>
        /// Embedded by value, so the four filter fields sit inline between flScope and pwzDcName
        /// rather than behind a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public DSOPFilterFlags FilterFlags;
        /// <summary>
        /// The explicit LPWStr makes both strings marshal as UTF-16 pointers regardless of
        /// CharSet.Auto.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzDcName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzADsPath;
        public UInt32 hr;
	}

    /// <summary>
    /// The three uplevel filters (both modes, mixed mode only, native mode only) and flDownlevel
    /// are 4 bytes each, so the struct is 16 bytes wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DSOPFilterFlags
    {
        /// <summary>
        /// Typed as a non-Flags enum, so a combination such as USERS | COMPUTERS is stored as the
        /// unnamed value 0x802.
        /// </summary>
        public DSOPUplevelFilter Uplevel;
        public DSOPUplevelFilter UplevelMixedModeOnly;
        public DSOPUplevelFilter UplevelNativeModeOnly;
        /// <summary>
        /// Plain UInt32, so DSOPDownlevelFlags values need a cast; for example, USERS |
        /// LOCAL_GROUPS gives 0x80000003.
        /// </summary>
        public UInt32 flDownlevel;
    }

	// DSOP_SCOPE_INIT_INFO flags for flScope
	[Flags]
	public enum DSOPScopeFlags : uint
	{
		DSOP_SCOPE_FLAG_STARTING_SCOPE = 0x00000001,
		DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT = 0x00000002,
		DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP = 0x00000004,
		DSOP_SCOPE_FLAG_WANT_PROVIDER_GC = 0x00000008,
		DSOP_SCOPE_FLAG_WANT_SID_PATH = 0x00000010,
		DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH = 0x00000020,
		DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS = 0x00000040,
		DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS = 0x00000080,
		DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS = 0x00000100,
		DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS = 0x00000200,
	}

	// DSOP_SCOPE_INIT_INFO flags for flType
	[Flags]
	public enum DSOPScopeTypes : uint
	{
		/// <summary>
		/// Each type is a single bit, so one entry can cover several; TARGET_COMPUTER | WORKGROUP
		/// is 0x81.
		/// </summary>
		DSOP_SCOPE_TYPE_TARGET_COMPUTER			= 0x00000001,
		DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN	= 0x00000002,
		DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x00000004,
		DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN		= 0x00000008,
		DSOP_SCOPE_TYPE_GLOBAL_CATALOG			= 0x00000010,
		DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x00000020,
		DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040,
		DSOP_SCOPE_TYPE_WORKGROUP				= 0x00000080,
		DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x00000100,
		DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200
	}

	// DSOP_SCOPE_INIT_INFO.FilterFlags.Uplevel types
	public enum DSOPUplevelFilter
	{
		DSOP_FILTER_INCLUDE_ADVANCED_VIEW    = 0x00000001,
		DSOP_FILTER_USERS                    = 0x00000002,
		DSOP_FILTER_BUILTIN_GROUPS           = 0x00000004,
		DSOP_FILTER_WELL_KNOWN_PRINCIPALS    = 0x00000008,
		DSOP_FILTER_UNIVERSAL_GROUPS_DL      = 0x00000010,
		DSOP_FILTER_UNIVERSAL_GROUPS_SE      = 0x00000020,
		DSOP_FILTER_GLOBAL_GROUPS_DL         = 0x00000040,
		DSOP_FILTER_GLOBAL_GROUPS_SE         = 0x00000080,
		DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL   = 0x00000100,
		DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE   = 0x00000200,
		DSOP_FILTER_CONTACTS                 = 0x00000400,
		DSOP_FILTER_COMPUTERS                = 0x00000800
	}

	// DSOP_SCOPE_INIT_INFO.FilterFlags.Downlevel types
	public enum DSOPDownlevelFlags : uint
	{
		/// <summary>
		/// Every member carries the 0x80000000 bit besides its own bit, so ORing members keeps it;
		/// the uint base lets these values exceed int.MaxValue.
		/// </summary>
		DSOP_DOWNLEVEL_FILTER_USERS					= 0x80000001,
		DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS			= 0x80000002,
		DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS			= 0x80000004,
		DSOP_DOWNLEVEL_FILTER_COMPUTERS				= 0x80000008,
		DSOP_DOWNLEVEL_FILTER_WORLD					= 0x80000010,
		DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER	= 0x80000020,
		DSOP_DOWNLEVEL_FILTER_ANONYMOUS				= 0x80000040,
		DSOP_DOWNLEVEL_FILTER_BATCH					= 0x80000080,
		DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER			= 0x80000100,
		DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP			= 0x80000200,
		DSOP_DOWNLEVEL_FILTER_DIALUP				= 0x80000400,
		DSOP_DOWNLEVEL_FILTER_INTERACTIVE			= 0x80000800,
		DSOP_DOWNLEVEL_FILTER_NETWORK				= 0x80001000,
		DSOP_DOWNLEVEL_FILTER_SERVICE				= 0x80002000,
		DSOP_DOWNLEVEL_FILTER_SYSTEM				= 0x80004000,
		DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = 0x80008000,
		DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER		= 0x80010000,
		DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS	= 0x80020000,
		DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE			= 0x80040000,
		DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE		= 0x80080000,
		DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON			= 0x80100000,
	}
}
