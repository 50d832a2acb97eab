/*
 * Shows an MMC property page for tracking settings and runs both its loading and its applying on a
 * BackgroundWorker, while a modal marquee progress form blocks the calling thread. The constructor
 * and OnApply use the same order of steps: set m_ThreadStatus, build a fresh worker, build the
 * progress form, start the worker, then call ShowDialog. DoWork branches on m_ThreadStatus and,
 * when applying, stores the control's result in m_applystatus. RunWorkerCompleted runs back on the
 * starting thread, reports a failure and then sets the form's DialogResult, which lets ShowDialog
 * return. The form's cancel button only requests cancellation, and DoWork checks for it after its
 * step.
 */
using System;
using System.Windows.Forms;
using DalroTo.Common.Logging;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using System.ComponentModel;
using Microsoft.Win32;
using System.Resources;
using DalroTo.Cyrarix.Controls;

namespace DalroTo.VelmeBex.EVTANEX.GUI.PropertyPages
{
	public class PropPageTracking : PropertyPage
	{
		#region Variables
		private Logger logger = new Logger("PropPageTracking");
		private PPViewNode m_PPViewNode = null;
		private PropPageTrackingControl m_PropPageTrackingControl = null;
		private string m_Server = null;
		private BackgroundWorker m_brWorker = null;
		private FormProgress m_Progress = null;
		/// <summary>
		/// Loading the page or applying it; DoWork and RunWorkerCompleted branch on it.
		/// </summary>
		private TRACKING_BACKGROUNDWORKER_COMMAND m_ThreadStatus = TRACKING_BACKGROUNDWORKER_COMMAND.command_initDLG;
		/// <summary>
		/// Result of the last apply. DoWork resets it to false first, so a load run, or an
		/// exception thrown before Apply returns, leaves it false; OnApply returns it once the
		/// dialog closes.
		/// </summary>
		private bool m_applystatus = false;
		#endregion
	
		#region Constructor and Initialization
		public PropPageTracking( string TabName, PPViewNode node, string serverName )
		{
			logger.Trace("PropPageTracking...");
			Title = TabName;
			m_Server = serverName;
			m_PPViewNode = node;
			// anlegen der Karteikarte
			m_PropPageTrackingControl = new PropPageTrackingControl( this, m_Server );
			Control = m_PropPageTrackingControl;
			m_ThreadStatus = TRACKING_BACKGROUNDWORKER_COMMAND.command_initDLG;
			InitBackgroundWorker();
			// deutschen Text für den Wartedialog holen
			InitProgressForm( DalroTo.Common.Localization.LocalizedResources.GetString("HEADER_ServerSettings"), DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_TrackingSettings") );
			// Thread starten
			m_brWorker.RunWorkerAsync();
			// Wartedialog starten
			m_Progress.ShowDialog();
			m_Progress.Dispose();
		}

		// Hier werden die Werte initialisiert
		protected override void OnInitialize()
		{
			logger.Trace("Entering TrackingPropPage.OnInitialize");
			// die Werte mit der Registry abgleichen
			if (m_PropPageTrackingControl != null)
			{
				// Runs after the constructor's worker run has replaced the control, so it acts on
				// the instance built in RunWorkerCompleted.
				m_PropPageTrackingControl.CheckAfterConstructorCall();
			}
		}
		#endregion
		#region ButtonActions		
		// übernehmen der eingegebenen Werte wenn der Apply Button gedrückt wird
		protected override bool OnApply()
		{
			logger.Trace("Entering TrackingPropPage.OnApply");
			// wurden Veränderungen Vorgenommen
			if (Dirty)
			{
				// Both checks run on the calling thread before any worker starts; either failure
				// returns false with no message box and no refresh.
				if (m_PropPageTrackingControl.ReadGUIValues() == false)
				{
					logger.Error("Tracking GUI values could not be ret");
					return false;
				}
				// prüfen ob alle pflichtfelder ausgefüllt wurden
				if (m_PropPageTrackingControl.ValidateConnectionSettings() == false)
				{
					logger.Error("Connection string not valid");
					return false;
				}
			
				// Must be set before the worker starts, because DoWork reads it on the worker
				// thread to choose the apply branch.
				m_ThreadStatus = TRACKING_BACKGROUNDWORKER_COMMAND.command_applyDLGSettings;
				InitBackgroundWorker();
				// deutschen Text für den Wartedialog holen
				InitProgressForm( DalroTo.Common.Localization.LocalizedResources.GetString("HEADER_ServerSettings"), DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_SetTrackingSettings") );
				// Thread starten
				m_brWorker.RunWorkerAsync();
				// Wartedialog starten
				m_Progress.ShowDialog();
				m_Progress.Dispose();
				// The refresh runs even if the apply failed or was cancelled; the message box in
				// RunWorkerCompleted reports the failure and the result keeps the sheet open.
				m_PPViewNode.StartRefresh();
				return m_applystatus;
			}
			return true;
		}

		// Seite schliessen und Änderungen übernehmen
		protected override bool OnOK()
		{
			logger.Trace("Entering TrackingPropPage.OnOK");
			// A clean page makes OnApply return true, so OK closes without starting a worker.
			m_applystatus = OnApply();
			return m_applystatus;
		}

		#endregion
		
		#region ManageBackgroundWorkerEvents
		// Wartedialog initialisieren
		public void InitProgressForm( string header, string titletext)
		{
			logger.Trace("InitProgressForm...");
			m_Progress = null;
			m_Progress = new FormProgress();
			m_Progress.Text = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_PleaseWait");
			m_Progress.TitleText = titletext;
			m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;
		    m_Progress.CancelButtonPressedEvent += new EventHandler(OnFormProgress_CancelButtonPressedEvent);
		}

		/// <summary>
		/// Builds a new worker for each run and hooks all three handlers. Cancellation support must
		/// be on, because CancelAsync throws InvalidOperationException otherwise; ReportProgress
		/// likewise needs WorkerReportsProgress.
		/// </summary>
		public void InitBackgroundWorker()
		{
			logger.Trace("InitBackgroundWorker...");
			m_brWorker = null;
			m_brWorker = new BackgroundWorker();
			m_brWorker.DoWork += new DoWorkEventHandler(OnBackgroundWorker_DoWork);
			m_brWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorker_RunWorkerCompleted);
			m_brWorker.ProgressChanged += new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged);
			m_brWorker.WorkerReportsProgress = true;
			m_brWorker.WorkerSupportsCancellation = true;
		}
		
