/*
 * Presents an MMC property page that edits LDAP account settings and stores them in several HKLM
 * registry keys. The page wraps a PropPageADAMAccountControl built for the node's server.
 * OnInitialize loads the control's data and flags the node, and both OK and Apply go through
 * OnApply. When the page is dirty, OnApply runs the admin and registry check, then
 * SetRegistryValues writes the name, encrypted password and URL into each key that opens. Any
 * failure leaves a message in m_lastError, which OnApply shows and then clears; success triggers a
 * refresh of the node.
 */
using Microsoft.ManagementConsole;
using System;
using System.Text;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using System.DirectoryServices;
using Microsoft.ManagementConsole.Advanced;
using DalroTo.Common.Logging;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
    class PropPageADAMAccount : PropertyPage
    {
        #region members

        private DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("PropPageADAMAccount");
        private PropPageADAMAccountControl m_PropPageADAMAccountControl = null;
        /// <summary>
        /// Holds the failure text built by SetRegistryValues; an empty value means success, and
        /// OnApply clears it after showing it.
        /// </summary>
        private string m_lastError = string.Empty;
        /// <summary>
        /// The node that owns this page; it is flagged on initialize and refreshed after a
        /// successful apply.
        /// </summary>
        private PPViewNode m_PPViewNode = null;

        #endregion

        #region constructor
        public PropPageADAMAccount(string TabName, PPViewNode node)
        {

            this.Title = TabName;
            this.m_PPViewNode = node;
            this.m_PropPageADAMAccountControl = new PropPageADAMAccountControl(this, node.Server);
            this.Control = this.m_PropPageADAMAccountControl;
        }

        #endregion

        #region overrides

        protected override void OnInitialize()
        {
            this.m_PropPageADAMAccountControl.SetData();
            // Records on the node that this page has loaded its data.
            this.m_PPViewNode.InitPropPageAdamAccount = true;
        }

        protected override bool OnOK()
        {
            // OK saves the same way Apply does, so a failed save returns false and keeps the sheet
            // open.
            return OnApply();
        }

        protected override bool OnApply()
        {
            // A page the user hasn't changed writes nothing and returns true.
            if (this.Dirty == true)
            {
                PPMainControl.CheckIfAdminAndRegistry();

                if (!SetRegistryValues())
                {
                    MessageBoxParameters mb = new MessageBoxParameters();
                    mb.Caption = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGEBOX_HeaderText");
                    mb.Text = string.Empty;
                    mb.Buttons = MessageBoxButtons.OK;

                    mb.Text = m_lastError;
                    ParentSheet.ShowDialog(mb);
                    m_lastError = string.Empty;
                    // Returning false keeps the sheet open so the user can correct the values.
                    return false;
                }
                else
                {
                    // The node is refreshed only when SetRegistryValues reported no error.
                    this.m_PPViewNode.StartRefresh();
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Writes the control's LDAP values into four keys under HKLM and returns true only if
        /// m_lastError is still empty at the end. A key that can't be opened does not stop the
        /// writes to the others, so a false result can follow partial writes.
        /// </summary>
        private bool SetRegistryValues()
        {
            logger.Info("EVTANEX SetRegistryValues: Write new RegistrySettings ADAMAccount for Filter");

            try
            {
                // Each key is opened writable; a missing key gives null rather than an exception,
                // and the branches below check for it.
                RegistryKey regTpMSISAPIExtension = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMSISAPIExtension", true);
                RegistryKey regTpMSMonitor = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMSMon", true);
                RegistryKey regTpMMC = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX", true);
                RegistryKey regTpMExt = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMExt", true);
                m_lastError = string.Empty;

                // The name format is checked before any key is written; returning here leaves all
                // keys unchanged.
                if (this.m_PropPageADAMAccountControl.CheckNameFormat() == false)
                {
                    logger.Error("EVTANEX SetRegistryValues: " + this.m_PropPageADAMAccountControl.LdapName + " incorrect Usernameformat.");
                    m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_IncorrectUserNameFormat");
                    return false;
                }

                if (regTpMSISAPIExtension != null)
                {
                    regTpMSISAPIExtension.SetValue("LdapUser", this.m_PropPageADAMAccountControl.LdapName);
                    // A null password leaves the stored LdapPwd untouched, while user and URL are
                    // always written; the password is stored only in encrypted form.
                    if (this.m_PropPageADAMAccountControl.LdapPwd != null)
                    {
                        regTpMSISAPIExtension.SetValue("LdapPwd", Encryption.Encrypt(this.m_PropPageADAMAccountControl.LdapPwd));
                    }
                    regTpMSISAPIExtension.SetValue("LdapUrl", this.m_PropPageADAMAccountControl.LdapUrl);
                }
                else
                {
                    m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_ReadFilterSettings");
                }

                if (regTpMSMonitor != null)
                {
                    logger.Info("EVTANEX SetRegistryValues: Write new RegistrySettings ADAMAccount for Monitor");
                    regTpMSMonitor.SetValue("LdapUser", this.m_PropPageADAMAccountControl.LdapName);
                    if (this.m_PropPageADAMAccountControl.LdapPwd != null)
                    {
                        regTpMSMonitor.SetValue("LdapPwd", Encryption.Encrypt(this.m_PropPageADAMAccountControl.LdapPwd));
                    }
                    regTpMSMonitor.SetValue("LdapUrl", this.m_PropPageADAMAccountControl.LdapUrl);
                }
                else
                {
                    // This message is appended to any earlier one, while a missing key further
                    // down assigns its own message and replaces whatever was collected before.
                    m_lastError += DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_ReadMonitorSettings");
                }

                if (regTpMMC != null)
                {
                    regTpMMC.SetValue("LdapUser", this.m_PropPageADAMAccountControl.LdapName);
                    if (this.m_PropPageADAMAccountControl.LdapPwd != null)
                    {
                        regTpMMC.SetValue("LdapPwd", Encryption.Encrypt(this.m_PropPageADAMAccountControl.LdapPwd));
                    }
                    regTpMMC.SetValue("LdapUrl", this.m_PropPageADAMAccountControl.LdapUrl);
                }
                else
                {
                    m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_ReadFilterSettings");
                }

                if (regTpMExt != null)
                {
                    // This key receives only the URL, not the user or password.
                    regTpMExt.SetValue("LdapUrl", this.m_PropPageADAMAccountControl.LdapUrl);
                }
                else
                {
                    m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_ReadFilterSettings");
                }
            }
            catch (Exception ex)
            {
                // An exception, such as one denying write access, ends the writes at that point
                // and its message becomes the failure text.
                logger.Error("EVTANEX SetRegistryValues: " + ex.ToString());
                m_lastError = ex.Message;
            }
            if (string.IsNullOrEmpty(m_lastError))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
