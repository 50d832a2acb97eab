/*
 * Hosts the node's form view in the management console and adds a license usage action to it. On
 * initialize it sends the local computer name to both the scope node and the hosted control, and
 * registers itself as the node's child view. The action handler reads license counts over WMI and
 * reads the count of used accounts over LDAP, using connection settings from the registry. It then
 * shows both numbers in a dialog. On shutdown the control detaches its event handlers before
 * saving its panel state.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;
using Microsoft.ManagementConsole;
using DalroTo.Common.Localization;
using DalroTo.VelmeBex.EVTANEX.GUI;
using System.Security.Principal;
using System.Security.AccessControl;
using DalroTo.Common.Logging;
using Microsoft.Win32;
using System.Security;
using DalroTo.VelmeBex.EVTANEX.Properties;

namespace DalroTo.VelmeBex.EVTANEX
{
    /// <summary>
    /// Summary description for PPMainView.
    /// </summary>
    public class PPMainView : FormView
    {
        /// <summary>
        /// Writes under the "PrinterView" category, not under this class's name.
        /// </summary>
        private DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("PrinterView");

        /// <summary>
        /// License identifiers passed to WMIMethods.GetLicCount; the paired annual and user ids are
        /// compared by priority in OnAction.
        /// </summary>
        private static string USERLICS = "PPUS-0719";
        private static string ANUALLICS = "PLUS-1234";

        private static string CYRARIXUSERLICS = "THCU-0717";
        private static string CYRARIXANUALLICS = "TLCU-1234";

        private string m_Server;
        protected override void OnInitialize(AsyncStatus status)
        {
            // The node receives the raw computer name before the empty-to-null step below, so only
            // the view's own field is normalized.
            PPViewNode psNode = (PPViewNode)this.ScopeNode;

            m_Server = SystemInformation.ComputerName.ToString();
            psNode.Server = m_Server;
            if (String.IsNullOrEmpty(m_Server)) m_Server = null;

            base.OnInitialize(status);
            
            // This gives the node a back-reference to this view and enables the Refresh verb,
            // which routes to PPViewNode.OnRefresh.
            PPViewNode parentNode = (PPViewNode)ScopeNode;
            parentNode.ChildView = this;
            parentNode.EnabledStandardVerbs = StandardVerbs.Refresh;

            // The third argument becomes the item's ImageIndex, and OnAction switches on that
            // value, so 1 here must match case 1 there.
            Microsoft.ManagementConsole.Action aLicenseUsage = new Microsoft.ManagementConsole.Action(LocalizedResources.GetString("ACTION_LicenseUsage"), "", 1);
            this.ActionsPaneItems.Insert(0, aLicenseUsage);
            
            ((PPMainControl)base.Control).Server = m_Server;
        }

        public PPMainView()
        {
        }

        protected override void OnShutdown(SyncStatus status)
        {
            ((PPMainControl)base.Control).RemoveEventHandler(status);
            ((PPMainControl)base.Control).SaveCollPanelStatus();
            return;
        }

        #region Action

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // The action is recognized by its image index rather than by its display text, so the
            // localized name can change freely.
            int imageIndex = ((ActionsPaneExtendedItem)action).ImageIndex;
            switch (imageIndex)
            {

                case 1:
                    {
                        try
                        {
                            WMIMethods wmi = new WMIMethods(m_Server);
                            GUI.LicenseUsage licUsage = new GUI.LicenseUsage();

                            int licCount = 0;
                            
                            int cyrarixAnualCount = wmi.GetLicCount(CYRARIXANUALLICS);
                            int cyrarixUserCount = wmi.GetLicCount(CYRARIXUSERLICS);
                            int anualCount = wmi.GetLicCount(ANUALLICS);
                            int userCount = wmi.GetLicCount(USERLICS);
                            
                            // Priority is annual Cyrarix, annual, Cyrarix user, then user. For
                            // example, counts of 0, 50, 0 and 10 give 50. If every count is 0, a
                            // warning is shown and the dialog still opens with 0 available.
                            if (cyrarixAnualCount > 0) licCount = cyrarixAnualCount;
                            else if (anualCount > 0) licCount = anualCount;
                            else if (cyrarixUserCount > 0) licCount = cyrarixUserCount;
                            else if (userCount > 0) licCount = userCount;
                            else MessageBox.Show(LocalizedResources.GetString("FAIL_NoLicenseFound"), LocalizedResources.GetString("MESSAGEBOX_HeaderText"));

                            // A count of int.MaxValue is shown as the localized "unlimited" text
                            // instead of the number.
                            licUsage.ADAMAvail = licCount == int.MaxValue ? LocalizedResources.GetString("VALUE_UnlimitedUserLics") : licCount.ToString();

                            licUsage.ADAMUsed = GetCyrarixUserCount().ToString();
                            licUsage.ShowDialog();
                        }
                        catch (Exception)
                        {
                            // Any exception in the block above ends here with the same no-license
                            // message, including failures in WMI, the registry, LDAP or the
                            // dialog.
                            MessageBox.Show(LocalizedResources.GetString("FAIL_NoLicenseFound"), LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                        }
                    }
                    break;
                default:
                    break;
            }
            return;
        }
        /// <summary>
        /// Opens the EVTANEX key under HKLM, builds an LdapConnection from its LdapUrl, LdapUser
        /// and LdapPwd values plus the server name, and returns the connection's own user count.
        /// </summary>
        private int GetCyrarixUserCount()
        {
            RegistryKey reg = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX");
            LdapConnection ldap = new LdapConnection(reg.GetValue("LdapUrl").ToString(), reg.GetValue("LdapUser").ToString(), reg.GetValue("LdapPwd").ToString(), m_Server, null);
            return ldap.GetCyrarixUserCount();
        }

		#endregion
	}
}