		// Hauptteil des Threads
		public void OnBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			logger.Trace("Entering TrackingPropPage.OnBackgroundWorker_DoWork");

// Set the Culture of the console in MMC for local resources
			DalroTo.Common.Localization.TPLocal.SetCurrentUICulture(false);
			// Reset before branching so that a cancelled or failed run never reports a success
			// left over from an earlier apply.
			m_applystatus = false;

			if (m_ThreadStatus == TRACKING_BACKGROUNDWORKER_COMMAND.command_initDLG)
			{
				if (m_brWorker.CancellationPending)
				{
					e.Cancel = true;
					logger.Info("Background worker canceled");
					return;
				}
			}
			else if (m_ThreadStatus == TRACKING_BACKGROUNDWORKER_COMMAND.command_applyDLGSettings)
			{
				// Apply runs to its end before cancellation is checked, so a cancel marks the run
				// as cancelled but does not stop or undo the write, and m_applystatus keeps
				// Apply's result.
				m_applystatus = m_PropPageTrackingControl.Apply();
				if ( m_brWorker.CancellationPending )
				{
					e.Cancel = true;
					logger.Info("Background worker canceled");
					return;
				}
				if (m_applystatus == true && m_brWorker.CancellationPending)
				{
					e.Cancel = true;
					logger.Info("Background worker canceled");
					return;
				}
			}
		}

		// Nachbereitung des Threads
		public void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			logger.Trace("Entering TrackingPropPage.OnBackgroundWorker_RunWorkerCompleted");
			m_Progress.Hide();
			// Exceptions thrown inside DoWork arrive here as e.Error and are only logged; the
			// branch chosen below still runs.
			if (e.Error != null)
			{
				logger.Error(e.Error.ToString());
			}
			if (m_ThreadStatus == TRACKING_BACKGROUNDWORKER_COMMAND.command_initDLG)
			{
				// The page's control is made here, on the thread that started the worker.
				m_PropPageTrackingControl = new PropPageTrackingControl( this, m_Server );
				m_PropPageTrackingControl.Dock = DockStyle.Fill;
				Control = m_PropPageTrackingControl;
				if (e.Cancelled == true)
				{
					logger.Info("Init tracking property pages was cancelled");
				}
			}
			else if (m_ThreadStatus == TRACKING_BACKGROUNDWORKER_COMMAND.command_applyDLGSettings)
			{
				if (e.Cancelled == true)
				{
					logger.Info("Applying tracking settings was cancelled");
				}
				// A cancel after a successful Apply leaves m_applystatus true, so no message
				// appears; any false result shows the control's error text through the parent
				// sheet.
				if (m_applystatus == false)
				{
					MessageBoxParameters mboxpar = new MessageBoxParameters();
					mboxpar.Caption = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGEBOX_HeaderText");
					mboxpar.Buttons = MessageBoxButtons.OK;
					mboxpar.Icon = MessageBoxIcon.None;
					mboxpar.Text = m_PropPageTrackingControl.GetErrorMessage();
					ParentSheet.ShowDialog(mboxpar);
				}
			}
			// Setting DialogResult on the modal form closes it and makes the pending ShowDialog
			// call return.
			m_Progress.DialogResult = DialogResult.OK;
		}
		// Fortschritt des Threads
		public void OnBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			logger.Trace("OnBackgroundWorker_ProgressChanged...");
			if (m_Progress != null)
			{
				// UserState is read as a string array: element 0 is a numeric command and element
				// 1 is text. For example {"0", "Reading"} sets the form caption to Reading, other
				// numbers are ignored, and a non-numeric command makes int.Parse throw.
				string[] userstate = (string[])e.UserState;
				if (string.IsNullOrEmpty(userstate[0]))
				{
					logger.Info("No progess change command received");
					return;
				}
				int command = int.Parse(userstate[0]);
				if (command == 0)
				{
					m_Progress.Text = userstate[1];
				}
			}
		}

		// if the progess form is canceld
		public void OnFormProgress_CancelButtonPressedEvent(object sender, EventArgs e)
		{
			logger.Trace("OnFormProgress_CancelButtonPressedEvent...");
			if (m_brWorker != null)
			{
				//cancel the worker async
				m_brWorker.CancelAsync();
			}
		}
		#endregion
	}
}
