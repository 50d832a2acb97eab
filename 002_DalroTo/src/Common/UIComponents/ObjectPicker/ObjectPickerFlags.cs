//
// Title:       ObjectPickerTypes.cs
//
// Description: Delivers flag types used to init and invoke the object picker dialog.
//              Object Picker uses an existing directory service object picker dialog, rather than
//              creating its own.
//
// Project:     EVTANEX
//
using System;

namespace DalroTo.Common.UIComponents.ObjectPicker {
    /// <summary>
    /// Defines flag enumerations.
    /// </summary>
    public class ObjectPickerFlags {
        /// <summary>
        /// Flags to use with the Downlevel filter.
        /// Determines the type of object to be included by the filter. Specify one or more of these values.
        /// For detailed information about using filters see the related documentation topics.
        /// Available flags are:
        ///
        ///  DSOP_DOWNLEVEL_FILTER_USERS                (0x80000001)
        ///  DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS         (0x80000002)
        ///  DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS        (0x80000004)
        ///  DSOP_DOWNLEVEL_FILTER_COMPUTERS            (0x80000008)
        ///  DSOP_DOWNLEVEL_FILTER_WORLD                (0x80000010)
        ///  DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER   (0x80000020)
        ///  DSOP_DOWNLEVEL_FILTER_ANONYMOUS            (0x80000040)
        ///  DSOP_DOWNLEVEL_FILTER_BATCH                (0x80000080)
        ///  DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER        (0x80000100)
        ///  DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP        (0x80000200)
        ///  DSOP_DOWNLEVEL_FILTER_DIALUP               (0x80000400)
        ///  DSOP_DOWNLEVEL_FILTER_INTERACTIVE          (0x80000800)
        ///  DSOP_DOWNLEVEL_FILTER_NETWORK              (0x80001000)
        ///  DSOP_DOWNLEVEL_FILTER_SERVICE              (0x80002000)
        ///  DSOP_DOWNLEVEL_FILTER_SYSTEM               (0x80004000)
        ///  DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS (0x80008000)
        ///  DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER      (0x80010000)
        ///  DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS   (0x80020000)
        ///  DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE        (0x80040000)
        ///  DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE      (0x80080000)
        ///  DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON         (0x80100000)
        /// </summary>
        public enum DSOP_DOWNLEVEL_FLAGS : uint {                
            /// <summary>
            /// Every downlevel flag carries the high bit 0x80000000 plus one distinct low bit.
            /// Combining flags with OR keeps the high bit set, for example USERS | LOCAL_GROUPS =
            /// 0x80000003. The values are passed unchanged to the native dialog, so they must stay
            /// exactly as they are.
            /// </summary>
            DSOP_DOWNLEVEL_FILTER_USERS                     = 0x80000001,
            DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS              = 0x80000002,
            DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS             = 0x80000004,
            DSOP_DOWNLEVEL_FILTER_COMPUTERS                 = 0x80000008,
            DSOP_DOWNLEVEL_FILTER_WORLD                     = 0x80000010,
            DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER        = 0x80000020,
            DSOP_DOWNLEVEL_FILTER_ANONYMOUS                 = 0x80000040,
            DSOP_DOWNLEVEL_FILTER_BATCH                     = 0x80000080,
            DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER             = 0x80000100,
            DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP             = 0x80000200,
            DSOP_DOWNLEVEL_FILTER_DIALUP                    = 0x80000400,
            DSOP_DOWNLEVEL_FILTER_INTERACTIVE               = 0x80000800,
            DSOP_DOWNLEVEL_FILTER_NETWORK                   = 0x80001000,
            DSOP_DOWNLEVEL_FILTER_SERVICE                   = 0x80002000,
            DSOP_DOWNLEVEL_FILTER_SYSTEM                    = 0x80004000,
            DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS    = 0x80008000,
            DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER           = 0x80010000,
            DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS        = 0x80020000,
            DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE             = 0x80040000,
            DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE           = 0x80080000,
            DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON              = 0x80100000,
        }

