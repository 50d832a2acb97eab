/*
 * Lets a user view and edit, inside a management console property page, whether tracking is on for
 * the server in m_ServerName and which SQL Server connection settings it uses.
 * CheckAfterConstructorCall loads the stored connection string and tracking status into the
 * controls through WMITrackingMethods and WMITrackingHelper, then sets m_Init so that later edits
 * mark the parent page dirty. The Refresh button and a server selection start BackgroundWorker
 * searches for SQL Servers and then databases, and their results fill the combo boxes when each
 * search completes. ReadGUIValues copies the controls into the m_ fields and checks them.
 * ValidateConnectionSettings, GetConnectionstringFromGUI and Apply read only those fields, so
 * ReadGUIValues must run before them; Apply's failure text is read back through GetErrorMessage.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using System.ComponentModel;
using System.Collections.Generic;
using DalroTo.Common;
using DalroTo.Common.Services;
using DalroTo.Common.Localization;
using System.Data.SqlClient;

namespace DalroTo.VelmeBex.EVTANEX.GUI.PropertyPages
{
    public partial class PropPageTrackingControl : UserControl
    {
        /// <summary>
        /// Characters rejected in the server name. A backslash is allowed here because it separates
        /// server and instance, but ReadGUIValues counts it and allows at most one.
        /// </summary>
        private const string NOTALLOWEDINSERVERNAME = "`~!@#^&*()=+[]{}|;:'\",<>/?";
        /// <summary>
        /// Characters rejected in the database name, checked character by character in
        /// ReadGUIValues; unlike the server list, this one includes the backslash.
        /// </summary>
        private const string NOTALLOWEDINDATABASENAME = "`~!^&*()=+[]{}|;:'\",<>/\\?";
        /// <summary>
        /// Characters rejected in the user name, checked only while the user name box is enabled,
        /// that is, with SQL Server authentication.
        /// </summary>
        private const string NOTALLOWEDINUSERNAME = "`*@=+[]\\|;:\",<>/?";
        private const string INSTANCENAME = "InstanceName";
        private const string SERVERNAME = "ServerName";
        private const string DATABASENAME = "database_name";
        private DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("PropPageTrackingControl");
        /// <summary>
        /// Owning page; it is used to set Dirty and to show message boxes through its ParentSheet.
        /// </summary>
        private PropertyPage m_ParentPropPage;
        private BackgroundWorker m_brWorkerServer;
        private BackgroundWorker m_brWorkerDatabases;
        /// <summary>
        /// Set by CB_EnableDBConnect_CheckedChanged even while loading, and Apply writes the
        /// tracking status only when this is true.
        /// </summary>
        private bool m_TrackingStatusChanged;
        /// <summary>
        /// False until CheckAfterConstructorCall has loaded the stored settings, so that control
        /// events raised while filling the controls do not mark the page dirty.
        /// </summary>
        private bool m_Init;
        /// <summary>
        /// Shown in the password box instead of the stored password when a User ID is loaded; Apply
        /// sends a password only when the box holds something other than this text.
        /// </summary>
        public string DefaultPasswordstring = "********";
        /// <summary>
        /// Server handed to the tracking helpers for reading and writing status and connection
        /// string; the SQL Server itself is held in m_SqlServerName.
        /// </summary>
        private string m_ServerName;


        /// <summary>
        /// Snapshot fields, filled from the controls only by ReadGUIValues and read by
        /// ValidateConnectionSettings, GetConnectionstringFromGUI and Apply.
        /// </summary>
        private string m_SqlServerName;
        private string m_SqlDatabaseName;
        private string m_TCPPort;
        private string m_UserName;
        private string m_Password;
        private bool m_WindowsAuthenticationEnabled;
        private bool m_SQLServerAuthenticationEnabled;
        private bool m_EncryptionEnabled;
        private bool m_TrustServerCertificationEnabled;
        private bool m_TrackingEnabled;
        /// <summary>
        /// Message texts set by the worker and apply code; empty means no error, and each
        /// completion handler shows a dialog only when its text is not empty.
        /// </summary>
        private string m_ThreadServerError;
        private string m_ThreadDatabaseError;
        private string m_ThreadApplyError;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label LBL_Port;
        private System.Windows.Forms.GroupBox GB_ConnectDB;
        private System.Windows.Forms.GroupBox groupBox_progress;
        private System.Windows.Forms.Button BTN_CancelSearch;
        private System.Windows.Forms.GroupBox GB_Settings;
        private System.Windows.Forms.TextBox textBox_TCPPort;
        private System.Windows.Forms.CheckBox CB_TrustServerCertification;
        private System.Windows.Forms.CheckBox CB_Encryption;
        private System.Windows.Forms.GroupBox GB_LogOnServer;
        private System.Windows.Forms.TextBox TEXTBOX_Password;
        private System.Windows.Forms.TextBox TEXTBOX_UserName;
        private System.Windows.Forms.Label LBL_Password;
        private System.Windows.Forms.Label LBL_UserName;
        private System.Windows.Forms.RadioButton RB_SQLServerAuth;
        private System.Windows.Forms.RadioButton RB_WindowsAuth;
        private System.Windows.Forms.ComboBox COMBO_Database;
        private System.Windows.Forms.Label LBL_DatabseName;
        private System.Windows.Forms.Button BTN_Refresh;
        private System.Windows.Forms.ComboBox COMBO_Server;
        private System.Windows.Forms.Label LBL_ServerName;
        private System.Windows.Forms.Label LBL_HeaderText;
        private System.Windows.Forms.Label LBL_Searching;
        private System.Windows.Forms.ProgressBar PROGRESSBAR;
        private System.Windows.Forms.CheckBox CB_EnableDBConnect;

        /// <summary>
        /// Only stores the page and server and builds the controls; the stored settings are loaded
        /// later by CheckAfterConstructorCall.
        /// </summary>
        public PropPageTrackingControl(PropertyPage parentPropertyPage, string serverName)
        {
            logger.Trace("PropPageTrackingControl...");
            this.m_ParentPropPage = parentPropertyPage;
            this.m_ServerName = serverName;
            m_TrackingStatusChanged = false;
            m_TrackingEnabled = false;
            m_Init = false;
            InitializeComponent();
        }


        /// <summary>
        /// Splits on ';' and fills controls by key, testing keys in the order given; a part is
        /// matched by the first key it contains. Double quotes are stripped from names because a
        /// connection string builder may quote values. An exception, for example from
        /// Convert.ToBoolean on a value other than True or False, stops parsing and leaves the
        /// controls that were already set.
        /// </summary>
        public void ParseConnectionstringIntoGUI(string connStr)
        {
            logger.Trace("ParseConnectionstringIntoGUI...");
            bool integratedSecurity = false;
            foreach (string part in connStr.Split(';'))
            {
                if (part.Contains("Data Source"))
                {
                    // Substring from '=' keeps the '=', so a comma index greater than 0 means a
                    // port follows the server. Example: "Data Source=srv\inst,1433" gives
                    // "=srv\inst,1433" with the comma at 9, so the server is "srv\inst" and the
                    // port is "1433".
                    if (part.Substring(part.IndexOf('=')).IndexOf(',') > 0)
                    {
                        COMBO_Server.Text = part.Substring(part.IndexOf('=')).Substring(1, part.Substring(part.IndexOf('=')).IndexOf(',') - 1).Replace("\"", "");
                        COMBO_Server.Items.Add(COMBO_Server.Text);
                        textBox_TCPPort.Text = part.Substring(part.IndexOf('=')).Substring(part.Substring(part.IndexOf('=')).IndexOf(',') + 1);
                    }
                    else
                    {
                        COMBO_Server.Text = part.Substring(part.IndexOf('=') + 1).Replace("\"", "");
                        COMBO_Server.Items.Add(COMBO_Server.Text);
                    }
                }
                else if (part.Contains("Initial Catalog"))
                {
                    COMBO_Database.Text = part.Substring(part.IndexOf('=') + 1, part.Length - (part.IndexOf('=') + 1)).Replace("\"", "");
                    COMBO_Database.Items.Add(COMBO_Database.Text);
                }
                else if (part.Contains("Integrated Security"))
                {
                    string check = part.Substring(part.IndexOf('=') + 1);
                    // Both SSPI and TRUE mean Windows authentication; GetConnectionstringFromGUI
                    // writes SSPI.
                    if ((string.Compare(check, "SSPI", true) == 0) || (string.Compare(check, "TRUE", true) == 0))
                    {
                        this.RB_WindowsAuth.Checked = true;
                        this.RB_SQLServerAuth.Checked = false;
                        integratedSecurity = true;
                    }
                }
                else if (part.Contains("User ID"))
                {
                    TEXTBOX_UserName.Text = part.Substring(part.IndexOf('=') + 1).Replace("\"", "");
                    // The stored password is not read back, so the box gets the placeholder to
                    // show that one exists.
                    TEXTBOX_Password.Text = DefaultPasswordstring;
                }
                else if (part.Contains("Encrypt"))
                {
                    CB_Encryption.Checked = System.Convert.ToBoolean(part.Substring(part.IndexOf('=') + 1));
                }
                else if (part.Contains("TrustServerCertificate"))
                {
                    CB_TrustServerCertification.Checked = System.Convert.ToBoolean(part.Substring(part.IndexOf('=') + 1));
                }
            }
            // Without an Integrated Security part that is SSPI or TRUE, the page falls back to SQL
            // Server authentication.
            if (!integratedSecurity)
            {
                this.RB_WindowsAuth.Checked = false;
                this.RB_SQLServerAuth.Checked = true;
            }
            COMBO_Database.Enabled = true;
        }

        private void CB_EnableDBConnect_CheckedChanged(object sender, EventArgs e)
        {
            logger.Trace("CB_EnableDBConnect_CheckedChanged...");
            // This also runs during loading, when CheckAfterConstructorCall changes the check box,
            // so the flag can already be true before the user edits anything.
            this.m_TrackingStatusChanged = true;
            this.m_TrackingEnabled = CB_EnableDBConnect.Checked;
            this.GB_ConnectDB.Enabled = CB_EnableDBConnect.Checked;
            if (this.m_Init)
                this.m_ParentPropPage.Dirty = true;
        }

        /// <summary>
        /// Must be called once after construction. A failure to parse the connection string is only
        /// logged, and the tracking status is still read. Setting the check box here raises
        /// CB_EnableDBConnect_CheckedChanged, and m_Init stays false until the end so that this
        /// does not mark the page dirty.
        /// </summary>
        public void CheckAfterConstructorCall()
        {
            logger.Trace("CheckAfterConstructorCall...");
            WMITrackingMethods trackMethods = new WMITrackingMethods(this.m_ServerName);
            
            //connection string
            string connectionString = trackMethods.GetTrackingConnectionstring();
            if(string.IsNullOrEmpty(connectionString))
            {
                logger.Info("The sql connection string is empty");
            }
            else
            {
                try
                {
                    ParseConnectionstringIntoGUI(connectionString);
                }
                catch (Exception ex)
                {
                    logger.Error("Error during pasing the connection string into the GUI. Message: " + ex.Message);
                }
            }
            //tracking status
            TRACKING_STATUS trackingStatus = WMITrackingHelper.ReadTrackingStatus(this.m_ServerName);
            logger.Info("Read tracking status: " + (int)trackingStatus);
            if (trackingStatus == TRACKING_STATUS.TRACKING_ON)
            {
                CB_EnableDBConnect.Checked = true;
                m_TrackingEnabled = true;
            }
            else if (trackingStatus == TRACKING_STATUS.TRACKING_VALUEUNKNOWN)
            {
                // Indeterminate makes Checked true, so the CheckedChanged handler runs and enables
                // the group and sets tracking on; the next two lines undo that, which is why they
                // come after.
                CB_EnableDBConnect.CheckState = CheckState.Indeterminate;
                this.GB_ConnectDB.Enabled = false;
                m_TrackingEnabled = false;
            }
            else if (trackingStatus == TRACKING_STATUS.TRACKING_OFF)
            {
                // Because the check box starts unchecked, this raises no CheckedChanged event and
                // leaves m_TrackingStatusChanged false.
                CB_EnableDBConnect.Checked = false;
                m_TrackingEnabled = false;
            }
            this.m_Init = true;
        }

        /// <summary>
        /// Copies the controls into the m_ fields and checks them in this order: server, database,
        /// user name, port. It shows a dialog and returns false at the first failure, which leaves
        /// the fields after it with their older values.
        /// </summary>
        public bool ReadGUIValues()
        {
            logger.Trace("ReadGUIValues...");
            MessageBoxParameters mbp = new MessageBoxParameters();
            mbp.Caption = LocalizedResources.GetString("MESSAGEBOX_HeaderText");
            mbp.Buttons = MessageBoxButtons.OK;
            mbp.Icon = MessageBoxIcon.Exclamation;
            //sql server name
            this.m_SqlServerName = COMBO_Server.Text;
            int instanceCounter = 0;
            // Each character is checked against the list, and backslashes are counted. Example:
            // "host\inst" passes, while "a\b\c" has two and is rejected after the loop.
            for(int i=0;i<this.m_SqlServerName.Length;i++)
            {
                if(NOTALLOWEDINSERVERNAME.Contains(this.m_SqlServerName[i].ToString()))
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDSERVERNAME");
                    this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    return false;
                }
                else if(0 == string.Compare(this.m_SqlServerName[i].ToString(), "\\"))
                {
                    instanceCounter++;
                }
            }
            if (instanceCounter > 1)
            {
                mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDSERVERNAME");
                this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                return false;
            }
            //sql database name
            this.m_SqlDatabaseName = COMBO_Database.Text;
            for(int i=0;i<this.m_SqlDatabaseName.Length;i++)
            {
                if (NOTALLOWEDINDATABASENAME.Contains(this.m_SqlDatabaseName[i].ToString()))
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDDATABASENAME");
                    this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    return false;
                }
            }
            //user name
            this.m_UserName = TEXTBOX_UserName.Text;
            if (TEXTBOX_UserName.Enabled == true)
            {
                for (int i = 0; i < this.m_UserName.Length; i++)
                {
                    if (NOTALLOWEDINUSERNAME.Contains(this.m_UserName[i].ToString()))
                    {
                        mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDUSERNAME");
                        this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                        return false;
                    }
                }
            }
            //TCPPort
            this.m_TCPPort = textBox_TCPPort.Text;
            // An empty port is allowed and means the server is used without a port.
            if (false == string.IsNullOrEmpty(this.m_TCPPort))
            {
                try
                {
                    int port = System.Convert.ToInt32(this.m_TCPPort);
                    // Valid ports are 1 to 65535; a value such as "0" or "70000" is rejected.
                    if ((port == 0) || (port > 65535))
                    {
                        mbp.Text = LocalizedResources.GetString("MESSAGE_WRONGPORT");
                        this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                        return false;
                    }
                }
                catch (FormatException)
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_WRONGPORT");
                    this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    return false;
                }
                catch (OverflowException)
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_WRONGPORT");
                    this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    return false;
                }
            }
            //windows authentication
            this.m_WindowsAuthenticationEnabled = RB_WindowsAuth.Checked;
            this.m_SQLServerAuthenticationEnabled = RB_SQLServerAuth.Checked;
            //password
            this.m_Password = TEXTBOX_Password.Text;
            //encryption
            this.m_EncryptionEnabled = CB_Encryption.Checked;
            //Trust Server Certificate
            this.m_TrustServerCertificationEnabled = CB_TrustServerCertification.Checked;
            //tracking
            if (this.CB_EnableDBConnect.CheckState == CheckState.Indeterminate)
                this.m_TrackingEnabled = false;
            else
                this.m_TrackingEnabled = CB_EnableDBConnect.Checked;
            return true;
        }

        /// <summary>
        /// Keeps the two radio buttons opposite to each other and enables the user name and
        /// password controls only for SQL Server authentication.
        /// </summary>
        public void RB_SQLServerAuth_CheckedChanged(object sender, EventArgs e)
        {
            logger.Trace("RB_SQLServerAuth_CheckedChanged...");
            RB_WindowsAuth.Checked = (RB_SQLServerAuth.Checked) ? false : true;
            TEXTBOX_UserName.Enabled = RB_SQLServerAuth.Checked;
            TEXTBOX_Password.Enabled = RB_SQLServerAuth.Checked;
            LBL_UserName.Enabled = RB_SQLServerAuth.Checked;
            LBL_Password.Enabled = RB_SQLServerAuth.Checked;
        }


        /// <summary>
        /// Creates a fresh worker for each search, because a BackgroundWorker cannot be started
        /// again while it is busy; it supports cancellation but not progress.
        /// </summary>
        public void InitBackgroundWorkerServer()
        {
            logger.Trace("InitBackgroundWorkerServer...");
            m_brWorkerServer = null;
            m_brWorkerServer = new BackgroundWorker();
            m_brWorkerServer.WorkerSupportsCancellation = true;
            m_brWorkerServer.DoWork += new DoWorkEventHandler(OnBackgroundWorkerServer_DoWork);
            m_brWorkerServer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorkerServer_RunWorkerCompleted);
            m_brWorkerServer.WorkerReportsProgress = false;
        }

        /// <summary>
        /// Searches the SQL Servers of the network; the names are the worker's result.
        /// </summary>
        public void OnBackgroundWorkerServer_DoWork(object sender, DoWorkEventArgs e)
        {
            logger.Trace("OnBackgroundWorkerServer_DoWork...");
            BackgroundWorker worker = (BackgroundWorker)sender;
            this.m_ThreadServerError = string.Empty;
            try
            {
                List<string> servers = SqlServerHelper.QuerySqlServers();
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                e.Result = servers.ToArray();
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                this.m_ThreadServerError = LocalizedResources.GetString("MESSAGE_ServerConnectFailed");
                e.Result = null;
            }
        }

        /// <summary>
        /// Runs when the server search ends. Found names are added to the server list only on
        /// success, the error text, if any, is shown in a dialog, and the page leaves search mode
        /// with the database list disabled until a server is picked.
        /// </summary>
        public void OnBackgroundWorkerServer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            logger.Trace("OnBackgroundWorkerServer_RunWorkerCompleted...");
            if (e.Cancelled)
            {
                logger.Info("Get SQLServer was cancelled");
            }
            else if (e.Result == null)
            {
                logger.Info("Get SQLServer failed");
            }
            else //successful finished
            {
                logger.Info("Get SQLServer finished successfully");
                //fill list
                string[] servers = (string[])e.Result;
                foreach (string server in servers)
                {
                    this.COMBO_Server.Items.Add(server);
                }
            }
            if (string.Empty != this.m_ThreadServerError)
            {
                MessageBoxParameters mbp = new MessageBoxParameters();
                mbp.Caption = LocalizedResources.GetString("MESSAGEBOX_HeaderText");
                mbp.Buttons = MessageBoxButtons.OK;
                mbp.Icon = MessageBoxIcon.None;
                mbp.Text = this.m_ThreadServerError;
                this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
            }
            // The search is over, so a later cancel goes to the database search.
            this.m_brWorkerServer = null;
            this.SetGUISearchingMode(false);
            this.COMBO_Database.Enabled = false;
            GB_ConnectDB.Enabled = true;
        }

        /// <summary>
        /// Resets all connection controls to their defaults (SQL Server authentication, no
        /// encryption, no port), enters search mode and starts the server search. It marks the page
        /// dirty even though m_Init is not checked.
        /// </summary>
        public void BTN_Refresh_Click(object sender, EventArgs e)
        {
            logger.Trace("BTN_Refresh_Click...");
            //delete fields
            this.COMBO_Server.Items.Clear();
            this.COMBO_Server.Text = "";
            this.COMBO_Database.Items.Clear();
            this.COMBO_Database.Text = "";
            this.COMBO_Database.Enabled = false;
            this.LBL_Searching.Text = LocalizedResources.GetString("STRING_SearchingSQLServer");
            this.SetGUISearchingMode(true);
            TEXTBOX_Password.Text = "";
            TEXTBOX_UserName.Text = "";
            textBox_TCPPort.Text = "";
            this.RB_WindowsAuth.Checked = false;
            this.RB_SQLServerAuth.Checked = true;
            this.CB_Encryption.Checked = false;
            this.CB_TrustServerCertification.Checked = false;
        //run background worker
            InitBackgroundWorkerServer();
            m_brWorkerServer.RunWorkerAsync();
            this.m_ParentPropPage.Dirty = true;
        }

        /// <summary>
        /// Starting a database search for the chosen server clears the current database list and
        /// marks the page dirty.
        /// </summary>
        public void COMBO_Server_SelectedIndexChanged(object sender, EventArgs e)
        {
            logger.Trace("COMBO_Server_SelectedIndexChanged...");
            this.LBL_Searching.Text = LocalizedResources.GetString("STRING_SearchingDatabases");
            this.SetGUISearchingMode(true);
            //clear list
            this.COMBO_Database.Items.Clear();
            this.COMBO_Database.Text = "";
            this.COMBO_Database.Enabled = false;
        //run background worker
            InitBackgroundWorkerDatabase();
            // The server name is passed as the worker argument, and the worker adds the port and
            // login itself.
            m_brWorkerDatabases.RunWorkerAsync(this.COMBO_Server.SelectedItem.ToString());
            this.m_ParentPropPage.Dirty = true;
        }

        public void InitBackgroundWorkerDatabase()
        {
            logger.Trace("InitBackgroundWorkerDatabase...");
            this.m_brWorkerDatabases = null;
            this.m_brWorkerDatabases = new BackgroundWorker();
            this.m_brWorkerDatabases.WorkerSupportsCancellation = true;
            this.m_brWorkerDatabases.DoWork += new DoWorkEventHandler(OnBackgroundWorkerDatabase_DoWork);
            this.m_brWorkerDatabases.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorkerDatabase_RunWorkerCompleted);
            this.m_brWorkerDatabases.WorkerReportsProgress = false;
        }

        /// <summary>
        /// Reads the database names of the server passed as argument, with the port and login of
        /// the page; the names are the worker's result.
        /// </summary>
        public void OnBackgroundWorkerDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            logger.Trace("OnBackgroundWorkerDatabase_DoWork...");
            BackgroundWorker worker = (BackgroundWorker)sender;
            this.m_ThreadDatabaseError = string.Empty;

            SqlCredentials credentials = new SqlCredentials();
            credentials.ServerName = (string)e.Argument;
            // Adds the port with a comma. Example: "srv" with port 1433 gives "srv,1433", the same
            // form GetConnectionstringFromGUI writes.
            if (!string.IsNullOrEmpty(this.textBox_TCPPort.Text))
            {
                credentials.ServerName += "," + this.textBox_TCPPort.Text;
            }
            if (this.RB_WindowsAuth.Checked)
            {
                credentials.AuthenticationMode = SqlAuthenticationMode.Win;
            }
            else
            {
                credentials.AuthenticationMode = SqlAuthenticationMode.Sql;
                credentials.Login = this.TEXTBOX_UserName.Text;
                credentials.Password = this.TEXTBOX_Password.Text;
            }

            List<string> databases = SqlServerHelper.GetDatabaseNames(credentials);
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            if (databases.Count == 0)
            {
                this.m_ThreadDatabaseError = LocalizedResources.GetString("MESSAGE_DatabaseConnetFailed");
                e.Result = null;
                return;
            }
            e.Result = databases.ToArray();
        }

        /// <summary>
        /// Runs when the database search ends and enables the database list only if names came
        /// back. The error text, if any, is shown, and then search mode is left.
        /// </summary>
        public void OnBackgroundWorkerDatabase_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            logger.Trace("OnBackgroundWorkerDatabase_RunWorkerCompleted...");
            if (e.Cancelled)
            {
                logger.Info("Get SQLServer was cancelled");
            }
            else if (e.Result == null)
            {
                logger.Info("Get Databases failed");
            }
            else //successful finished
            {
                logger.Info("Get Databases finished successfully");
                //fill list
                string[] databases = (string[])e.Result;
                foreach (string database in databases)
                {
                    this.COMBO_Database.Items.Add(database);
                }
                this.COMBO_Database.Enabled = true;
            }
            if (string.Empty != this.m_ThreadDatabaseError)
            {
                MessageBoxParameters mbp = new MessageBoxParameters();
                mbp.Caption = LocalizedResources.GetString("MESSAGEBOX_HeaderText");
                mbp.Buttons = MessageBoxButtons.OK;
                mbp.Icon = MessageBoxIcon.None;
                mbp.Text = this.m_ThreadDatabaseError;
                this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
            }
            this.SetGUISearchingMode(false);
            BTN_Refresh.Enabled = true;
        }

        /// <summary>
        /// The button is disabled at once so that a search is cancelled only once. The server
        /// worker takes priority while it is set; otherwise the database worker is cancelled.
        /// </summary>
        public void BTN_CancelSearch_Click(object sender, EventArgs e)
        {
            logger.Trace("BTN_CancelSearch_Click...");
            this.BTN_CancelSearch.Enabled = false;
            if (this.m_brWorkerServer != null)
            {
                this.m_brWorkerServer.CancelAsync();
            }
            else if (this.m_brWorkerDatabases != null)
            {
                this.m_brWorkerDatabases.CancelAsync();
            }
            this.LBL_Searching.Text = "";
        }

        /// <summary>
        /// During a search only the cancel button and the progress controls are enabled, so that no
        /// input changes while a worker runs; the other controls get the opposite state.
        /// </summary>
        public void SetGUISearchingMode(bool searching)
        {
            logger.Trace("SetGUISearchingMode...");
            this.BTN_CancelSearch.Enabled = searching;
            this.PROGRESSBAR.Visible = searching;
            this.PROGRESSBAR.Enabled = searching;
            this.LBL_Searching.Visible = searching;
            this.LBL_Searching.Enabled = searching;
            this.BTN_Refresh.Enabled = !searching;
            this.GB_LogOnServer.Enabled = !searching;
            this.GB_Settings.Enabled = !searching;
            this.CB_EnableDBConnect.Enabled = !searching;
            this.COMBO_Server.Enabled = !searching;
        }

        /// <summary>
        /// Returns the text set by the last Apply call or by GetConnectionstringFromGUI; it is
        /// empty after an Apply that reported no error.
        /// </summary>
        public string GetErrorMessage()
        {
            logger.Trace("GetErrorMessage...");
            return this.m_ThreadApplyError;
        }

        /// <summary>
        /// Writes the tracking status first, and only if it changed, then stops with success when
        /// tracking is off. Otherwise it builds the connection string, saves it, and saves the
        /// password separately. Each failure returns false and leaves a localized message for
        /// GetErrorMessage, except a failed string build, whose message comes from
        /// GetConnectionstringFromGUI.
        /// </summary>
        public bool Apply()
        {
            logger.Trace("Apply...");
            this.m_ThreadApplyError = string.Empty;
            bool set = false;
            if (this.m_TrackingStatusChanged)
            {
                if (this.m_TrackingEnabled == true)
                {
                    set = WMITrackingHelper.SetTrackingStatus(this.m_ServerName, TRACKING_STATUS.TRACKING_ON);
                }
                else
                {
                    set = WMITrackingHelper.SetTrackingStatus(this.m_ServerName, TRACKING_STATUS.TRACKING_OFF);
                }
                if (set == false)
                {
                    logger.Error(LocalizedResources.GetString("MESSAGE_TrackingStatusNotSet"));
                    this.m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_TrackingStatusNotSet");
                    return false;
                }
            }

            if (this.m_TrackingEnabled == false)
            {
                logger.Info("The tracking is switch off therefore the SQL connection settings are not set.");
                return true; ;
            }

            //builds the connection string with the input values of the user from the gui.
            string connString = GetConnectionstringFromGUI();
            // An empty string means GetConnectionstringFromGUI found no server name and has
            // already set the error text.
            if (string.IsNullOrEmpty(connString))
            {
                logger.Error("SQL connection string hasn't been build");
                return false;
            }
            WMITrackingMethods trackMethods = new WMITrackingMethods(this.m_ServerName);
            if (trackMethods.SetTrackingConnectionString(connString))
            {
                // The password is never put in the connection string. It is sent only with SQL
                // Server authentication and only when the box holds something other than the
                // placeholder, so an unchanged placeholder keeps the stored password.
                if (RB_SQLServerAuth.Checked && string.Compare(this.DefaultPasswordstring, TEXTBOX_Password.Text) != 0)
                {
                    logger.Info("Try to set password for tracking.");
                    if (trackMethods.SetPassword(TEXTBOX_Password.Text) == false)
                    {
                        logger.Error("SQL Password couldn't be set");
                        this.m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_PasswordNoSet");
                        return false;
                    }
                }
            }
            else
            {
                logger.Error("SQL connection string couldn't be set");
                this.m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_DatabaseSetConfigFailed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that the required entries in the m_ fields are present, which only matters when
        /// tracking is on. Credentials are required only for SQL Server authentication, and the
        /// placeholder password counts as present.
        /// </summary>
        public bool ValidateConnectionSettings()
        {
            logger.Trace("ValidateConnectionSettings...");
            MessageBoxParameters mbp = new MessageBoxParameters();
            mbp.Caption = LocalizedResources.GetString("MESSAGEBOX_HeaderText");
            mbp.Buttons = MessageBoxButtons.OK;
            mbp.Icon = MessageBoxIcon.Exclamation;

            if (this.m_TrackingEnabled == false)
            {
                logger.Info("Tracking is not enabled");
                return true;
            }
            if (string.IsNullOrEmpty(this.m_SqlServerName))
            {
                mbp.Text = LocalizedResources.GetString("MESSAGE_EnterServerName");
                this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                logger.Warn("No sql server name");
                return false;
            }
            if (string.IsNullOrEmpty(this.m_SqlDatabaseName))
            {
                mbp.Text = LocalizedResources.GetString("MESSAGE_EnterDatabaseName");
                this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                logger.Error("No database name");
                return false;
            }
            //credentials
            if (this.m_SQLServerAuthenticationEnabled)
            {
                if (string.IsNullOrEmpty(this.m_UserName))
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_EnterUserName");
                    this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    logger.Error("No user name");
                    return false;
                }
                if (string.IsNullOrEmpty(this.m_Password))
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_EnterPassword");
                    this.m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    logger.Error("No password");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the string with SqlConnectionStringBuilder from the m_ fields. Example: server
        /// "srv", port "1433", database "db" and Windows authentication give "Data
        /// Source=srv,1433;Initial Catalog=db;Integrated
        /// Security=SSPI;Encrypt=False;TrustServerCertificate=False". The keys match the ones
        /// ParseConnectionstringIntoGUI looks for.
        /// </summary>
        public string GetConnectionstringFromGUI()
        {
            logger.Trace("GetConnectionstringFromGUI...");
            if (string.IsNullOrEmpty(this.m_SqlServerName))
            {
                this.m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_NoServerNameSpecified");
                logger.Error("No sql server name");
                return "";
            }
            System.Data.SqlClient.SqlConnectionStringBuilder connectionString = new System.Data.SqlClient.SqlConnectionStringBuilder();
            if (string.IsNullOrEmpty(this.m_TCPPort))
            {
                connectionString.DataSource = this.m_SqlServerName;
            }
            else
            {
                connectionString.DataSource = this.m_SqlServerName + "," + this.m_TCPPort;
            }
            connectionString.InitialCatalog = this.m_SqlDatabaseName;
            if (m_WindowsAuthenticationEnabled)
            {
                connectionString.IntegratedSecurity = true;
            }
            else
            {
                // With SQL Server authentication only the user name goes into the string; Apply
                // stores the password separately.
                connectionString.UserID = this.m_UserName;
            }
            connectionString.Encrypt = m_EncryptionEnabled;
            connectionString.TrustServerCertificate = m_TrustServerCertificationEnabled;
            string connString = connectionString.ConnectionString;

            // The builder writes True, and it is replaced with SSPI, which
            // ParseConnectionstringIntoGUI also accepts.
            if (connString.Contains("Integrated Security=True"))
            {
                connString = connString.Replace("Integrated Security=True", "Integrated Security=SSPI");
            }
            return connString;
        }

        /// <summary>
        /// This handler and the ones like it below mark the page dirty only after loading has
        /// finished, so that filling the controls from stored settings does not count as an edit.
        /// </summary>
        public void COMBO_Database_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        public void RB_WindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        public void CB_Encryption_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        public void CB_TrustServerCertification_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Besides marking the page dirty, this enables the database list only while a server name
        /// is typed in.
        /// </summary>
        public void COMBO_Server_TextChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
                if (string.IsNullOrEmpty(this.COMBO_Server.Text))
                {
                    this.COMBO_Database.Enabled = false;
                }
                else
                {
                    this.COMBO_Database.Enabled = true;
                }
            }
        }

        public void COMBO_Database_TextChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        public void TEXTBOX_UserName_TextChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        public void TEXTBOX_Password_TextChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Setting Handled drops the key; control keys pass through so that Backspace and clipboard
        /// shortcuts still work in the port box.
        /// </summary>
        public void textBox_TCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and control keys are accepted.
            if (!(char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar)))
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        public void textBox_TCPPort_TextChanged(object sender, EventArgs e)
        {
            if (this.m_Init)
            {
                this.m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Disposes the designer container as well, when disposing is requested.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their localized text and layout from the resources and
        /// wires every event handler used above. RB_SQLServerAuth is checked here before its
        /// CheckedChanged handler is attached, so that handler does not run at this point, and the
        /// password box masks its characters.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropPageTrackingControl));
            this.LBL_Port = new System.Windows.Forms.Label();
            this.GB_ConnectDB = new System.Windows.Forms.GroupBox();
            this.groupBox_progress = new System.Windows.Forms.GroupBox();
            this.PROGRESSBAR = new System.Windows.Forms.ProgressBar();
            this.BTN_CancelSearch = new System.Windows.Forms.Button();
            this.LBL_HeaderText = new System.Windows.Forms.Label();
            this.COMBO_Server = new System.Windows.Forms.ComboBox();
            this.LBL_Searching = new System.Windows.Forms.Label();
            this.BTN_Refresh = new System.Windows.Forms.Button();
            this.GB_Settings = new System.Windows.Forms.GroupBox();
            this.textBox_TCPPort = new System.Windows.Forms.TextBox();
            this.CB_TrustServerCertification = new System.Windows.Forms.CheckBox();
            this.CB_Encryption = new System.Windows.Forms.CheckBox();
            this.COMBO_Database = new System.Windows.Forms.ComboBox();
            this.LBL_ServerName = new System.Windows.Forms.Label();
            this.LBL_DatabseName = new System.Windows.Forms.Label();
            this.GB_LogOnServer = new System.Windows.Forms.GroupBox();
            this.TEXTBOX_Password = new System.Windows.Forms.TextBox();
            this.TEXTBOX_UserName = new System.Windows.Forms.TextBox();
            this.LBL_Password = new System.Windows.Forms.Label();
            this.LBL_UserName = new System.Windows.Forms.Label();
            this.RB_SQLServerAuth = new System.Windows.Forms.RadioButton();
            this.RB_WindowsAuth = new System.Windows.Forms.RadioButton();
            this.CB_EnableDBConnect = new System.Windows.Forms.CheckBox();
            this.GB_ConnectDB.SuspendLayout();
            this.groupBox_progress.SuspendLayout();
            this.GB_Settings.SuspendLayout();
            this.GB_LogOnServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // LBL_Port
            // 
            resources.ApplyResources(this.LBL_Port, "LBL_Port");
            this.LBL_Port.Name = "LBL_Port";
            // 
            // GB_ConnectDB
            // 
            resources.ApplyResources(this.GB_ConnectDB, "GB_ConnectDB");
            this.GB_ConnectDB.Controls.Add(this.groupBox_progress);
            this.GB_ConnectDB.Controls.Add(this.BTN_CancelSearch);
            this.GB_ConnectDB.Controls.Add(this.LBL_HeaderText);
            this.GB_ConnectDB.Controls.Add(this.COMBO_Server);
            this.GB_ConnectDB.Controls.Add(this.LBL_Searching);
            this.GB_ConnectDB.Controls.Add(this.BTN_Refresh);
            this.GB_ConnectDB.Controls.Add(this.GB_Settings);
            this.GB_ConnectDB.Controls.Add(this.COMBO_Database);
            this.GB_ConnectDB.Controls.Add(this.LBL_ServerName);
            this.GB_ConnectDB.Controls.Add(this.LBL_DatabseName);
            this.GB_ConnectDB.Controls.Add(this.GB_LogOnServer);
            this.GB_ConnectDB.Name = "GB_ConnectDB";
            this.GB_ConnectDB.TabStop = false;
            // 
            // groupBox_progress
            // 
            resources.ApplyResources(this.groupBox_progress, "groupBox_progress");
            this.groupBox_progress.Controls.Add(this.PROGRESSBAR);
            this.groupBox_progress.Name = "groupBox_progress";
            this.groupBox_progress.TabStop = false;
            // 
            // PROGRESSBAR
            // 
            resources.ApplyResources(this.PROGRESSBAR, "PROGRESSBAR");
            this.PROGRESSBAR.BackColor = System.Drawing.SystemColors.Control;
            this.PROGRESSBAR.Name = "PROGRESSBAR";
            this.PROGRESSBAR.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // BTN_CancelSearch
            // 
            resources.ApplyResources(this.BTN_CancelSearch, "BTN_CancelSearch");
            this.BTN_CancelSearch.Name = "BTN_CancelSearch";
            this.BTN_CancelSearch.UseVisualStyleBackColor = true;
            this.BTN_CancelSearch.Click += new System.EventHandler(this.BTN_CancelSearch_Click);
            // 
            // LBL_HeaderText
            // 
            resources.ApplyResources(this.LBL_HeaderText, "LBL_HeaderText");
            this.LBL_HeaderText.Name = "LBL_HeaderText";
            // 
            // COMBO_Server
            // 
            resources.ApplyResources(this.COMBO_Server, "COMBO_Server");
            this.COMBO_Server.FormattingEnabled = true;
            this.COMBO_Server.Name = "COMBO_Server";
            this.COMBO_Server.SelectedIndexChanged += new System.EventHandler(this.COMBO_Server_SelectedIndexChanged);
            this.COMBO_Server.TextChanged += new System.EventHandler(this.COMBO_Server_TextChanged);
            // 
            // LBL_Searching
            // 
            resources.ApplyResources(this.LBL_Searching, "LBL_Searching");
            this.LBL_Searching.Name = "LBL_Searching";
            // 
            // BTN_Refresh
            // 
            resources.ApplyResources(this.BTN_Refresh, "BTN_Refresh");
            this.BTN_Refresh.Name = "BTN_Refresh";
            this.BTN_Refresh.UseVisualStyleBackColor = true;
            this.BTN_Refresh.Click += new System.EventHandler(this.BTN_Refresh_Click);
            // 
            // GB_Settings
            // 
            resources.ApplyResources(this.GB_Settings, "GB_Settings");
            this.GB_Settings.Controls.Add(this.textBox_TCPPort);
            this.GB_Settings.Controls.Add(this.LBL_Port);
            this.GB_Settings.Controls.Add(this.CB_TrustServerCertification);
            this.GB_Settings.Controls.Add(this.CB_Encryption);
            this.GB_Settings.Name = "GB_Settings";
            this.GB_Settings.TabStop = false;
            // 
            // textBox_TCPPort
            // 
            resources.ApplyResources(this.textBox_TCPPort, "textBox_TCPPort");
            this.textBox_TCPPort.Name = "textBox_TCPPort";
            this.textBox_TCPPort.TextChanged += new System.EventHandler(this.textBox_TCPPort_TextChanged);
            this.textBox_TCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_TCPPort_KeyPress);
            // 
            // CB_TrustServerCertification
            // 
            resources.ApplyResources(this.CB_TrustServerCertification, "CB_TrustServerCertification");
            this.CB_TrustServerCertification.Name = "CB_TrustServerCertification";
            this.CB_TrustServerCertification.UseVisualStyleBackColor = true;
            this.CB_TrustServerCertification.CheckedChanged += new System.EventHandler(this.CB_TrustServerCertification_CheckedChanged);
            // 
            // CB_Encryption
            // 
            resources.ApplyResources(this.CB_Encryption, "CB_Encryption");
            this.CB_Encryption.Name = "CB_Encryption";
            this.CB_Encryption.UseVisualStyleBackColor = true;
            this.CB_Encryption.CheckedChanged += new System.EventHandler(this.CB_Encryption_CheckedChanged);
            // 
            // COMBO_Database
            // 
            resources.ApplyResources(this.COMBO_Database, "COMBO_Database");
            this.COMBO_Database.FormattingEnabled = true;
            this.COMBO_Database.Name = "COMBO_Database";
            this.COMBO_Database.SelectedIndexChanged += new System.EventHandler(this.COMBO_Database_SelectedIndexChanged);
            this.COMBO_Database.TextChanged += new System.EventHandler(this.COMBO_Database_TextChanged);
            // 
            // LBL_ServerName
            // 
            resources.ApplyResources(this.LBL_ServerName, "LBL_ServerName");
            this.LBL_ServerName.Name = "LBL_ServerName";
            // 
            // LBL_DatabseName
            // 
            resources.ApplyResources(this.LBL_DatabseName, "LBL_DatabseName");
            this.LBL_DatabseName.Name = "LBL_DatabseName";
            // 
            // GB_LogOnServer
            // 
            resources.ApplyResources(this.GB_LogOnServer, "GB_LogOnServer");
            this.GB_LogOnServer.Controls.Add(this.TEXTBOX_Password);
            this.GB_LogOnServer.Controls.Add(this.TEXTBOX_UserName);
            this.GB_LogOnServer.Controls.Add(this.LBL_Password);
            this.GB_LogOnServer.Controls.Add(this.LBL_UserName);
            this.GB_LogOnServer.Controls.Add(this.RB_SQLServerAuth);
            this.GB_LogOnServer.Controls.Add(this.RB_WindowsAuth);
            this.GB_LogOnServer.Name = "GB_LogOnServer";
            this.GB_LogOnServer.TabStop = false;
            // 
            // TEXTBOX_Password
            // 
            resources.ApplyResources(this.TEXTBOX_Password, "TEXTBOX_Password");
            this.TEXTBOX_Password.Name = "TEXTBOX_Password";
            this.TEXTBOX_Password.UseSystemPasswordChar = true;
            this.TEXTBOX_Password.TextChanged += new System.EventHandler(this.TEXTBOX_Password_TextChanged);
            // 
            // TEXTBOX_UserName
            // 
            resources.ApplyResources(this.TEXTBOX_UserName, "TEXTBOX_UserName");
            this.TEXTBOX_UserName.Name = "TEXTBOX_UserName";
            this.TEXTBOX_UserName.TextChanged += new System.EventHandler(this.TEXTBOX_UserName_TextChanged);
            // 
            // LBL_Password
            // 
            resources.ApplyResources(this.LBL_Password, "LBL_Password");
            this.LBL_Password.Name = "LBL_Password";
            // 
            // LBL_UserName
            // 
            resources.ApplyResources(this.LBL_UserName, "LBL_UserName");
            this.LBL_UserName.Name = "LBL_UserName";
            // 
            // RB_SQLServerAuth
            // 
            resources.ApplyResources(this.RB_SQLServerAuth, "RB_SQLServerAuth");
            this.RB_SQLServerAuth.Checked = true;
            this.RB_SQLServerAuth.Name = "RB_SQLServerAuth";
            this.RB_SQLServerAuth.TabStop = true;
            this.RB_SQLServerAuth.UseVisualStyleBackColor = true;
            this.RB_SQLServerAuth.CheckedChanged += new System.EventHandler(this.RB_SQLServerAuth_CheckedChanged);
            // 
            // RB_WindowsAuth
            // 
            resources.ApplyResources(this.RB_WindowsAuth, "RB_WindowsAuth");
            this.RB_WindowsAuth.Name = "RB_WindowsAuth";
            this.RB_WindowsAuth.UseVisualStyleBackColor = true;
            this.RB_WindowsAuth.CheckedChanged += new System.EventHandler(this.RB_WindowsAuth_CheckedChanged);
            // 
            // CB_EnableDBConnect
            // 
            resources.ApplyResources(this.CB_EnableDBConnect, "CB_EnableDBConnect");
            this.CB_EnableDBConnect.Name = "CB_EnableDBConnect";
            this.CB_EnableDBConnect.UseVisualStyleBackColor = true;
            this.CB_EnableDBConnect.CheckedChanged += new System.EventHandler(this.CB_EnableDBConnect_CheckedChanged);
            // 
            // PropPageTrackingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.GB_ConnectDB);
            this.Controls.Add(this.CB_EnableDBConnect);
            this.Name = "PropPageTrackingControl";
            this.GB_ConnectDB.ResumeLayout(false);
            this.GB_ConnectDB.PerformLayout();
            this.groupBox_progress.ResumeLayout(false);
            this.GB_Settings.ResumeLayout(false);
            this.GB_Settings.PerformLayout();
            this.GB_LogOnServer.ResumeLayout(false);
            this.GB_LogOnServer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
