//
// Title:       UserPicker.cs
//
// Description: Delivers an interface to show a directory picker to select one or more login accounts.
//              Object Picker uses an existing directory service object picker dialog, rather than
//              creating its own.
//
// Project:     EVTANEX
//
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.UIComponents.ObjectPicker {
    /// <summary>
    /// Builds one scope description in the constructor but hands it to the dialog only on the first
    /// show. The dialog is created lazily, so constructing a picker never touches COM.
    /// </summary>
    public class UserPicker : ObjectPicker
    {
        /// <summary>
        /// Indicates if the object picker dialog has already been initialized.
        /// </summary>
        protected bool isInitialized;

        /// <summary>
        /// Indicates if single selection mode is used.
        /// </summary>
        protected bool singleSelection;

        /// <summary>
        /// Scope information used to initialize the object picker dialog.
        /// </summary>
        protected ObjectPickerTypes.DSOP_SCOPE_INIT_INFO scopeInitInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="singleSelection">
        /// Indicates if single selection mode is used (true) or if multi selection mode is allowed
        /// </param>
        public UserPicker(bool singleSelection) {
            // Initialize member(s).
            isInitialized = false;

            // Stored because it picks the scope flags below and is passed to Init again as the
            // multi-select switch. The two must agree, or the dialog could allow several picks
            // while filtering for users only.
            this.singleSelection = singleSelection;

            // Check if single selection mode.
            if(singleSelection == true) {
                // Define type of objects to display for the user to select. 
                // Users may be defined locally on local machine and on other machines within same workgroup or users from domain may be selected.
                // In case the domain is an OU from the Active Directory or thats part of a workgroup we ONLY want specific local users.
                // Independent of that we specify the scope and by adding the DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS flag we only request users
                // to be filtered even if we can not filter for local OR domain users in the next step due to the missing DSOP_FILTER_FLAGS_FLAGS flags
                // we keep the filtering simple.
                scopeInitInfo.flType = (uint) (
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_TARGET_COMPUTER |                // Filters (adds) local machine and workgroup like (+ everything within the domain except the users)
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN |          // Filters Uplevel computer domain
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN |        // Filters Downlevel computer domain
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN |              // Filters Enterprise Domains
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_GLOBAL_CATALOG |                // Filters Global Catalog ? can/cant not be conceived
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN |        // Filters External Uplevel domains
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN |      // Filters External Downlevel domains
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_WORKGROUP |                      // Filters Workgroup
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE |     // Filters all uplevel users
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE);  // Filters all downlevel users

                // Define additional flags to specify additional information that affects handling of scope.
                // Specify flags in conjunction with the flags defined by the DSOP_SCOPE_TYPE_FLAGS enumeration.
                scopeInitInfo.flScope = (uint) (
                    ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS |     // Specifies the default filter for the scope is DSOP_FILTER_USERS.
                                                                                                            // If this flag is set in more than one DSOPSCOPEINFO structure, the first one is used.
                    ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT);     // Requests WinNT provider paths.

                // You can only filter users by object or not. As any custom group might include local users we can't filter for local users solely.
                scopeInitInfo.FilterFlags.Uplevel.flBothModes = (uint) (
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_INCLUDE_ADVANCED_VIEW |
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_USERS);

                // The happening for the computer is equal
                scopeInitInfo.FilterFlags.flDownlevel = (uint) (ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_USERS);

            // Multi selection        
            } else {
                // Define type of objects to display for the user to select. 
                // Users may be defined locally on local machine and on other machines within same workgroup
                // or users from domain may be selected.
                // In case the domain is an OU of the Active Directory or thats part of a workgroup we ONLY want specific local users.
                // Independent of that we specify the scope and by adding the DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS flag we only request users
                // to be filtered even if we can not filter for local OR domain users in the next step due to the missing DSOP_FILTER_FLAGS_FLAGS flags
                // we keep the filtering simple.
                scopeInitInfo.flType = (uint) (
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_TARGET_COMPUTER |                // Filters (adds) local machine and workgroup like (+ everything within the domain except the users)
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN |          // Filters Uplevel computer domain
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN |        // Filters Downlevel computer domain
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN |              // Filters Enterprise Domains
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_GLOBAL_CATALOG |                // Filters Global Catalog ? can/cant not be conceived
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN |        // Filters External Uplevel domains
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN |      // Filters External Downlevel domains
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_WORKGROUP |                      // Filters Workgroup
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE |     // Filters all uplevel users
                    ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE);  // Filters all downlevel users

                // Define additional flags to specify additional information that affects handling of scope.
                // Specify flags in conjunction with the flags defined by the DSOP_SCOPE_TYPE_FLAGS enumeration.
                scopeInitInfo.flScope = (uint) (
                    ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS |     // Specifies the default filter for the scope is DSOP_FILTER_USERS.
                                                                                                            // If this flag is set in more than one DSOPSCOPEINFO structure, the first one is used.
                    ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT |     // Requests WinNT provider paths.
                    ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS |   // Specifies the default filter for the scope includes the group filters.
                    ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP);      // Requests LDAP provider paths.

                // Define scopes upon which the filter is applied. Specify one or more of these values for both Uplevel and Downlevel objects.
                // Only the values contained in the DSOP_FILTER_FLAGS_FLAGS enumeration are valid scope values. This enumeration is defined
                // only when WINVER is 0x0500 or greater. flBothModes Specifies the scope filter, as a combination of filter flags.
                // The user can make a selection only if the type of object selected by the user matches the flag set here.
                scopeInitInfo.FilterFlags.Uplevel.flBothModes = (uint) (
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_INCLUDE_ADVANCED_VIEW |
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_USERS |
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_DL |
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_SE |
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL |
                    ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE);

                // Define scopes upon which the filter is applied, Downlevel side.
                // The interpretation of these flags is affected by the scope type flags specified in the scopeInitInfo structure for the scope.
                // The user can make a selection only if the type of object selected by the user matches the flag set here.
                scopeInitInfo.FilterFlags.flDownlevel = (uint) (
                    ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_USERS |
                    ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS |
                    ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS);
            }

            // Specify the size of the structure, in bytes.
            scopeInitInfo.cbSize = (uint) Marshal.SizeOf(typeof(ObjectPickerTypes.DSOP_SCOPE_INIT_INFO));

            // Define the scope used. If LDAP strings are specified, the name must not specify a specific object
            // and should only reference the domain. AD is retrieved over the LDAP system, so the object picker uses
            // the default domain of the computer if this member is NULL.
            scopeInitInfo.pwzADsPath = null;

            // Define the DC name to use for this scope. By setting this the object picker dialog is only able to
            // pick items from this domain. I.e. if the computer is in domain A and we specify here a computer AD from
            // domain B we can not select records from domain A.
            scopeInitInfo.pwzDcName = null;
            // hr is an output member the dialog writes per scope. Zero is written so the
            // marshalled copy starts without a stale status.
            scopeInitInfo.hr = 0;
        }

        /// <summary>
        /// Shows a user picker dialog using the object picker.
        /// </summary>
        /// <param name="parentWindow">Pointer (handle) to the parent window for showing the dialog.</param>
        /// <returns>
        /// List of the selected item names.
        /// If item selection was cancelled the function returns null!
        /// </returns>
        public string[] ShowUserPicker(IntPtr parentWindow) {
            // A null result covers cancel, an empty selection and an uninitialized dialog. Callers
            // cannot tell these cases apart.
            ADItem[] res = ShowUserPickerAD(parentWindow);
            if(res == null) {
                return null;
            }

            // Extract the names from the AD items.
            int index = 0;
            // Names keep the order of the returned items, so index i here matches index i from
            // ShowUserPickerAD.
            string[] names = new string[res.Length];
            foreach(ADItem item in res) {
                names[index] = item.Name;
                index++;
            }

            return names;
        }

        /// <summary>
        /// Shows a user picker dialog using the object picker.
        /// </summary>
        /// <param name="parentWindow">Pointer (handle) to the parent window for showing the dialog.</param>
        /// <returns>
        /// List of the AD items of selected elements.
        /// If item selection was cancelled the function returns null!
        /// </returns>
        public ADItem[] ShowUserPickerAD(IntPtr parentWindow) {
            // Initialize.
            if(isInitialized == false) {
                // Init runs only once per instance. Later edits to scopeInitInfo or
                // singleSelection are never sent to the dialog. If Init throws, isInitialized
                // stays false and the next call retries the whole initialization.
                Init(scopeInitInfo, singleSelection);
                isInitialized = true;
            }
            // Each call reuses the same dialog instance. Only the parent window may differ between
            // calls.
            return ShowPicker(parentWindow);
        }
    }
}
