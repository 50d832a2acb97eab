/*
 * A user control for a Microsoft Management Console property page that edits the EVTANEX settings:
 * a job folder, an account name and password, and a maximum print job age. SetData fills the text
 * boxes from the EVTANEX registry key under HKLM, and the owning page reads the edited values back
 * through the public properties. Every edit handler sets Dirty on the parent PropertyPage, which
 * is how the page learns that something changed. Account names go through CheckNameFormat, which
 * can rewrite a bare name into server\name form. A folder browser and an Active Directory user
 * picker fill the fields, and Enter on the buttons opens those dialogs.
 */
#region using
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Management;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices.ComTypes;
using DalroTo.Common.UIComponents.ObjectPicker;
using Microsoft.Win32;
using DalroTo.Common.Localization;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using DalroTo.Common.Logging;
#endregion

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
    #region #### class PropPageGeneralControl ####

    /// <summary>
    /// Summary description for PropPageGeneralControl.
    /// </summary>
    public class PropPageGeneralControl : System.Windows.Forms.UserControl
    {
        #region List of Tags

        #region #### logger ####

        /// <summary>
        /// Writes error and info entries from the picker, the loader and the numeric validation
        /// under this control's name.
        /// </summary>
        private Logger logger = new Logger("PropPageGeneralControl");

        #endregion

        #region #### Members ####
        /// <summary>
        /// The page that owns dirty state; every TextChanged handler below sets its Dirty flag, and
        /// SetData overwrites that flag last.
        /// </summary>
        Microsoft.ManagementConsole.PropertyPage m_ParentPropPage;

        private string m_JobPath = string.Empty;

        private string m_IISAuthUser = string.Empty;

        private string m_IISAuthPwd = string.Empty;

        /// <summary>
        /// Server name passed in by the constructor; CheckNameFormat puts it in front of account
        /// names that have neither '@' nor '\'.
        /// </summary>
        private string m_strServerName = string.Empty;

        private int m_MaxPrintJobAge;

        #endregion

        #region #### Constructors and Destructors ####


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentPropertyPage">Handle to containing PropertyPage object</param>
        public PropPageGeneralControl(PropertyPage parentPropertyPage, string server)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // The parent PropertyPage will manage dirty state for this control
            //
            m_ParentPropPage = parentPropertyPage;
            m_strServerName = server;
        }
        #endregion

        #endregion


        #region List of Accessors

        #region #### MaxPrintJobAge ####

        /// <summary>
        /// Maximum Druckjob Alter in Minuten
        /// </summary>
        public UInt32 MaxPrintJobAge
        {
            get
            {
                // Parses the text box on each read, so an empty box or a number above
                // UInt32.MaxValue makes this getter throw; CheckMaxPrintJobAge reports the same
                // cases as false.
                return Convert.ToUInt32(EDIT_MaxPrintJobAge.Text);
            }
            set
            {
                if (value < 0)
                {
                    EDIT_MaxPrintJobAge.Text = "0";
                }
                else
                {
                    EDIT_MaxPrintJobAge.Text = value.ToString();
                }
            }
        }

        #endregion

        #region #### IISAuthUser ####

        public string IISAuthUser
        {
            get
            {
                return TB_Name.Text;
            }
            set
            {
                m_IISAuthUser = value;
                // Writing the text box fires TB_Name_TextChanged, which marks the page dirty.
                TB_Name.Text = value;
            }
        }

        #endregion

        #region #### IISAuthPwd ####

        public string IISAuthPwd
        {
            get
            {
                return TB_Password.Text;
            }
            set
            {
                m_IISAuthPwd = value;
                TB_Password.Text = value;
            }
        }

        #endregion

        #region #### JobPath ####

        /// <summary>
        /// Returns the cached field rather than the text box; TB_JobPath_TextChanged and the folder
        /// dialog keep the two in step.
        /// </summary>
        public string JobPath
        {
            get
            {
                return m_JobPath;
            }
            set
            {
                m_JobPath = value;
                // Setting the text also fires TB_JobPath_TextChanged, which stores the same value
                // again and marks the page dirty.
                TB_JobPath.Text = value;
            }
        }

        #endregion

        #endregion

        #region List of Methoden

        #region #### BTN_BrowseForJobPath_Click ####

        private void openFolderBrowserDialog()
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = LocalizedResources.GetString("TITLE_JobFolderSearch");
            // The dialog starts at the root of drive C each time, not at the current job path.
            folderDlg.SelectedPath = @"C:\";
            DialogResult result = folderDlg.ShowDialog(this);

            // On Cancel the current path and the dirty state stay as they were.
            if (result == DialogResult.OK)
            {
                m_JobPath = folderDlg.SelectedPath;
                TB_JobPath.Text = folderDlg.SelectedPath;
            }
            folderDlg.Dispose();
        }

        private void BTN_BrowseForJobPath_Click(object sender, System.EventArgs e)
        {
            openFolderBrowserDialog();
        }
        #endregion

        #region #### TB_JobPath_TextChanged ####

        private void TB_JobPath_TextChanged(object sender, System.EventArgs e)
        {
            m_ParentPropPage.Dirty = true;
            // Keeps m_JobPath equal to whatever was typed, so the JobPath getter matches the box.
            m_JobPath = TB_JobPath.Text;
        }
        #endregion

        #region #### openSelectUserDialog ####

        private void openSelectUserDialog()
        {
            string strDisplayedUser = string.Empty;

            try
            {
                UserPicker userPicker = new UserPicker(true);

                // Handle makes this control the owner window of the picker; a null result is taken
                // as a cancel and changes nothing.
                ObjectPicker.ADItem[] userList = userPicker.ShowUserPickerAD(Handle);
                if (userList == null)
                {
                    return;
                }

                // Each selected item overwrites TB_Name, so with several selections the last one
                // that resolves is kept, and an early return stops the loop at that item.
                foreach (ObjectPicker.ADItem user in userList)
                {
                    // Kept before resolving so the catch block can fall back to the display name
                    // of the item that failed.
                    strDisplayedUser = user.Name;

                    // Because AUTH via GetLogonUser requires the UPN or the Downlevel Logon format e.g. DOMAIN\USER
                    // an alternate approach has been used by reading the path for the SID token and using a function
                    // to map the SID to the username

                    if (!String.IsNullOrEmpty(user.UPN))
                    {
                        TB_Name.Text = user.UPN;
                    }
                    else if (user.Path.StartsWith("LDAP://<SID=")) // format is always LDAP://<SID=huge hex numbers of unknown format>)
                    {
                        // extract string from the Path variable
                        int SIDCutOffPos = user.Path.IndexOf("=");
                        if (SIDCutOffPos < 0)
                        {
                            TB_Name.Text = user.Name;
                            CheckNameFormat();
                            return;
                        }
                        // function provides string conversion 
                        SecurityIdentifier sid = HelperClass.GetObjectSidFromHex(user.Path.Substring(SIDCutOffPos + 1, user.Path.Length - SIDCutOffPos - 2));
                        // When no SID can be built from the text, the plain display name is used
                        // and the method returns at once.
                        if (sid == null)
                        {
                            TB_Name.Text = user.Name;
                            CheckNameFormat();
                            return;
                        }
                        // function provides text conversion
                        NTAccount ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));
                        TB_Name.Text = ntAccount.ToString();
                    }
                    else
                    {
                        TB_Name.Text = user.Name;
                    }

                    // A resolved name always contains '@' or '\', so here the check only rewrites
                    // names taken from user.Name.
                    CheckNameFormat();
                }
            }
            catch (Exception x)
            {
                logger.Error("EVTANEX BTN_Browse_Click: " + x.Message);
                // Any failure, including a SID that Translate cannot map, leaves the display name
                // of the current item in the box.
                TB_Name.Text = strDisplayedUser;
                CheckNameFormat();
            }
        }

        private void BTN_Browse_Click(object sender, System.EventArgs e)
        {
            openSelectUserDialog();
        }
        #endregion

        #region #### TB_Password_TextChanged ####

        private void TB_Password_TextChanged(object sender, System.EventArgs e)
        {
            m_ParentPropPage.Dirty = true;
            // SetData also fires this handler when it fills the box from the registry.
            TB_Password.Tag = 1; // real modification --> pw will be encrypted
        }

        #endregion

        #region #### TB_Name_TextChanged ####

        private void TB_Name_TextChanged(object sender, System.EventArgs e)
        {
            m_ParentPropPage.Dirty = true;
        }

        #endregion

        #region #### SetData ####

        public void SetData(bool enableApplyButton)
        {
            // Each value is read only if present; a missing key leaves all text boxes as they were
            // and skips Close.
            logger.Info("EVTANEX SetData: Read RegistrySettings BrowseAccount from evtanex");
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\EVTANEX");
            if (key != null)
            {
                if (key.GetValue("JobPath") != null)
                {
                    TB_JobPath.Text = key.GetValue("JobPath").ToString();
                    m_JobPath = TB_JobPath.Text;
                }

                if (key.GetValue("IISAuthUser") != null)
                {
                    TB_Name.Text = key.GetValue("IISAuthUser").ToString();
                    m_IISAuthUser = TB_Name.Text;
                }

                if (key.GetValue("IISAuthPwd") != null)
                {
                    // The stored value goes through Encryption.Decrypt before it is shown; writing
                    // the box fires TB_Password_TextChanged.
                    TB_Password.Text = Encryption.Decrypt(key.GetValue("IISAuthPwd").ToString());
                }

                if (key.GetValue("MaxPrintJobAge") != null)
                {
                    // The stored value is converted to Int32 first and then cast to UInt32 for the
                    // property setter.
                    MaxPrintJobAge = (UInt32)Convert.ToInt32(key.GetValue("MaxPrintJobAge"));

                }
                else
                {
                    // A missing MaxPrintJobAge value shows as 0.
                    MaxPrintJobAge = 0;
                }			
                key.Close();
            }
            // Set after loading because filling the boxes fired the TextChanged handlers, and each
            // of them set Dirty to true.
            m_ParentPropPage.Dirty = enableApplyButton;

            // If CheckNameFormat prefixes a bare name here, the TextChanged it causes sets Dirty
            // to true again after the line above.
            if (CheckNameFormat() == true)
            {
                errorProvider1.SetError(TB_Name, string.Empty);
            }
            else
            {
                errorProvider1.SetError(TB_Name, LocalizedResources.GetString("FAIL_InvalidNameFormat"));
            }
        }

        #endregion

        #region #### CheckNameFormat ####

        /// <summary>
        /// Returns true for a name that has '@' or '\' but does not end with the first one found,
        /// and also after it has rewritten a bare name. Because IndexOf finds the first match,
        /// "a@b@" passes, while "user@" (IndexOf 4 equals Length - 1, which is 4) fails.
        /// </summary>
        public bool CheckNameFormat()
        {
            // Servicename is UPN name and ends either with ...@domain.com or with dom\name
            if (string.IsNullOrEmpty(TB_Name.Text))
            {
                // An empty name is invalid and is left empty.
                return false;
            }
            else if (TB_Name.Text.Contains("@") == false &&
                TB_Name.Text.Contains("\\") == false)
            {
                // for invalid local users we add servername to the username
                logger.Info("EVTANEX CheckNameFormat: Local user selected, add servername to username.");
                string formatedLocalUserName = m_strServerName + "\\" + TB_Name.Text;
                // Writing the box fires TB_Name_TextChanged, so this check can mark the page
                // dirty.
                TB_Name.Text = formatedLocalUserName;

                return true;
            }
            else if (TB_Name.Text.IndexOf('@') == TB_Name.Text.Length - 1)
            {
                // ends with @
                return false;
            }
            else if (TB_Name.Text.IndexOf('\\') == TB_Name.Text.Length - 1)
            {
                // ends with \\
                return false;
            }
            return true;
        }

        #endregion

        #region #### TB_Name_Leave ####
        private void TB_Name_Leave(object sender, EventArgs e)
        {
            // Runs when focus leaves the name box, so a typed bare name is rewritten and the error
            // icon updated at that point.
            if (CheckNameFormat() == true)
            {
                errorProvider1.SetError(TB_Name, string.Empty);
            }
            else
            {
                errorProvider1.SetError(TB_Name, LocalizedResources.GetString("FAIL_InvalidNameFormat"));
            }
        }
        #endregion

        #region #### EDIT_MaxPrintJobAge_KeyPress ####
        /// <summary>
        /// nur Ziffern in die Textbox erlauben
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EDIT_MaxPrintJobAge_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace still pass, so editing keeps working while
            // letters and signs are dropped.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
        #endregion

        #region #### EDIT_MaxPrintJobAge_TextChanged ####

        private void EDIT_MaxPrintJobAge_TextChanged(object sender, EventArgs e)
        {
            // Runs on each change, including the change made by SetData, so an emptied box shows
            // the error at once.
            if (CheckMaxPrintJobAge() == true)
            {
                ERRPROV_MaxPrintJobAge.SetError(EDIT_MaxPrintJobAge, string.Empty);
            }
            else
            {
                ERRPROV_MaxPrintJobAge.SetError(EDIT_MaxPrintJobAge, LocalizedResources.GetString("FAIL_MaxPrintJobAge"));
            }
            // Dirty is set whether or not the value is valid.
            m_ParentPropPage.Dirty = true;
        }

        #endregion

        #region #### CheckMaxPrintJobAge ####

        /// <summary>
        /// Returns false when the text cannot be parsed as UInt32, which covers an empty box and
        /// values above 4294967295.
        /// </summary>
        public bool CheckMaxPrintJobAge()
        {
            try
            {
                UInt32 iResult = Convert.ToUInt32(EDIT_MaxPrintJobAge.Text);
                if (iResult > UInt32.MaxValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception x)
            {
                logger.Info("EVTANEX CheckMaxPrintJobAge: Exception {0} catched. MaxPrintJobAge wrong", x.Message);
                return false;
            }
        }
        #endregion

        #region #### SetFocusToJobPath ####
        public void SetFocusToJobPath()
        {
            // SelectAll runs even when the box cannot take focus.
            if (TB_JobPath.CanFocus == true)
            {
                TB_JobPath.Focus();
            }
            TB_JobPath.SelectAll();
        }
        #endregion

        //####  #### BEGIN_KEYEVENTS ####  ####
        #region #### OnPreviewKeyDown ####
        private void OnPreviewKeyDown(Object sender, PreviewKeyDownEventArgs e)
        {
            //process the input here
            if (e.KeyCode == Keys.Return)
            {
                // Marking Return as an input key keeps the form from handling it as a dialog key,
                // so it reaches the KeyDown handlers below.
                e.IsInputKey = true;
            }
        }
        #endregion

        #region #### OnKeyDown ####

        /// <summary>
        /// Shared by all text boxes: Return is marked handled there and does nothing further.
        /// </summary>
        private void OnKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region #### BTN_Browse_OnKeyDown ####
        private void BTN_Browse_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                // Return on the focused button opens the same picker that a click does.
                openSelectUserDialog();
            }
        }
        #endregion

        #region #### BTN_BrowseForJobPath_OnKeyDown ####
        private void BTN_BrowseForJobPath_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                // Return on this button opens the folder dialog, as a click does.
                openFolderBrowserDialog();
            }
        }
        #endregion
        //####  #### END_KEYEVENTS ####  ####
        #endregion

        #region List of Windows Code

        #region #### Dispose ####
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the designer container; the two error providers were created with it.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

            }

            base.Dispose(disposing);
        }
        #endregion

        #region #### InitializeComponent ####
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropPageGeneralControl));
            this.LBL_JobPath = new System.Windows.Forms.Label();
            this.BTN_BrowseForJobPath = new System.Windows.Forms.Button();
            this.TB_JobPath = new System.Windows.Forms.TextBox();
            this.LBL_DescJobPath = new System.Windows.Forms.Label();
            this.BTN_Browse = new System.Windows.Forms.Button();
            this.TB_Password = new System.Windows.Forms.TextBox();
            this.TB_Name = new System.Windows.Forms.TextBox();
            this.LBL_Pwd = new System.Windows.Forms.Label();
            this.LBL_Name = new System.Windows.Forms.Label();
            this.LBL_DescBrowseAccount = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.LBL_MaxPrintJobAge = new System.Windows.Forms.Label();
            this.LBL_ActPrintJobAge = new System.Windows.Forms.Label();
            this.EDIT_MaxPrintJobAge = new System.Windows.Forms.TextBox();
            this.LBL_MaxPrintJobAgeDesc = new System.Windows.Forms.Label();
            this.ERRPROV_MaxPrintJobAge = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ERRPROV_MaxPrintJobAge)).BeginInit();
            this.SuspendLayout();
            // 
            // LBL_JobPath
            // 
            resources.ApplyResources(this.LBL_JobPath, "LBL_JobPath");
            this.LBL_JobPath.Name = "LBL_JobPath";
            // 
            // BTN_BrowseForJobPath
            // 
            resources.ApplyResources(this.BTN_BrowseForJobPath, "BTN_BrowseForJobPath");
            this.BTN_BrowseForJobPath.Name = "BTN_BrowseForJobPath";
            this.BTN_BrowseForJobPath.UseVisualStyleBackColor = true;
            this.BTN_BrowseForJobPath.Click += new System.EventHandler(this.BTN_BrowseForJobPath_Click);
            this.BTN_BrowseForJobPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BTN_BrowseForJobPath_OnKeyDown);
            this.BTN_BrowseForJobPath.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // TB_JobPath
            // 
            resources.ApplyResources(this.TB_JobPath, "TB_JobPath");
            this.TB_JobPath.Name = "TB_JobPath";
            this.TB_JobPath.TextChanged += new System.EventHandler(this.TB_JobPath_TextChanged);
            this.TB_JobPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.TB_JobPath.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // LBL_DescJobPath
            // 
            resources.ApplyResources(this.LBL_DescJobPath, "LBL_DescJobPath");
            this.LBL_DescJobPath.Name = "LBL_DescJobPath";
            // 
            // BTN_Browse
            // 
            resources.ApplyResources(this.BTN_Browse, "BTN_Browse");
            this.BTN_Browse.Name = "BTN_Browse";
            this.BTN_Browse.UseVisualStyleBackColor = true;
            this.BTN_Browse.Click += new System.EventHandler(this.BTN_Browse_Click);
            this.BTN_Browse.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BTN_Browse_OnKeyDown);
            this.BTN_Browse.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // TB_Password
            // 
            resources.ApplyResources(this.TB_Password, "TB_Password");
            this.TB_Password.Name = "TB_Password";
            this.TB_Password.TextChanged += new System.EventHandler(this.TB_Password_TextChanged);
            this.TB_Password.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.TB_Password.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // TB_Name
            // 
            resources.ApplyResources(this.TB_Name, "TB_Name");
            this.TB_Name.Name = "TB_Name";
            this.TB_Name.TextChanged += new System.EventHandler(this.TB_Name_TextChanged);
            this.TB_Name.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.TB_Name.Leave += new System.EventHandler(this.TB_Name_Leave);
            this.TB_Name.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // LBL_Pwd
            // 
            resources.ApplyResources(this.LBL_Pwd, "LBL_Pwd");
            this.LBL_Pwd.Name = "LBL_Pwd";
            // 
            // LBL_Name
            // 
            resources.ApplyResources(this.LBL_Name, "LBL_Name");
            this.LBL_Name.Name = "LBL_Name";
            // 
            // LBL_DescBrowseAccount
            // 
            resources.ApplyResources(this.LBL_DescBrowseAccount, "LBL_DescBrowseAccount");
            this.LBL_DescBrowseAccount.Name = "LBL_DescBrowseAccount";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // LBL_MaxPrintJobAge
            // 
            resources.ApplyResources(this.LBL_MaxPrintJobAge, "LBL_MaxPrintJobAge");
            this.LBL_MaxPrintJobAge.Name = "LBL_MaxPrintJobAge";
            // 
            // LBL_ActPrintJobAge
            // 
            resources.ApplyResources(this.LBL_ActPrintJobAge, "LBL_ActPrintJobAge");
            this.LBL_ActPrintJobAge.Name = "LBL_ActPrintJobAge";
            // 
            // EDIT_MaxPrintJobAge
            // 
            resources.ApplyResources(this.EDIT_MaxPrintJobAge, "EDIT_MaxPrintJobAge");
            this.EDIT_MaxPrintJobAge.Name = "EDIT_MaxPrintJobAge";
            this.EDIT_MaxPrintJobAge.TextChanged += new System.EventHandler(this.EDIT_MaxPrintJobAge_TextChanged);
            this.EDIT_MaxPrintJobAge.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.EDIT_MaxPrintJobAge.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EDIT_MaxPrintJobAge_KeyPress);
            this.EDIT_MaxPrintJobAge.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // LBL_MaxPrintJobAgeDesc
            // 
            resources.ApplyResources(this.LBL_MaxPrintJobAgeDesc, "LBL_MaxPrintJobAgeDesc");
            this.LBL_MaxPrintJobAgeDesc.Name = "LBL_MaxPrintJobAgeDesc";
            // 
            // ERRPROV_MaxPrintJobAge
            // 
            this.ERRPROV_MaxPrintJobAge.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.ERRPROV_MaxPrintJobAge.ContainerControl = this;
            // 
            // PropPageGeneralControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LBL_MaxPrintJobAgeDesc);
            this.Controls.Add(this.EDIT_MaxPrintJobAge);
            this.Controls.Add(this.LBL_ActPrintJobAge);
            this.Controls.Add(this.LBL_MaxPrintJobAge);
            this.Controls.Add(this.BTN_Browse);
            this.Controls.Add(this.TB_Password);
            this.Controls.Add(this.TB_Name);
            this.Controls.Add(this.LBL_Pwd);
            this.Controls.Add(this.LBL_Name);
            this.Controls.Add(this.LBL_DescBrowseAccount);
            this.Controls.Add(this.LBL_DescJobPath);
            this.Controls.Add(this.TB_JobPath);
            this.Controls.Add(this.BTN_BrowseForJobPath);
            this.Controls.Add(this.LBL_JobPath);
            this.Name = "PropPageGeneralControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ERRPROV_MaxPrintJobAge)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region #### components ####
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Designer-created controls; the event handlers above are attached to them in
        /// InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Label LBL_JobPath;
        private System.Windows.Forms.Button BTN_BrowseForJobPath;
        private System.Windows.Forms.TextBox TB_JobPath;
        private System.Windows.Forms.Label LBL_DescJobPath;
        private System.Windows.Forms.Button BTN_Browse;
        private System.Windows.Forms.TextBox TB_Password;
        private System.Windows.Forms.TextBox TB_Name;
        private System.Windows.Forms.Label LBL_Pwd;
        private System.Windows.Forms.Label LBL_Name;
        private System.Windows.Forms.Label LBL_DescBrowseAccount;
        /// <summary>
        /// Shows the name format error beside TB_Name; set by SetData and TB_Name_Leave.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private Label LBL_MaxPrintJobAge;
        private Label LBL_ActPrintJobAge;
        private TextBox EDIT_MaxPrintJobAge;
        /// <summary>
        /// A second provider used only for the print job age box, so its error is set and cleared
        /// apart from the name error.
        /// </summary>
        private ErrorProvider ERRPROV_MaxPrintJobAge;
        private Label LBL_MaxPrintJobAgeDesc;
        #endregion

        #endregion
    }
    #endregion
}
