using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using DalroTo.Common.Logging;
using System.DirectoryServices;
using System.Security.Principal;
using DalroTo.Common.UIComponents.ObjectPicker;
using DalroTo.Common.Localization;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
    public partial class PropPageADAMAccountControl : UserControl
    {
        /// <summary>
        /// Defines logging
        /// </summary>
        private Logger logger = new Logger("PropPageADAMAccountControl");

        private Microsoft.ManagementConsole.PropertyPage m_ParentPropPage;
        //Name
        private String m_Name = string.Empty;
        //Password
        private String m_Pwd = string.Empty;
        //Url
        private String m_Url = string.Empty;
        //Server Name
        private string m_strServerName = string.Empty;

        /// <summary>
        /// Name
        /// </summary>
        public string LdapName
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Password
        /// </summary>
        public string LdapPwd
        {
            get
            {
                // Tag is -1 after construction, 0 after a stored password is loaded, and 1 once
                // the box text changes. Only 1 yields the text, so callers get null unless the
                // password was edited.
                if (this.TB_Password.Tag.ToString() == "1")
                {
                    return this.TB_Password.Text;
                }
                else
                {
                    return null;
                }
            }
            set { m_Pwd = value; }
        }

        /// <summary>
        /// Url
        /// </summary>
        public string LdapUrl
        {
            get { return m_Url; }
            set { m_Url = value; }
        }
        
        /// <summary>
        /// The server name is used only to prefix names entered without a domain part.
        /// </summary>
        public PropPageADAMAccountControl(Microsoft.ManagementConsole.PropertyPage parentPropertyPage, string server)
        {
            InitializeComponent();

            m_ParentPropPage = parentPropertyPage;

            //Flag to identify if Password in changed or not; 1-> Changed, 0, Not Changed
            TB_Password.Tag = -1;
            
            // Set Server Name
            m_strServerName = server;
        }

        /// <summary>
        /// Setting data in the controls
        /// </summary>
        public void SetData()
        {
            logger.Info("EVTANEX SetData: Read RegistrySettings for ADAMAccount from EVTANEX");
            // Read from LDAP settings
            Microsoft.Win32.RegistryKey taskMgrRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX");

            // Read from Registry
            if (taskMgrRegKey != null)
            {
                if (taskMgrRegKey.GetValue("LdapUser") != null)
                {
                    TB_Name.Text = taskMgrRegKey.GetValue("LdapUser").ToString();
                    m_Name = TB_Name.Text;
                }

                if (taskMgrRegKey.GetValue("LdapPwd") != null)
                {
                    TB_Password.Text = Encryption.Decrypt(taskMgrRegKey.GetValue("LdapPwd").ToString());
                    // Setting Text above raises TB_Password_TextChanged, which sets Tag to 1. This
                    // line must come after it, so a password loaded from the registry reads as
                    // unchanged and LdapPwd returns null.
                    TB_Password.Tag = 0;
                    
                }

                if (taskMgrRegKey.GetValue("LdapUrl") != null)
                {
                    TB_URL.Text = taskMgrRegKey.GetValue("LdapUrl").ToString();
                    m_Url = TB_URL.Text;
                }
                taskMgrRegKey.Close();
            }

            // Filling the text boxes raises their TextChanged handlers, which set Dirty. This
            // clears it after loading. The name check below can still set it again if it adds the
            // server prefix.
            m_ParentPropPage.Dirty = false;

            // Check the name format.
            if (CheckNameFormat())
                errorProvider1.SetError(TB_Name, string.Empty);
            else
                errorProvider1.SetError(TB_Name, LocalizedResources.GetString("FAIL_InvalidNameFormat"));
        }

        /// <summary>
        /// This method will check the format of the name entered
        /// and show in the errorprovider if name is in invalid format.
        /// </summary>
        /// <returns>true if correct format, otherwise false</returns>
        public bool CheckNameFormat()
        {      
            // Return false if name is empty.
            if (string.IsNullOrEmpty(TB_Name.Text))
                return false;
            else
            {
                //Means local user is choosen. Add server name to username..
                if (!(TB_Name.Text.Contains("@")) && !(TB_Name.Text.Contains("\\")))
                {
                    logger.Info("EVTANEX CheckNameFormat: Local user selected, add servername to username."); 
                    // A name with neither '@' nor '\' gets the server name in front. For example,
                    // server "SRV01" and "jdoe" give "SRV01\jdoe". The result contains '\', so a
                    // second call leaves it as is.
                    string strText = m_strServerName + "\\" + TB_Name.Text;
                    // Assigning Text raises TB_Name_TextChanged. That marks the page dirty and
                    // updates LdapName.
                    TB_Name.Text = strText;
                    return true;
                }
                else if (TB_Name.Text.IndexOf('@') == (TB_Name.Text.Length - 1))
                    return false;
                else if (TB_Name.Text.IndexOf('\\') == (TB_Name.Text.Length - 1))
                    return false;
                else
                    return true;
            }
        }	

        /// <summary>
        /// Open up UPN browser dialog.(Modification for SAMACCOUNTNAME user account
        /// </summary>
        private void openSelectUserDialog()
        {
            // This is kept outside the try so the catch can restore the Name of the last item
            // reached, or the name shown before when no item was reached.
            string strName = TB_Name.Text;
            try
            {
                UserPicker uPicker = new UserPicker(true);
                ObjectPicker.ADItem[] items = uPicker.ShowUserPickerAD(this.Handle);

                // A null result leaves the current name untouched.
                if (items == null)
                    return;

                // Each item overwrites TB_Name, so with several items the last one processed wins.
                foreach (ObjectPicker.ADItem item in items)
                {
                    strName = item.Name;
                    if (!string.IsNullOrEmpty(item.UPN))
                        TB_Name.Text = item.UPN;
                    else
                    {
                        if(item.Path.StartsWith("LDAP://<SID="))
                        {
                            int iPos = item.Path.IndexOf("=");
                            if (iPos > -1)
                            {
                               SecurityIdentifier secObjectSID = HelperClass.GetObjectSidFromHex(item.Path.Substring(iPos + 1, item.Path.Length - iPos - 2));
                               if (secObjectSID != null)
                               {
                                   // Translate throws when the SID cannot be mapped to an account.
                                   // The catch below then falls back to the item's Name.
                                   NTAccount acc = (NTAccount)secObjectSID.Translate(typeof(NTAccount));
                                   TB_Name.Text = acc.ToString();
                               }
                               else
                               {
                                   // The early return stops processing of any remaining items.
                                   TB_Name.Text = item.Name;
                                   CheckNameFormat();
                                   return;
                               }
                            }
                            else
                            {
                                TB_Name.Text = item.Name;
                                CheckNameFormat();
                                return;
                            }
                        }
                        else
                            TB_Name.Text = item.Name;
                    }
                    // Check the name format.
                    CheckNameFormat();
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("EVTANEX BTN_Browse_Click: " + ex.Message); 
                // On any failure the box shows the last item's plain Name, which is then checked
                // and prefixed like typed input.
                TB_Name.Text = strName;
                CheckNameFormat();
            }
        }

        /// <summary>
        /// Click event of Browse button
        /// </summary>
        private void BTN_Browse_Click(object sender, EventArgs e)
        {
            openSelectUserDialog();
        }

        /// <summary>
        /// TextChanged event of NameText Box.
        /// </summary>
        private void TB_Name_TextChanged(object sender, EventArgs e)
        {
            // Any change marks the page dirty, including changes made by code.
            m_ParentPropPage.Dirty = true;
            LdapName = TB_Name.Text;
        }

        /// <summary>
        /// On losing focus of Name Text box, check whether
        /// the name entered is in correct format or not.
        /// </summary>
        private void TB_Name_Leave(object sender, EventArgs e)
        {
            // Check the name format.
            if (CheckNameFormat())
                errorProvider1.SetError(TB_Name, string.Empty);
            else
                errorProvider1.SetError(TB_Name, LocalizedResources.GetString("FAIL_InvalidNameFormat"));
        }

        /// <summary>
        /// TextChanged event of password textbox.
        /// </summary>
        private void TB_Password_TextChanged(object sender, EventArgs e)
        {
            // The Tag goes to 1 on every change, including text set in SetData, which resets it
            // afterwards.
            this.m_ParentPropPage.Dirty = true;
            //Flag to identify if Password in changed or not; 1-> Changed, 0, Not Changed
            TB_Password.Tag = 1;
        }


        /// <summary>
        /// TextChanged event of URL textbox.
        /// </summary>
        private void TB_URL_TextChanged(object sender, EventArgs e)
        {
            this.m_ParentPropPage.Dirty = true;
            LdapUrl = TB_URL.Text;
        }

        /// <summary>
        /// Event for handling "Enter" key actions in the Browse button.
        /// </summary>
        private void BTN_Browse_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Check if the Enter key was pressed.
            if (e.KeyCode == Keys.Enter)
            {
                // Set handled to true, since we don't want to raise the
                // key event up to the controls/form.
                e.Handled = true;

                // Enter on the focused Browse button opens the same picker as a click.
                openSelectUserDialog();
            }
        }

        /// <summary>
        /// This gets called for all keys.  We want to make the 
        /// decision at this point as to whether we'll treat Enter as
        /// an input key or not, so that it will be fired in the
        /// KeyUp/Down events.
        /// </summary>
        private void OnPreviewKeyDown(object sender,
            PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marking Enter as an input key makes it reach the KeyDown handlers, so it is not
                // processed as a dialog key by the hosting sheet.
                e.IsInputKey = true;
            }
        }

        /// <summary>
        /// Every key pressed stroke event handler.  Marks the Enter
        /// key as handled.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Kill the "ding!" of the enter key in the textbox.
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
            }
        }
    }
}