        /// <summary>
        /// Flags to use with the Uplevel filter.
        /// Determines the type of object to be included by the filter. Specify one or more of these values.
        /// For detailed information about using filters see the related documentation topics. Available flags are:
        ///
        ///  DSOP_FILTER_INCLUDE_ADVANCED_VIEW      (0x00000001)
        ///  DSOP_FILTER_USERS                      (0x00000002)
        ///  DSOP_FILTER_BUILTIN_GROUPS             (0x00000004)
        ///  DSOP_FILTER_WELL_KNOWN_PRINCIPALS      (0x00000008)
        ///  DSOP_FILTER_UNIVERSAL_GROUPS_DL        (0x00000010)
        ///  DSOP_FILTER_UNIVERSAL_GROUPS_SE        (0x00000020)
        ///  DSOP_FILTER_GLOBAL_GROUPS_DL           (0x00000040)
        ///  DSOP_FILTER_GLOBAL_GROUPS_SE           (0x00000080)
        ///  DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL     (0x00000100)
        ///  DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE     (0x00000200)
        ///  DSOP_FILTER_CONTACTS                   (0x00000400)
        ///  DSOP_FILTER_COMPUTERS                  (0x00000800)
        /// </summary>
        public enum DSOP_FILTER_FLAGS_FLAGS : uint {
            /// <summary>
            /// Each value is a single bit so the flags can be combined with OR into flBothModes.
            /// For example, INCLUDE_ADVANCED_VIEW | USERS = 0x00000003.
            /// </summary>
            DSOP_FILTER_INCLUDE_ADVANCED_VIEW       = 0x00000001,
            DSOP_FILTER_USERS                       = 0x00000002,
            DSOP_FILTER_BUILTIN_GROUPS              = 0x00000004,
            DSOP_FILTER_WELL_KNOWN_PRINCIPALS       = 0x00000008,
            DSOP_FILTER_UNIVERSAL_GROUPS_DL         = 0x00000010,
            DSOP_FILTER_UNIVERSAL_GROUPS_SE         = 0x00000020,
            DSOP_FILTER_GLOBAL_GROUPS_DL            = 0x00000040,
            DSOP_FILTER_GLOBAL_GROUPS_SE            = 0x00000080,
            DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL      = 0x00000100,
            DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE      = 0x00000200,
            DSOP_FILTER_CONTACTS                    = 0x00000400,
            DSOP_FILTER_COMPUTERS                   = 0x00000800
        }

        /// <summary>
        /// Used by IDsObjectPicker::Initialize to initialize the IDsObjectPicker object.
        /// Specifies flags to use when IDsObjectPicker::Initialize initializes a call.
        /// Available flags are:
        ///
        ///  DSOP_FLAG_MULTISELECT                      (0x00000001)
        ///  DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK    (0x00000002)
        /// </summary>
        public enum DSOP_INIT_INFO_FLAGS : uint {
            /// <summary>
            /// Leaving MULTISELECT out is what gives single selection. No separate single-select
            /// flag exists.
            /// </summary>
            DSOP_FLAG_MULTISELECT                   = 0x00000001,
            DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002
        }

        /// <summary>
        /// Specifies additional information that affects handling of scope.
        /// 
        /// Specify flags in conjunction with the flags defined by the DSOP_SCOPE_TYPE_FLAGS enumeration in the
        /// DSOP_SCOPE_INIT_INFO structure.
        /// 
        ///  DSOP_SCOPE_FLAG_STARTING_SCOPE                         (0x0001)
        ///  DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT                    (0x0002)
        ///  DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP                     (0x0004)
        ///  DSOP_SCOPE_FLAG_WANT_PROVIDER_GC                       (0x0008)
        ///  DSOP_SCOPE_FLAG_WANT_SID_PATH                          (0x0010)
        ///  DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH            (0x0020)
        ///  DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS                   (0x0040)
        ///  DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS                  (0x0080)
        ///  DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS               (0x0100)
        ///  DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS                (0x0200)
        /// </summary>
        public enum DSOP_SCOPE_INIT_INFO_FLAGS : uint {
            /// <summary>
            /// These values go into flScope and are combined with OR. For example,
            /// DEFAULT_FILTER_USERS | WANT_PROVIDER_WINNT = 0x0042.
            /// </summary>
            DSOP_SCOPE_FLAG_STARTING_SCOPE                      = 0x0001,
            DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT                 = 0x0002,
            DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP                  = 0x0004,
            DSOP_SCOPE_FLAG_WANT_PROVIDER_GC                    = 0x0008,
            DSOP_SCOPE_FLAG_WANT_SID_PATH                       = 0x0010,
            DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH         = 0x0020,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS                = 0x0040,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS               = 0x0080,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS            = 0x0100,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS             = 0x0200
        }

