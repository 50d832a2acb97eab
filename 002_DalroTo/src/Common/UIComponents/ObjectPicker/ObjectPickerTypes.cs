//
// Title:       ObjectPickerTypes.cs
//
// Description: The interop structures of the directory object picker and the query dialog,
//              laid out as the Windows SDK declares them.
//
// Project:     EVTANEX
//
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.UIComponents.ObjectPicker {
    /// <summary>
    /// Defines the structures passed to and returned from the picker dialogs.
    /// </summary>
    public class ObjectPickerTypes {
        /// <summary>
        /// Uplevel filters apply to Active Directory scopes; flBothModes holds the object types
        /// wanted whether the domain runs in mixed or native mode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DSOP_UPLEVEL_FILTER_FLAGS {
            public uint flBothModes;
            public uint flMixedModeOnly;
            public uint flNativeModeOnly;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DSOP_FILTER_FLAGS {
            public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
            /// <summary>
            /// Filter flags for downlevel scopes, which are domains and computers without Active
            /// Directory.
            /// </summary>
            public uint flDownlevel;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DSOP_SCOPE_INIT_INFO {
            /// <summary>
            /// The caller sets this to the marshaled size of the structure before the call, as with
            /// every cbSize and cbStruct field here.
            /// </summary>
            public uint cbSize;
            public uint flType;
            public uint flScope;
            public DSOP_FILTER_FLAGS FilterFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzDcName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzADsPath;
            /// <summary>
            /// The dialog writes back the result of initializing this scope.
            /// </summary>
            public uint hr;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DSOP_INIT_INFO {
            public uint cbSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzTargetComputer;
            public uint cDsScopeInfos;
            /// <summary>
            /// Pointer to cDsScopeInfos consecutive DSOP_SCOPE_INIT_INFO entries, which the caller
            /// marshals into unmanaged memory and keeps alive during the call.
            /// </summary>
            public IntPtr aDsScopeInfos;
            public uint flOptions;
            public uint cAttributesToFetch;
            /// <summary>
            /// Pointer to an array of cAttributesToFetch string pointers; each DS_SELECTION then
            /// carries one fetched value per name.
            /// </summary>
            public IntPtr apwzAttributeNames;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DS_SELECTION {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzADsPath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzClass;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzUPN;
            /// <summary>
            /// Points to one VARIANT per attribute requested in DSOP_INIT_INFO, in the same order.
            /// </summary>
            public IntPtr pvarFetchedAttributes;
            public uint flScopeType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DSOBJECT {
            public uint dwFlags;
            public uint dwProviderFlags;
            /// <summary>
            /// Byte offsets from the start of the DSOBJECTNAMES block to the object's name and
            /// class strings.
            /// </summary>
            public uint offsetName;
            public uint offsetClass;
        }

        /// <summary>
        /// The header of the query dialog's result, followed by one DSOBJECT per chosen object;
        /// at most 500 of them are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DSOBJECTNAMES {
            public Guid clsidNamespace;
            public uint cItems;
            /// <summary>
            /// Marshaling always copies 500 entries; only the first cItems of them describe chosen
            /// objects.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500)]
            public DSOBJECT[] aObjects;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OPENQUERYWINDOW {
            public uint cbStruct;
            public ObjectPickerFlags.OQWF_FLAGS dwFlags;
            public Guid clsidHandler;
            /// <summary>
            /// For the directory query handler this points to a DSQUERYINITPARAMS.
            /// </summary>
            public IntPtr pHandlerParameters;
            public Guid clsidDefaultForm;
            public IntPtr pPersistQuery;
            public IntPtr pFormParameters;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DSQUERYINITPARAMS {
            public uint cbStruct;
            public ObjectPickerFlags.DSQPF_FLAGS dwFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDefaultScope;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDefaultSaveLocation;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pUserName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pPassword;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pServer;
        }
    }
}
