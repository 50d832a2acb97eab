/*
 * Presents an MMC property page for general settings: IIS authentication user and password,
 * maximum print job age and a job directory, stored in three HKLM registry keys. On its first
 * activation it switches the sheet to the page index given to the constructor. OnApply runs
 * SetRegistryValues, which validates the input, turns the job path into a full path and creates
 * the directory on a BackgroundWorker while a modal progress form is shown. The worker's
 * completion closes that form, and the outcome is then read from fields the worker set. After a
 * successful write the port monitor is configured and the node refreshed.
 */
using Microsoft.ManagementConsole;
using System;
using System.Text;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using DalroTo.Cyrarix.Controls;
using Microsoft.ManagementConsole.Advanced;
using System.ComponentModel;
using DalroTo.Common.Logging;
using System.IO;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
    class PropPageGeneral : PropertyPage
    {
        #region members

        private delegate bool DirectoryExistsDelegate(string folder);

        private DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("PropPageGeneral");

        private string m_lastError = string.Empty;

        /// <summary>
        /// Set after the first activation so later tab switches don't jump back to m_ActivePage.
        /// </summary>
        private bool m_FirstLaunch = false;

        /// <summary>
        /// Index of the page to show first; applied only on the first OnSetActive.
        /// </summary>
        private int m_ActivePage = 0;

        private PropPageGeneralControl m_PropPageGeneralControl = null;

        private PPViewNode m_PPViewNode = null;

        private BackgroundWorker m_BwWorker = null;

        private FormProgress m_FrmProgress = null;

        private string m_JobPath = null;
        /// <summary>
        /// Outcome of the directory creation, written by the worker and read after the progress
        /// form closes; strCreateDirError holds the exception message when creation fails.
        /// </summary>
        private bool bCreateDir = false;
        private string strCreateDirError = null;
        /// <summary>
        /// Passed to the control's SetData on initialize.
        /// </summary>
        private bool m_enableApplyButton = false;

        #endregion

        #region constructors

        public PropPageGeneral(string TabName, PPViewNode node, int ActivePage, bool enableApplyButton)
        {

            this.Title = TabName;
            this.m_ActivePage = ActivePage;
            this.m_FirstLaunch = false;
            this.m_PPViewNode = node;
            this.m_enableApplyButton = enableApplyButton;
            this.m_PropPageGeneralControl = new PropPageGeneralControl(this, node.Server);
            this.Control = this.m_PropPageGeneralControl;
        }

        #endregion

        #region overrides

        protected override void OnSetActive()
        {
            if (this.m_FirstLaunch == false)
            {
                this.ParentSheet.SetActivePage(this.m_ActivePage);
            }
            this.m_FirstLaunch = true;
        }

        protected override void OnInitialize()
        {
            this.m_PropPageGeneralControl.SetData(this.m_enableApplyButton);
        }

        protected override bool OnOK()
        {
            return OnApply();
        }

        protected override bool OnApply()
        {
            if (this.Dirty == true)
            {

                PPMainControl.CheckIfAdminAndRegistry();

                // SetRegistryValues returns 0 for an error whose text is in m_lastError, -1 for an
                // error already shown to the user, and 1 for success.
                int retVal = this.SetRegistryValues();
                if (retVal == 0)
                {
                    MessageBoxParameters mb = new MessageBoxParameters();

                    mb.Caption = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGEBOX_HeaderText");
                    mb.Buttons = MessageBoxButtons.OK;

                    mb.Text = m_lastError;
                    ParentSheet.ShowDialog(mb);
                    m_lastError = string.Empty;
                    return false;
                }
                else if(retVal == -1)
                {
                    // The directory failure was already reported inside SetRegistryValues, so no
                    // second message is shown.
                    return false;
                }
                else
                {
                    int iPortMonitorConfig = -1;
                    // Port monitor configuration uses the IIS credentials just saved;
                    // iPortMonitorConfig receives a code that is put into the failure message.
                    if (!HelperClass.SetPortMonitorConfig(string.Empty, m_PropPageGeneralControl.IISAuthUser, m_PropPageGeneralControl.IISAuthPwd, out iPortMonitorConfig))
                    {
                        logger.Warn("EVTANEX PropertyPage::OnApply: Fail to set PortMonitorConfig.");
                        MessageBoxParameters mb = new MessageBoxParameters();

                        mb.Caption = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGEBOX_HeaderText");
                        mb.Text = string.Format(DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_SetPortMonitorConfig"), iPortMonitorConfig);
                        mb.Buttons = MessageBoxButtons.OK;
                        // The failure is reported, but unless the dialog result is No, apply
                        // continues and the node is refreshed.
                        if (ParentSheet.ShowDialog(mb) == DialogResult.No)
                        {
                            return false;
                        }
                    }
                    this.m_PPViewNode.StartRefresh();
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Validates the control's values and writes them. Checks run in order: job age, presence
        /// of all three keys, user name format, non-empty job path, directory creation; the first
        /// failing check returns before the remaining values are written. The job path is written
        /// before the IIS and age values, so an exception after that point leaves the new path
        /// stored.
        /// </summary>
        private int SetRegistryValues()
        {
            logger.Info("EVTANEX SetRegistryValues: Write new RegistrySettings General for Extension");

            MessageBoxParameters mb = new MessageBoxParameters();

            mb.Caption = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGEBOX_HeaderText");
            
            try
            {

                RegistryKey regTpMSISAPIExtension = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMSISAPIExtension", true);
                RegistryKey regTpMMC = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX", true);

                RegistryKey regTpMExt = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMExt", true);


                this.m_lastError = string.Empty;

                // The age check runs before any key is required, so it fails even when the keys
                // are missing.
                if (!m_PropPageGeneralControl.CheckMaxPrintJobAge())
                {
                    m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_MaxPrintJobAge");
                    return 0;
                }

                // All three keys must open; if any one is missing, nothing is written.
                if (regTpMExt != null && regTpMSISAPIExtension != null && regTpMMC != null)
                {
                    // The name is checked before the job path is stored, so a bad name writes
                    // nothing.
                    if (this.m_PropPageGeneralControl.CheckNameFormat() == false)
                    {
                        logger.Error("EVTANEX SetRegistryValues: " + this.m_PropPageGeneralControl.IISAuthUser + " incorrect Usernameformat.");
                        m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_IncorrectUserNameFormat");
                        return 0;
                    }
                    if (!string.IsNullOrEmpty(m_PropPageGeneralControl.JobPath))
                    {
                        // GetFullPath resolves a relative path against the process's current
                        // directory, so a typed "jobs" becomes an absolute path ending in \jobs; a
                        // malformed path throws and reaches the catch below.
                        string fullJobPath = System.IO.Path.GetFullPath(this.m_PropPageGeneralControl.JobPath);
						// The comparison ignores case, so only a change beyond letter case is
						// written back to the control and announced; the full path is used for the
						// writes either way.
						if (string.Compare(fullJobPath,m_PropPageGeneralControl.JobPath, true) != 0)
						{
							m_PropPageGeneralControl.JobPath = fullJobPath;
							
							mb.Buttons = MessageBoxButtons.OK;
                        
							mb.Icon = MessageBoxIcon.Information;
							mb.Text = "\"" + fullJobPath + "\"\n" + DalroTo.Common.Localization.LocalizedResources.GetString("INFO_ChangePath");
							ParentSheet.ShowDialog(mb);
						}
                        logger.Info("EVTANEX SetRegistryValues: Try to check if path exists ...");
                        InitProgressForm();
                        InitBackgroundWorker();
                        // The directory is created off the UI thread; ShowDialog on the progress
                        // form blocks here until RunWorkerCompleted closes it, so bCreateDir is
                        // read only after the worker has finished.
                        this.m_BwWorker.RunWorkerAsync(fullJobPath);
                        ParentSheet.ShowDialog(m_FrmProgress);


                        // CreateDirectory also succeeds when the directory already exists, so an
                        // existing folder passes this check.
                        if (bCreateDir == true)
                        {
                             regTpMExt.SetValue("JobPath", fullJobPath);
                             regTpMMC.SetValue("JobPath", fullJobPath);
                        }
                        else
                        {
                            mb.Buttons = MessageBoxButtons.OK;
                            mb.Icon = MessageBoxIcon.Error;
                            mb.Text = String.Format(DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_CreateJobDirectory"), strCreateDirError);
                            ParentSheet.ShowDialog(mb);
                            // Returns -1 because the message has already been shown here.
                            return -1;
                        }


                    }
                    else
                    {
                        m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_EmptyString");
                        return 0;
                    }
                    // A null password keeps the stored value; otherwise the encrypted password is
                    // written to both keys.
                    if (this.m_PropPageGeneralControl.IISAuthPwd != null)
                    {
                        regTpMSISAPIExtension.SetValue("IISAuthPwd", Encryption.Encrypt(this.m_PropPageGeneralControl.IISAuthPwd));
                        regTpMMC.SetValue("IISAuthPwd", Encryption.Encrypt(this.m_PropPageGeneralControl.IISAuthPwd));
                    }
                    regTpMSISAPIExtension.SetValue("IISAuthUser", this.m_PropPageGeneralControl.IISAuthUser);
                    // The age is cast to int and stored as a DWORD.
                    regTpMSISAPIExtension.SetValue("MaxPrintJobAge", (int)this.m_PropPageGeneralControl.MaxPrintJobAge, RegistryValueKind.DWord);
                    regTpMMC.SetValue("IISAuthUser", this.m_PropPageGeneralControl.IISAuthUser);
                    regTpMMC.SetValue("MaxPrintJobAge", (int)this.m_PropPageGeneralControl.MaxPrintJobAge, RegistryValueKind.DWord);
                }
                else
                {
                    m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_ReadExtensionSettings");
                    return 0;
                }

            }
            catch (Exception ex)
            {
                logger.Error("EVTANEX SetRegistryValues: " + ex.ToString());
                m_lastError = ex.Message;
                return 0;
            }
            return 1;
        }

        #region BackgroundWorker

        /// <summary>
        /// Creates a fresh worker for each apply and wires its creation and completion handlers;
        /// cancellation can be requested through the progress form's button.
        /// </summary>
        private void InitBackgroundWorker()
        {
            this.m_BwWorker = null;

            this.m_BwWorker = new BackgroundWorker();
            this.m_BwWorker.DoWork += new DoWorkEventHandler(this.OnBackgroundWorker_DoWork);

            this.m_BwWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnBackgroundWorker_RunWorkerCompleted);

            this.m_BwWorker.WorkerReportsProgress = true;
            this.m_BwWorker.WorkerSupportsCancellation = true;

        }

        #endregion

        #region FormProgress

        /// <summary>
        /// Builds a new marquee progress form on each apply, whose cancel button asks the worker to
        /// cancel.
        /// </summary>
        private void InitProgressForm()
        {
            this.m_FrmProgress = null;
            this.m_FrmProgress = new FormProgress();

            this.m_FrmProgress.ButtonText = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_CancelBtn");
            this.m_FrmProgress.Text = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_PleaseWait");
            this.m_FrmProgress.TitleText = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_SEARCHJOBDIR");
            this.m_FrmProgress.ProgressBarStyle = ProgressBarStyle.Marquee;
            this.m_FrmProgress.CancelButtonPressedEvent += new EventHandler(this.OnFormProgress_CancelButtonPressedEvent);

        }

        private void OnFormProgress_CancelButtonPressedEvent(object sender, EventArgs e)
        {
            if (this.m_BwWorker != null)
            {
                this.m_BwWorker.CancelAsync();
            }
        }

        #endregion

        #region CallBackBackgroundWorker

        private void OnBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            // Localization is set up on the worker thread before the directory call.
            DalroTo.Common.Localization.TPLocal.SetCurrentUICulture(false);

            if (DalroTo.Common.Localization.LocalizedResources.Initialize("DalroTo.VelmeBex.EVTANEX.Localization") == false)
            {
                logger.Error("EVTANEX OnBackgroundWorker_DoWork: Snapin: Localization failed!");
            }

            try
            {
                // The argument is the full job path passed to RunWorkerAsync; success or the error
                // message is recorded in fields instead of the event result.
                Directory.CreateDirectory(e.Argument.ToString());
                bCreateDir = true;
            }
            catch (Exception ex)
            {
                bCreateDir = false;
                strCreateDirError = ex.Message;
            }
        }

        private void OnBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            logger.Trace("EVTANEX OnBackgroundWorker_ProgressChanged: View: BackgroundWorker progress has changed.");
        }

        private void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            logger.Trace("EVTANEX OnBackgroundWorker_RunWorkerCompleted: View: BackgroundWorker completed.");
            if (e.Cancelled == true)
            {
                logger.Trace("EVTANEX OnBackgroundWorker_RunWorkerCompleted: View: BackgroundWorker was canceled.");
            }
            else
            {
                logger.Trace("EVTANEX OnBackgroundWorker_RunWorkerCompleted: View: BackgroundWorker finished successfully.");
            }
            // Closing the form ends the modal ShowDialog in SetRegistryValues, which then reads
            // the worker's outcome.
            this.m_FrmProgress.DelayedClose(DialogResult.OK);
        }

        #endregion
    }
}
