/*
 * Shows one server's EVTANEX registry settings, tracking status and directory printers in two
 * collapsible panels, and lets the user add, renumber and delete printers. Setting Server loads
 * both panels. Each refresh goes through RunRefresh, which fills a RefreshData either on the UI
 * thread (silent units) or on a BackgroundWorker behind a modal progress form; ShowRefreshData
 * then moves that data into the lists. The directory connection is shared state: a printer read
 * replaces m_LdapConnection and hands it to the view node, and the add, change and delete actions
 * use it. Initialize joins the node's refresh event and restores the panel state that
 * SaveCollPanelStatus writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;
using DalroTo.Common.UIComponents;
using DalroTo.Common.UIComponents.ObjectPicker;
using DalroTo.Cyrarix.Controls;
using DalroTo.VelmeBex.EVTANEX.ContextMenu;
using DalroTo.VelmeBex.EVTANEX.GUI;
using DalroTo.VelmeBex.EVTANEX.PropertyPages;

namespace DalroTo.VelmeBex.EVTANEX
{
    /// <summary>
    /// The main view of the snap-in: a settings panel with the stored settings and the tracking
    /// status, and a printer panel with the printers of the directory. Both are refreshed on a
    /// background worker behind a progress form; the silent refreshes run without it.
    /// </summary>
    public class PPMainControl : UserControl, IFormViewControl
    {
        #region Variables

        private Logger logger = new Logger("PPMainControl");

        private const string REGKEY_EVTANEX = @"Software\Dalroto\EVTANEX";

        /// <summary>
        /// The server name passed to the tracking and port checks and to the directory connection;
        /// it is set only through Server.
        /// </summary>
        private string m_Server;
        private PPViewNode m_PPViewNode;
        /// <summary>
        /// Null until a printer read connects, and set back to null by a read that cannot connect;
        /// ShowAddDialog and ShowDeleteDialog refuse to run without it.
        /// </summary>
        private LdapConnection m_LdapConnection;
        private ContextMenus m_ContextMenus;

        private CollapsiblePanel m_PanelSettings;
        private CollapsiblePanel m_PanelPrinters;
        private ListView m_ListSettings;
        private ListView m_ListPrinters;
        private System.Windows.Forms.ContextMenu m_CMPrinters;
        private System.Windows.Forms.ContextMenu m_CMPrinterItem;

        /// <summary>
        /// Both are recreated for every non-silent refresh; the cancel handler reaches the current
        /// worker through m_BwWorker.
        /// </summary>
        private BackgroundWorker m_BwWorker;
        private FormProgress m_FrmProgress;

        /// <summary>
        /// The sort column and direction survive refreshes, because ShowRefreshData reapplies them
        /// to the new items.
        /// </summary>
        private int m_LastSortColumn = 0;
        // CompareListViewItems sorts larger values first unless reversed: the list starts ascending.
        private bool m_SortReverse = true;

        #endregion

        #region Refresh data

        /// <summary>
        /// What a refresh has read; filled on the worker thread and shown on the UI thread.
        /// </summary>
        private class RefreshData
        {
            public REFRESHUNIT Unit;
            /// <summary>
            /// Settings and Printers stay null for a part the unit does not cover, which tells
            /// ShowRefreshData to leave that panel as it is.
            /// </summary>
            public List<string[]> Settings;
            public List<ListViewItem> Printers;
            /// <summary>
            /// The connection opened by the read; null when it could not connect.
            /// </summary>
            public LdapConnection Connection;
            /// <summary>
            /// Created up front so the readers can append messages without a null check;
            /// ShowRefreshData shows them only after both lists are filled.
            /// </summary>
            public List<string> Errors = new List<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The server the view works on; the view sets it last when it initializes, and the
        /// control then loads both panels.
        /// </summary>
        public string Server
        {
            get { return m_Server; }
            set
            {
                m_Server = value;
                // Every assignment, even of the same name, reloads both panels synchronously on
                // the UI thread.
                LoadData();
            }
        }

        #endregion

        #region Constructor and initialization

        public PPMainControl()
        {
            m_ContextMenus = new ContextMenus(this);

            m_ListSettings = new ListView();
            m_ListSettings.View = View.Details;
            m_ListSettings.FullRowSelect = true;
            // Settings rows are not sortable; only the printer list reacts to header clicks.
            m_ListSettings.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            m_ListSettings.Columns.Add(LocalizedResources.GetString("HEADER_ServerSettings"), 220);
            m_ListSettings.Columns.Add(string.Empty, 400);
            m_ListSettings.Height = 300;
            m_ListSettings.ContextMenu = m_ContextMenus.InitCMEditSettings();

            m_ListPrinters = new ListView();
            m_ListPrinters.View = View.Details;
            m_ListPrinters.FullRowSelect = true;
            // Column 0 holds the numeric printer ID that GetExistingIDs and GetNextPrinterID
            // parse; column 1 holds the name used in messages.
            m_ListPrinters.Columns.Add("ID", 60);
            m_ListPrinters.Columns.Add("Name", 200);
            m_ListPrinters.Columns.Add("Driver", 180);
            m_ListPrinters.Columns.Add("Location", 120);
            m_ListPrinters.Columns.Add("Comment", 160);
            m_ListPrinters.Height = 260;
            m_ListPrinters.ColumnClick += new ColumnClickEventHandler(OnListPrinters_ColumnClick);
            // OnListPrinters_MouseUp uses a hit test to choose between the two printer menus on
            // right-click.
            m_ListPrinters.MouseUp += new MouseEventHandler(OnListPrinters_MouseUp);
            m_CMPrinters = m_ContextMenus.InitCMPrinters();
            m_CMPrinterItem = m_ContextMenus.InitCMPrinterItem();

            m_PanelSettings = CreatePanel(LocalizedResources.GetString("COLLAPSIBLEPANEL_Settings"), m_ListSettings);
            // The tag string is what OnPanel_TaskClicked switches on; a new task needs a matching
            // case there.
            m_PanelSettings.AddTask(new CollapsiblePanel.Task(Properties.Resources.PropertiesHS, LocalizedResources.GetString("ACTION_EditSettings"), "EditSettings"));
            m_PanelSettings.AddTask(new CollapsiblePanel.Task(Properties.Resources.Refresh, LocalizedResources.GetString("ACTION_RefreshAll"), "RefreshAll"));

            m_PanelPrinters = CreatePanel(LocalizedResources.GetString("COLLAPSIBLEPANEL_PersonalPrinter"), m_ListPrinters);
            m_PanelPrinters.AddTask(new CollapsiblePanel.Task(Properties.Resources.addprinter, LocalizedResources.GetString("ACTION_AddPrinters"), "AddPrinters"));
            m_PanelPrinters.AddTask(new CollapsiblePanel.Task(Properties.Resources.changeid, LocalizedResources.GetString("ACTION_EditPrinters"), "EditPrinters"));
            m_PanelPrinters.AddTask(new CollapsiblePanel.Task(Properties.Resources.delete, LocalizedResources.GetString("ACTION_DeletePrinters"), "DeletePrinters"));

            this.AutoScroll = true;
            this.BackColor = Color.White;
            this.ContextMenu = m_ContextMenus.InitCMResultPane();
            // Docked controls stack in reverse order of adding: the settings panel stays on top.
            this.Controls.Add(m_PanelPrinters);
            this.Controls.Add(m_PanelSettings);
        }

        private CollapsiblePanel CreatePanel(string title, Control content)
        {
            CollapsiblePanel panel = new CollapsiblePanel();
            panel.BoldText = title;
            panel.NormalText = string.Empty;
            panel.HelpText = string.Empty;
            panel.Dock = DockStyle.Top;
            panel.ShowHelpGlyph = false;
            // The list sits below the header; the panel keeps the height of both.
            content.SetBounds(1, panel.PanelHeaderHeight + 1, 640, content.Height);
            // The list starts 640 wide, and the left and right anchors then stretch it with the
            // panel.
            content.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel.Controls.Add(content);
            // For example, the settings list of height 300 gives a minimum of the header height
            // plus 304 pixels, so the docked panel cannot shrink below its list.
            panel.MinimumSize = new Size(0, panel.PanelHeaderHeight + content.Height + 4);
            panel.TaskClicked += new CollapsiblePanel.PanelTaskClickedEventHandler(OnPanel_TaskClicked);
            return panel;
        }

        /// <summary>
        /// Called by the console when the view is created: joins the node's refresh event and
        /// restores the collapsed state of the panels.
        /// </summary>
        public void Initialize(FormView view)
        {
            // The cast assumes the form view belongs to a PPViewNode; the node is kept for its
            // refresh code, its property sheet and the directory connection.
            m_PPViewNode = (PPViewNode)view.ScopeNode;
            m_PPViewNode.RefreshEvent += new EventHandler(OnRefreshEvent);

            RegistryKey key = Registry.CurrentUser.OpenSubKey(REGKEY_EVTANEX);
            if (key != null)
            {
                // Only a stored 1 collapses a panel; a missing value reads as 0 and leaves the
                // panel open.
                if (Convert.ToInt32(key.GetValue("SettingsPanelCollapsed", 0)) == 1) m_PanelSettings.Collapse();
                if (Convert.ToInt32(key.GetValue("PrinterPanelCollapsed", 0)) == 1) m_PanelPrinters.Collapse();
                key.Close();
            }
        }

        /// <summary>
        /// Loads both panels and warns about port monitor ports that have no configuration.
        /// </summary>
        private void LoadData()
        {
            // When the check fails it has already shown its message, and both lists stay as they
            // were.
            if (CheckIfAdminAndRegistry())
            {
                // Both silent units read on the UI thread, one after the other, before the port
                // check runs.
                RunRefresh(REFRESHUNIT.REFRESH_SILENT_Settings);
                RunRefresh(REFRESHUNIT.REFRESH_SILENT_Printers);

                if (!HelperClass.CheckPortConfigurations(m_Server))
                {
                    ShowMessage(LocalizedResources.GetString("WARNING_FoundUncofiguredPort"));
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// True when the user is an administrator and the EVTANEX key exists; otherwise shows
        /// FAIL_ReadRegistry and returns false.
        /// </summary>
        public static bool CheckIfAdminAndRegistry()
        {
            // Both conditions are evaluated before the combined test, so the log line below can
            // report each of them.
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            RegistryKey key = Registry.LocalMachine.OpenSubKey(REGKEY_EVTANEX);
            if (isAdmin && key != null)
            {
                key.Close();
                return true;
            }

            // A static method cannot use the instance logger, so it creates its own with the same
            // name.
            new Logger("PPMainControl").Error("EVTANEX CheckIfAdminAndRegistry: administrator {0}, registry key found {1}.", isAdmin, key != null);
            MessageBox.Show(LocalizedResources.GetString("FAIL_ReadRegistry"), LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
            return false;
        }

        public void RemoveEventHandler(SyncStatus status)
        {
            if (m_PPViewNode != null)
            {
                // Removal works with a new delegate because delegates compare equal by target and
                // method.
                m_PPViewNode.RefreshEvent -= new EventHandler(OnRefreshEvent);
            }
        }

        /// <summary>
        /// Keeps the collapsed state of both panels for the next start.
        /// </summary>
        public void SaveCollPanelStatus()
        {
            // CreateSubKey opens the per-user key or creates it; the values are the DWORD 1 or 0
            // that Initialize reads back.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(REGKEY_EVTANEX);
            key.SetValue("SettingsPanelCollapsed", m_PanelSettings.IsCollapsed ? 1 : 0, RegistryValueKind.DWord);
            key.SetValue("PrinterPanelCollapsed", m_PanelPrinters.IsCollapsed ? 1 : 0, RegistryValueKind.DWord);
            key.Close();
        }

        public void ShowEditSettingsPropPage()
        {
            m_PPViewNode.ShowPropertySheet(LocalizedResources.GetString("PROPPAGE_Name"));
        }

        public void RefreshEditSettings()
        {
            RunRefresh(REFRESHUNIT.REFRESH_Settings);
        }

        public void RefreshPrinters()
        {
            RunRefresh(REFRESHUNIT.REFRESH_Printers);
        }

        public void RefreshAll()
        {
            RunRefresh(REFRESHUNIT.REFRESH_All);
        }

        /// <summary>
        /// Adds local printers of the spooler or network printers of the directory, each with a
        /// new ID that no listed printer has.
        /// </summary>
        public void ShowAddDialog()
        {
            // Checked before any dialog opens, so the user is not asked to pick printers that
            // could not be stored.
            if (m_LdapConnection == null)
            {
                ShowMessage(LocalizedResources.GetString("FAIL_ConnectADAM"));
                return;
            }

            LocalOrNetworkPrinter localOrNetwork = new LocalOrNetworkPrinter();
            if (localOrNetwork.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            List<string[]> newPrinters = new List<string[]>();
            if (localOrNetwork.LocalPrinter)
            {
                LocalPrinterDialog localPrinterDialog = new LocalPrinterDialog(m_Server, m_ListPrinters.Items);
                if (localPrinterDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                newPrinters.AddRange(localPrinterDialog.ListSelectedPrinter);
            }
            else
            {
                // A null result ends the add without changes.
                List<DirectoryEntry> entries = new PrinterPicker().ShowPrinterPicker(this.Handle);
                if (entries == null)
                {
                    return;
                }
                foreach (DirectoryEntry entry in entries)
                {
                    // Network printers get the same five columns as list rows, with the ID slot
                    // left null until the loop below fills it; a missing directory property
                    // becomes an empty string.
                    newPrinters.Add(new string[] { null, GetEntryValue(entry, "uNCName"), GetEntryValue(entry, "driverName"),
                        GetEntryValue(entry, "location"), GetEntryValue(entry, "description") });
                }
            }

            // IDs are taken from the listed rows, not from the directory, and nextID moves on only
            // when a printer is really added. For example, with listed IDs 3 and 7 and three new
            // printers where the second already exists, the first gets 8, the second is reported,
            // and the third gets 9.
            int nextID = GetNextPrinterID();
            List<string> existing = new List<string>();
            foreach (string[] printer in newPrinters)
            {
                printer[0] = nextID.ToString();
                ListViewItem item = new ListViewItem(printer);
                int existingID;
                int ret = m_LdapConnection.AddPrinterToAdam(item, out existingID);
                if (ret == -1)
                {
                    // The failed add armed the random name suffix; the second try uses it.
                    ret = m_LdapConnection.AddPrinterToAdam(item, out existingID);
                }

                if (ret == 1)
                {
                    nextID++;
                }
                else if (ret == 0)
                {
                    existing.Add(string.Format(LocalizedResources.GetString("WARNING_PrinterExists"), printer[1], existingID));
                }
                else
                {
                    // Any other result, including a second -1, is reported as a name with an
                    // unusable character.
                    ShowMessage(string.Format(LocalizedResources.GetString("FAIL_PrinterHasUnusableCharacter"), printer[1]));
                }
            }

            // One existing printer gets its own message; several are joined under a count line, so
            // only one box appears.
            if (existing.Count == 1)
            {
                ShowMessage(existing[0]);
            }
            else if (existing.Count > 1)
            {
                ShowMessage(string.Format(LocalizedResources.GetString("WARNING_CountPrinterExists"), existing.Count) + Environment.NewLine + string.Join(Environment.NewLine, existing.ToArray()));
            }

            // The list is read again even when nothing was added, so its rows come from the
            // directory once more.
            RunRefresh(REFRESHUNIT.REFRESH_SILENT_Printers);
        }

        /// <summary>
        /// Changes the ID of the one selected printer.
        /// </summary>
        public void ShowChangeID()
        {
            if (m_ListPrinters.SelectedItems.Count == 0)
            {
                ShowMessage(LocalizedResources.GetString("FAIL_SelectRow"));
                return;
            }
            if (m_ListPrinters.SelectedItems.Count > 1)
            {
                ShowMessage(LocalizedResources.GetString("FAIL_SelectOneRow"));
                return;
            }

            ListViewItem item = m_ListPrinters.SelectedItems[0];
            PrinterIDControl printerIDControl = new PrinterIDControl(item.SubItems[1].Text);
            // The dialog receives the IDs of all listed rows, taken before the change.
            printerIDControl.ListExistingIDs = GetExistingIDs().ToArray();
            printerIDControl.ID = item.SubItems[0].Text;
            if (printerIDControl.ShowDialog(this) == DialogResult.OK)
            {
                // The change is made on a clone, so the shown row keeps its old ID unless the
                // directory accepts the change and the silent refresh reads the list again.
                ListViewItem changed = (ListViewItem)item.Clone();
                changed.SubItems[0].Text = printerIDControl.ID;
                if (m_LdapConnection.EditPrinterInAdam(changed))
                {
                    RunRefresh(REFRESHUNIT.REFRESH_SILENT_Printers);
                }
            }
        }

        /// <summary>
        /// Deletes the printers checked in the delete dialog.
        /// </summary>
        public void ShowDeleteDialog()
        {
            if (m_LdapConnection == null)
            {
                ShowMessage(LocalizedResources.GetString("FAIL_ConnectADAM"));
                return;
            }

            // The dialog receives the current rows and the connection; on OK the list is read
            // again from the directory.
            DeletePrinterDialog deletePrinterDialog = new DeletePrinterDialog(m_ListPrinters.Items, m_LdapConnection);
            if (deletePrinterDialog.ShowDialog(this) == DialogResult.OK)
            {
                RunRefresh(REFRESHUNIT.REFRESH_SILENT_Printers);
            }
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Code 2 is the console's Refresh verb, code 3 follows an applied property page.
        /// </summary>
        private void OnRefreshEvent(object sender, EventArgs e)
        {
            switch (m_PPViewNode.RefreshWhat)
            {
                case 2:
                    RunRefresh(REFRESHUNIT.REFRESH_All);
                    break;
                // Code 3 reads both parts without the progress form, as two separate synchronous
                // reads.
                case 3:
                    RunRefresh(REFRESHUNIT.REFRESH_SILENT_Settings);
                    RunRefresh(REFRESHUNIT.REFRESH_SILENT_Printers);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads what the unit covers; the silent units read on this thread, the others on a
        /// background worker while the progress form is shown.
        /// </summary>
        private void RunRefresh(REFRESHUNIT unit)
        {
            logger.Info("EVTANEX RunRefresh: {0}", unit);
            // Silent units pass a null worker, so the connection is built without one.
            if (unit == REFRESHUNIT.REFRESH_SILENT_Settings || unit == REFRESHUNIT.REFRESH_SILENT_Printers)
            {
                ShowRefreshData(ReadData(unit, null));
                return;
            }

            m_BwWorker = new BackgroundWorker();
            m_BwWorker.WorkerSupportsCancellation = true;
            m_BwWorker.DoWork += new DoWorkEventHandler(OnBackgroundWorker_DoWork);
            m_BwWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorker_RunWorkerCompleted);

            m_FrmProgress = new FormProgress();
            m_FrmProgress.ButtonText = LocalizedResources.GetString("PROGRESS_CancelBtn");
            m_FrmProgress.Text = LocalizedResources.GetString("PROGRESS_PleaseWait");
            // REFRESH_Settings and REFRESH_Printers have their own title; REFRESH_All and any
            // other unit use PROGRESS_RefreshData.
            m_FrmProgress.TitleText = LocalizedResources.GetString(unit == REFRESHUNIT.REFRESH_Settings ? "PROGRESS_RefreshSettings"
                : unit == REFRESHUNIT.REFRESH_Printers ? "PROGRESS_RefreshPrinters" : "PROGRESS_RefreshData");
            m_FrmProgress.ProgressBarStyle = ProgressBarStyle.Marquee;
            m_FrmProgress.CancelButtonPressedEvent += new EventHandler(OnFormProgress_CancelButtonPressedEvent);

            // The worker starts before the modal form is shown. RunWorkerCompleted is posted to
            // this UI thread and handled only once ShowDialog pumps messages, so DelayedClose
            // cannot reach the form before it is shown. ShowDialog blocks here until that close.
            m_BwWorker.RunWorkerAsync(unit);
            m_FrmProgress.ShowDialog(this);
        }

        private void OnBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; an exception thrown here arrives as e.Error in the
            // completed handler.
            e.Result = ReadData((REFRESHUNIT)e.Argument, (BackgroundWorker)sender);
        }

        private void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. The form is closed first whatever the outcome. Error is
            // tested before Result because reading Result of a failed run throws; a failed or
            // cancelled run leaves both lists unchanged.
            m_FrmProgress.DelayedClose(DialogResult.OK);
            if (e.Error != null)
            {
                logger.Error("EVTANEX RunRefresh: {0}", e.Error);
                ShowMessage(e.Error.Message);
            }
            else if (!e.Cancelled && e.Result != null)
            {
                ShowRefreshData((RefreshData)e.Result);
            }
        }

        private void OnFormProgress_CancelButtonPressedEvent(object sender, EventArgs e)
        {
            if (m_BwWorker != null)
            {
                // CancelAsync only raises CancellationPending; stopping the read is up to the code
                // that received the worker.
                m_BwWorker.CancelAsync();
            }
        }

        private RefreshData ReadData(REFRESHUNIT unit, BackgroundWorker worker)
        {
            RefreshData data = new RefreshData();
            data.Unit = unit;
            // A settings unit reads only settings, a printers unit reads only printers, and
            // REFRESH_All reads both; for example, REFRESH_SILENT_Printers leaves Settings null.
            if (unit != REFRESHUNIT.REFRESH_Printers && unit != REFRESHUNIT.REFRESH_SILENT_Printers)
            {
                data.Settings = ReadSettings(data.Errors);
            }
            if (unit != REFRESHUNIT.REFRESH_Settings && unit != REFRESHUNIT.REFRESH_SILENT_Settings)
            {
                ReadPrinters(data, worker);
            }
            return data;
        }

        private void ShowRefreshData(RefreshData data)
        {
            if (data.Settings != null)
            {
                // BeginUpdate and EndUpdate keep the list from redrawing for every added row.
                m_ListSettings.BeginUpdate();
                m_ListSettings.Items.Clear();
                foreach (string[] row in data.Settings)
                {
                    m_ListSettings.Items.Add(new ListViewItem(row));
                }
                m_ListSettings.EndUpdate();
            }

            if (data.Printers != null)
            {
                // The connection is taken over even when it is null, so after a failed connect the
                // add and delete actions refuse to run; the view node gets the same connection.
                m_LdapConnection = data.Connection;
                if (m_PPViewNode != null)
                {
                    m_PPViewNode.LDAPConnection = m_LdapConnection;
                }
                m_ListPrinters.BeginUpdate();
                m_ListPrinters.Items.Clear();
                m_ListPrinters.Items.AddRange(data.Printers.ToArray());
                // The sort chosen before the refresh is reapplied to the new items; the second
                // argument is true only for the ID column.
                m_ListPrinters.ListViewItemSorter = new CompareListViewItems(m_LastSortColumn, m_LastSortColumn == 0, m_SortReverse);
                m_ListPrinters.EndUpdate();
            }

            // Messages come after both lists are updated, one box per message.
            foreach (string error in data.Errors)
            {
                ShowMessage(error);
            }
        }

        /// <summary>
        /// The rows of the settings panel: the EVTANEX values and the tracking rows.
        /// </summary>
        private List<string[]> ReadSettings(List<string> errors)
        {
            List<string[]> rows = new List<string[]>();
            RegistryKey key = Registry.LocalMachine.OpenSubKey(REGKEY_EVTANEX);
            // Without the key the panel is emptied and shows no tracking rows either, because this
            // returns before reading them.
            if (key == null)
            {
                errors.Add(LocalizedResources.GetString("FAIL_ReadRegistry"));
                return rows;
            }

            using (key)
            {
                RegistryKey barCode = key.OpenSubKey("BarCodeScan");
                RegistryKey seccOS = key.OpenSubKey("SeccOS");
                // A value of 0 means print jobs are never deleted; any other number, such as 30,
                // is put into VALUE_DeletingTimeFormat.
                int maxPrintJobAge = Convert.ToInt32(key.GetValue("MaxPrintJobAge", 0));

                AddRow(rows, "SETTING_JobPath", Convert.ToString(key.GetValue("JobPath", string.Empty)));
                AddRow(rows, "SETTING_BrowseName", Convert.ToString(key.GetValue("IISAuthUser", string.Empty)));
                // Passwords and the PIN are not shown, only whether they are set.
                AddRow(rows, "SETTING_BrowsePWD", GetSetText(key, "IISAuthPwd"));
                AddRow(rows, "SETTING_MaxPrintJobAge", maxPrintJobAge == 0 ? LocalizedResources.GetString("VALUE_NeverDeletePrintJobs")
                    : string.Format(LocalizedResources.GetString("VALUE_DeletingTimeFormat"), maxPrintJobAge));
                AddRow(rows, "SETTING_LdapUrl", Convert.ToString(key.GetValue("LdapUrl", string.Empty)));
                AddRow(rows, "SETTING_LdapName", Convert.ToString(key.GetValue("LdapUser", string.Empty)));
                AddRow(rows, "SETTING_LdapPwd", GetSetText(key, "LdapPwd"));
                AddRow(rows, "SETTING_DefaultUserPIN", GetSetText(key, "DefaultUserPIN"));
                AddRow(rows, "SETTING_BarCodeScan", GetActivateText(barCode));
                // Missing subkeys are allowed: the activate rows then read as deactivated and the
                // mail server as empty.
                AddRow(rows, "SETTING_MailServer", barCode == null ? string.Empty : Convert.ToString(barCode.GetValue("Mailserver", string.Empty)));
                AddRow(rows, "SETTING_SeccOS", GetActivateText(seccOS));
            }

            // The tracking rows come from WMI on m_Server and are read after the registry key has
            // been disposed.
            string[] tracking = ReadTrackingInfo();
            AddRow(rows, "STRING_Status", tracking[(int)TRACKING_INFO.INFO_STATUS]);
            AddRow(rows, "STRING_DatabaseServer", tracking[(int)TRACKING_INFO.INFO_SERVER]);
            AddRow(rows, "STRING_Database", tracking[(int)TRACKING_INFO.INFO_DATABASE]);
            return rows;
        }

        /// <summary>
        /// The tracking rows, indexed by TRACKING_INFO.
        /// </summary>
        private string[] ReadTrackingInfo()
        {
            // The array is sized by the number of TRACKING_INFO members and indexed by casting
            // them, which relies on their values running from 0 without gaps.
            string[] info = new string[Enum.GetValues(typeof(TRACKING_INFO)).Length];
            TRACKING_STATUS status = WMITrackingHelper.ReadTrackingStatus(m_Server);
            // The raw numeric status and the connection string are kept as well, though
            // ReadSettings shows only status, server and database.
            info[(int)TRACKING_INFO.INFO_INT_STATUS] = ((int)status).ToString();
            switch (status)
            {
                case TRACKING_STATUS.TRACKING_ON: info[(int)TRACKING_INFO.INFO_STATUS] = LocalizedResources.GetString("STRING_on"); break;
                case TRACKING_STATUS.TRACKING_OFF: info[(int)TRACKING_INFO.INFO_STATUS] = LocalizedResources.GetString("STRING_off"); break;
                case TRACKING_STATUS.TRACKING_NOTAVAILABLE: info[(int)TRACKING_INFO.INFO_STATUS] = LocalizedResources.GetString("STRING_notavailable"); break;
                case TRACKING_STATUS.TRACKING_VALUEUNKNOWN: info[(int)TRACKING_INFO.INFO_STATUS] = LocalizedResources.GetString("STRING_unknown"); break;
                // Any status outside the four known ones shows the error text.
                default: info[(int)TRACKING_INFO.INFO_STATUS] = LocalizedResources.GetString("STRING_Error"); break;
            }

            string connStr = WMITrackingHelper.GetTrackingConnectionString(m_Server);
            info[(int)TRACKING_INFO.INFO_CONNSTR] = connStr;
            // The parse must return at least two entries, server first; null entries become empty
            // strings.
            string[] serverAndDatabase = WMITrackingHelper.ParseServerAndDatabase(connStr);
            info[(int)TRACKING_INFO.INFO_SERVER] = serverAndDatabase[0] ?? string.Empty;
            info[(int)TRACKING_INFO.INFO_DATABASE] = serverAndDatabase[1] ?? string.Empty;
            return info;
        }

        /// <summary>
        /// Connects to the directory with the stored account and reads its printers.
        /// </summary>
        private void ReadPrinters(RefreshData data, BackgroundWorker worker)
        {
            // An empty list is set first, so that on any failure below ShowRefreshData still
            // clears the printer list and takes over the connection as it stands.
            data.Printers = new List<ListViewItem>();
            RegistryKey key = Registry.LocalMachine.OpenSubKey(REGKEY_EVTANEX);
            // Convert.ToString turns a missing value into an empty string, so a missing key and a
            // missing value both end in the error below.
            string ldapUrl = key == null ? null : Convert.ToString(key.GetValue("LdapUrl"));
            if (string.IsNullOrEmpty(ldapUrl))
            {
                data.Errors.Add(LocalizedResources.GetString("FAIL_NoADAMConnectionSaved"));
                return;
            }

            try
            {
                // The worker is null for silent refreshes; user and password come from the same
                // EVTANEX key as the URL.
                data.Connection = new LdapConnection(ldapUrl, Convert.ToString(key.GetValue("LdapUser")), Convert.ToString(key.GetValue("LdapPwd")), m_Server, worker);
            }
            catch (Exception ex)
            {
                logger.Error("EVTANEX ReadPrinters: {0}", ex);
                data.Errors.Add(LocalizedResources.GetString("FAIL_ConnectADAM") + Environment.NewLine + ex.Message);
                return;
            }
            finally
            {
                // The key is not null here, because a null key has already returned above.
                key.Close();
            }

            try
            {
                // A null list from the directory is treated as no printers.
                data.Printers = data.Connection.GetPrinterListFromAdam() ?? new List<ListViewItem>();
            }
            catch (Exception ex)
            {
                logger.Error("EVTANEX ReadPrinters: {0}", ex);
                data.Errors.Add(LocalizedResources.GetString("FAIL_ReadFromAdam") + Environment.NewLine + ex.Message);
            }
        }

        #endregion

        #region Helpers

        private static void AddRow(List<string[]> rows, string settingName, string value)
        {
            rows.Add(new string[] { LocalizedResources.GetString(settingName), value });
        }

        private static string GetSetText(RegistryKey key, string valueName)
        {
            // A missing value converts to an empty string and therefore reads as not set.
            return string.IsNullOrEmpty(Convert.ToString(key.GetValue(valueName)))
                ? LocalizedResources.GetString("VALUE_PINNotSET") : LocalizedResources.GetString("VALUE_PINSET");
        }

        private static string GetActivateText(RegistryKey key)
        {
            // A missing subkey or any Activate value other than 1 reads as deactivated.
            bool active = key != null && Convert.ToInt32(key.GetValue("Activate", 0)) == 1;
            return LocalizedResources.GetString(active ? "SETTING_AuthActivate" : "SETTING_AuthDeactivate");
        }

        private static string GetEntryValue(DirectoryEntry entry, string propertyName)
        {
            // Only the first value of a multi-valued property is used; an absent property gives an
            // empty string.
            return entry.Properties.Contains(propertyName) ? Convert.ToString(entry.Properties[propertyName][0]) : string.Empty;
        }

        private List<int> GetExistingIDs()
        {
            List<int> ids = new List<int>();
            foreach (ListViewItem item in m_ListPrinters.Items)
            {
                int id;
                // Rows whose ID is not a number are skipped.
                if (int.TryParse(item.SubItems[0].Text, out id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        private int GetNextPrinterID()
        {
            int max = 0;
            foreach (int id in GetExistingIDs())
            {
                max = Math.Max(max, id);
            }
            // The result is one above the highest listed ID, and gaps are not reused: IDs 3 and 7
            // give 8, and an empty list gives 1.
            return max + 1;
        }

        private void ShowMessage(string text)
        {
            MessageBox.Show(text, LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
        }

        #endregion

        #region Event handlers

        private void OnPanel_TaskClicked(CollapsiblePanel sender, CollapsiblePanel.Task task)
        {
            // The tags are the strings given in the constructor; an unknown tag does nothing.
            switch ((string)task.Tag)
            {
                case "EditSettings": ShowEditSettingsPropPage(); break;
                case "RefreshAll": RefreshAll(); break;
                case "AddPrinters": ShowAddDialog(); break;
                case "EditPrinters": ShowChangeID(); break;
                case "DeletePrinters": ShowDeleteDialog(); break;
            }
        }

        private void OnListPrinters_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column again flips the direction; clicking a different column
            // starts with m_SortReverse false.
            m_SortReverse = (e.Column == m_LastSortColumn) ? !m_SortReverse : false;
            m_LastSortColumn = e.Column;
            m_ListPrinters.ListViewItemSorter = new CompareListViewItems(e.Column, e.Column == 0, m_SortReverse);
            m_ListPrinters.Sort();
        }

        private void OnListPrinters_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A click on a row shows the item menu and a click on empty space shows the list
                // menu, at the mouse position.
                System.Windows.Forms.ContextMenu menu = m_ListPrinters.GetItemAt(e.X, e.Y) != null ? m_CMPrinterItem : m_CMPrinters;
                menu.Show(m_ListPrinters, e.Location);
            }
        }

        #endregion
    }
}
