/*
 * Configures and shows the directory object picker for choosing computers. The constructor builds
 * one DSOP_SCOPE_INIT_INFO from fixed scope-type, scope and filter flags, and widens it with group
 * filters and the LDAP provider flag when multiple selection is allowed. ShowComputerPickerAD
 * passes that structure and the selection mode to the inherited Init on first use only, then calls
 * ShowPicker. ShowComputerPicker reduces that result to an array of names.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.UIComponents.ObjectPicker
{
    public class ComputerPicker : ObjectPicker
    {
        /// <summary>
        /// Set after the first Init call, so later shows reuse that setup and changes to
        /// scopeInitInfo after the first show never reach Init.
        /// </summary>
        protected bool isInitialized;
        protected bool singleSelection;
        protected ObjectPickerTypes.DSOP_SCOPE_INIT_INFO scopeInitInfo;

        public ComputerPicker(bool singleSelection)
        {
            this.isInitialized = false;
            this.singleSelection = singleSelection;

            // Joined, enterprise, external, workgroup and user-entered scopes plus the global
            // catalog, so the search is not limited to one domain.
            ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS targetedType = ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_GLOBAL_CATALOG | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_WORKGROUP | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE | ObjectPickerFlags.DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE;
            // Marks this entry as the starting scope, with computers as the default filter.
            ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS scope = ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_STARTING_SCOPE | ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS;
            ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS filterFlags = ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_COMPUTERS;
            ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS downLevelType = ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_COMPUTERS;

            this.scopeInitInfo.flType = (uint)targetedType;
            this.scopeInitInfo.flScope = (uint)scope;
            this.scopeInitInfo.FilterFlags.Uplevel.flBothModes = (uint)filterFlags;
            this.scopeInitInfo.FilterFlags.flDownlevel = (uint)downLevelType;
            // Multiple selection ORs extra bits onto the computer filters set above, so
            // flBothModes becomes DSOP_FILTER_COMPUTERS plus the four group filter bits and the
            // downlevel filter also admits local and global groups.
            if (singleSelection == false)
            {
                scope = ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP | ObjectPickerFlags.DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS;
                filterFlags = ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_DL | ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_SE | ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL | ObjectPickerFlags.DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE;
                downLevelType = ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS | ObjectPickerFlags.DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS;
                this.scopeInitInfo.flScope |= (uint)scope;
                this.scopeInitInfo.FilterFlags.Uplevel.flBothModes |= (uint)filterFlags;
                this.scopeInitInfo.FilterFlags.flDownlevel |= (uint)downLevelType;
            }
            // cbSize comes from the marshalled size of the struct, matching the layout the native
            // picker receives.
            this.scopeInitInfo.cbSize = (uint)Marshal.SizeOf(typeof(ObjectPickerTypes.DSOP_SCOPE_INIT_INFO));
            // Null path and DC name leave the scope unbound to a specific directory path or domain
            // controller.
            this.scopeInitInfo.pwzADsPath = null;
            this.scopeInitInfo.pwzDcName = null;
            this.scopeInitInfo.hr = 0;
        }


        /// <summary>
        /// Allows to choose computers as ObjectPicker ( common dialog )
        /// </summary>
        /// <param name="parentWindow">Handle of the parent window</param>
        /// <returns>Domain\Server names which have been chosen.</returns>
        public string[] ShowComputerPicker(IntPtr parentWindow)
        {
            // Call to the main function to show the ObjectPicker
            ADItem[] refItems = ShowComputerPickerAD(parentWindow);
            // A null result is passed through as null rather than turned into an empty array.
            if (refItems == null)
            {
                return null;
            }
            // Initialize the resulting array of ADList list items
            int i = 0;
            // One name per item, in order, so the result has exactly refItems.Length entries.
            string[] arrResults = new string[refItems.Length];
            foreach (ADItem entry in refItems)
            {
                arrResults[i] = entry.Name;
                i++;
            }
            return arrResults;
        }

        public ADItem[] ShowComputerPickerAD(IntPtr parentWindow)
        {
            // If Init throws, isInitialized stays false and the next call retries it.
            if (isInitialized == false)
            {
                Init(this.scopeInitInfo, this.singleSelection);
                isInitialized = true;
            }

            // Call to the main function to show the ObjectPicker
            return ShowPicker(parentWindow);
        }
    }
}