        /// <summary>
        /// Specifies the types of objects that belong to a scope.
        /// 
        ///  DSOP_SCOPE_TYPE_TARGET_COMPUTER                        (0x00000001)
        ///  DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN                  (0x00000002)
        ///  DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN                (0x00000004)
        ///  DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN                      (0x00000008)
        ///  DSOP_SCOPE_TYPE_GLOBAL_CATALOG                         (0x00000010)
        ///  DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN                (0x00000020)
        ///  DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN              (0x00000040)
        ///  DSOP_SCOPE_TYPE_WORKGROUP                              (0x00000080)
        ///  DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE             (0x00000100)
        ///  DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE           (0x00000200)
        /// </summary>
        public enum DSOP_SCOPE_TYPE_FLAGS : uint {
            /// <summary>
            /// These values go into flType. Each bit adds one kind of location that the dialog can
            /// browse.
            /// </summary>
            DSOP_SCOPE_TYPE_TARGET_COMPUTER                     = 0x00000001,
            DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN               = 0x00000002,
            DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN             = 0x00000004,
            DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN                   = 0x00000008,
            DSOP_SCOPE_TYPE_GLOBAL_CATALOG                      = 0x00000010,
            DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN             = 0x00000020,
            DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN           = 0x00000040,
            DSOP_SCOPE_TYPE_WORKGROUP                           = 0x00000080,
            DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE          = 0x00000100,
            DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE        = 0x00000200,
        }

        /// <summary>
        /// Flags used to control the appearance and invocation behavior of the query window.
        /// </summary>
        public enum OQWF_FLAGS : int {
            /// <summary>
            /// These are one-bit flags. Bit 0x100 is not defined in this set.
            /// </summary>
            OQWF_OKCANCEL               = 0x00000001,
            OQWF_DEFAULTFORM            = 0x00000002,
            OQWF_SINGLESELECT           = 0x00000004,
            OQWF_LOADQUERY              = 0x00000008,
            OQWF_REMOVESCOPES           = 0x00000010,
            OQWF_REMOVEFORMS            = 0x00000020,
            OQWF_ISSUEONOPEN            = 0x00000040,
            OQWF_SHOWOPTIONAL           = 0x00000080,
            OQWF_SAVEQUERYONOK          = 0x00000200,
            OQWF_HIDEMENUS              = 0x00000400,
            OQWF_HIDESEARCHUI           = 0x00000800,
            /// <summary>
            /// unchecked is needed because 0x80000000 exceeds the range of int and becomes its
            /// negative sign bit.
            /// </summary>
            OQWF_PARAMISPROPERTYBAG     = unchecked((int)0x80000000),
        }

        /// <summary>
        /// These are one-bit flags combined with OR, declared as int like OQWF_FLAGS.
        /// </summary>
        public enum DSQPF_FLAGS : int {
            DSQPF_NOSAVE                = 0x00000001,
            DSQPF_SAVELOCATION          = 0x00000002,
            DSQPF_SHOWHIDDENOBJECTS     = 0x00000004,
            DSQPF_ENABLEADMINFEATURES   = 0x00000008,
            DSQPF_ENABLEADVANCEDFEATURES = 0x00000010,
            DSQPF_HASCREDENTIALS        = 0x00000020,
            DSQPF_NOCHOOSECOLUMNS       = 0x00000040,
        };
    }    
}
