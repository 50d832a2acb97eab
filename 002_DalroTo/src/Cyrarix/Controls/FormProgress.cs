using System;
using System.Windows.Forms;
using System.Drawing;

using DalroTo.Common.Localization;

namespace DalroTo.Cyrarix.Controls
{
    public partial class FormProgress : Form
    {
        #region Event

        // Event to cancel the running process
        public event EventHandler CancelButtonPressedEvent;

        // Event after the process has finished
        private event EventHandler ProcessFinishedEvent;
        #endregion

        #region Properties
        public Color TopPanelFontColor
        {
            set
            {
                laTitle.ForeColor = value;
            }
        }
        public string TitleText
        {
            set
            {
                laTitle.Text = value;
            }
        }
        public string ButtonText
        {
            set
            {
                btnCancel.Text = value;
            }
        }
        public bool EnableButton
        {
            set
            {
                btnCancel.Enabled = value;
            }
            get
            {
                return btnCancel.Enabled;
            }
        }
        public ProgressBarStyle ProgressBarStyle
        {
            set { progressBar.Style = value; }
            get { return progressBar.Style; }
        }
        /// <summary>
        /// Setting 100 ends the dialog: the finished handler runs at once on the caller's thread,
        /// sleeps, then sets DialogResult to OK.
        /// </summary>
        public int ProgressValue
        {
            set
            {
                // ProgressBar throws for values outside Minimum..Maximum (0..100 unless changed),
                // before the check below runs.
                progressBar.Value = value;
                if (progressBar.Value.Equals(100))
                {
                    // signalize end of progress
                    ProcessFinishedEvent(this, new System.EventArgs());
                }
            }
        }
        #endregion

        #region Constructer
        public FormProgress()
        {
            InitializeComponent();

            ProcessFinishedEvent += new EventHandler(OnProcessFinishedEvent);
            // The empty handler keeps CancelButtonPressedEvent non-null, so btnCancel_Click can
            // raise it even with no outside subscriber.
            CancelButtonPressedEvent += new EventHandler(OnCancelButtonPressedEvent);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Close the dialog after a 300 milliseconds delay with 
        /// specified result
        /// </summary>
        public void DelayedClose(DialogResult result)
        {
            // A second call while a close is pending is ignored, so the first result wins.
            if (closeTimer.Enabled == false)
            {
                closeTimer.Tag = result;
                closeTimer.Enabled = true;
            }
        }
        #endregion

        #region Overridden methods
        protected override void OnPaint(PaintEventArgs e)
        {
            // draw a border around the form
            Rectangle rect = this.ClientRectangle;
            // One pixel less than the client size keeps the right and bottom border edges inside
            // the painted area.
            rect = new Rectangle(rect.Location, new Size(ClientRectangle.Width - 1, ClientRectangle.Height - 1));
            using (Pen blue = new Pen(Color.FromArgb(92, 145, 206), 1.5f)) // same color like in the taskpad
            {
                e.Graphics.DrawRectangle(blue, rect);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Receives the signalization that the process has finished.
        /// PLEASE USE THIS METHOD TO RECEIVE THE EVENT, BECAUSE SO 
        /// WE CAN PUT HERE OTHER OPERATIONS THAT SHOULD BE DONE AFTER THE PROCESS FINISHED
        /// </summary>
        private void OnProcessFinishedEvent(object sender, System.EventArgs e)
        {                  
            this.Refresh();
            btnCancel.Enabled = false;

            // wait for 500 milliseconds to let the progressbar finish arrive 100%
            System.Threading.Thread.Sleep(500);

            // On a modal dialog this starts closing, and FormProgress_FormClosing lets OK through.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Refresh();
            btnCancel.Enabled = false;

            // signalize that the cancel button was pressed
            CancelButtonPressedEvent(this, new System.EventArgs());
        }
               
        /// <summary>
        /// Only Cancel and Abort veto the close. btnCancel carries DialogResult.Abort, and the
        /// title bar close button gives Cancel, so both leave the form open.
        /// </summary>
        private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            switch (this.DialogResult)
            {
                case System.Windows.Forms.DialogResult.OK:
                    break;
                case System.Windows.Forms.DialogResult.Cancel:
                    e.Cancel = true;
                    break;
                case System.Windows.Forms.DialogResult.Abort:
                    e.Cancel = true;
                    break;
                default:
                    break;

            }

        }

        private static void OnCancelButtonPressedEvent(object sender, System.EventArgs e) 
        { 
        }  
        
        /// <summary>
        /// close the dialog when the timer elapses
        /// </summary>
        private void closeTimer_Tick(System.Object sender, System.EventArgs e)
        {
            // Disabled first so each DelayedClose produces exactly one tick.
            closeTimer.Enabled = false;
            this.DialogResult = (DialogResult) closeTimer.Tag;
            Close();
        }
        
        #endregion
    }
}
