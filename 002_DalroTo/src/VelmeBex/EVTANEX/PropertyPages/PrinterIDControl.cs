/*
 * Asks for a positive numeric printer ID for the printer named in the constructor and returns it
 * through ID when the dialog ends with OK. Key handlers let only digits and control characters
 * through, and TextChanged rewrites the box into plain integer form, such as 7 for 007. On OK the
 * text must be non-empty and not "0". When ListExistingIDs was set, it must also be absent from
 * that list, unless it equals the value last passed to the ID setter. The caller therefore sets
 * ListExistingIDs and ID before showing the dialog and reads ID afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;

using DalroTo.Common.Localization;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
	/// <summary>
	/// Summary description for PrinterIDControl.
	/// </summary>
	public class PrinterIDControl : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button BTN_OK;
        private System.Windows.Forms.Button BTN_CANCEL;
        private System.Windows.Forms.Label LBL_DescPrinterID;
        private System.Windows.Forms.TextBox TB_PrinterID;

        private System.Windows.Forms.Label LBL_PrinterName;
        
        /// <summary>
        /// Null skips the duplicate check in BTN_OK_Click. The setter keeps the caller's array
        /// reference, so the sort in BTN_OK_Click reorders the caller's array.
        /// </summary>
        private int[] m_ListExistingIDs = null;
        /// <summary>
        /// ID given through the ID setter. Entering it again is not reported as a duplicate.
        /// </summary>
        private int m_actID;
        private System.IO.FileSystemWatcher fileSystemWatcher1;
        /// <summary>
        /// Set by a zero key in PreviewKeyDown and reset in TextChanged when the value reads 0.
        /// </summary>
        private bool wasZeroClicked = false;
        /// <summary>
        /// Last accepted ID text. TextChanged puts it back when the box stops parsing as an
        /// integer.
        /// </summary>
        private string m_ID=null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;


        /// <summary>
        /// Property <c>ListExistingIDs</c> is used to store arrays of integer 
        /// wich represent the existing printer id's
        /// </summary>
        public int[] ListExistingIDs
        {
            set
            {
                this.m_ListExistingIDs = value;
            }
        }
        /// <summary>
        /// Property <c>ID</c> is used to handle, check and 
        /// set the parameter ID
        /// </summary>
        public string ID
        {
            get{return(this.m_ID);}
            set
            {
                // Assigning Text runs TextChanged at once, which may rewrite the box and m_ID. The
                // following lines then set m_ID and m_actID from the raw value, so "07" shows as 7
                // while ID returns "07". Convert.ToInt32 throws on non-numeric text and yields 0
                // for null.
                this.TB_PrinterID.Text = value;
                this.TB_PrinterID.SelectAll();
                this.m_ID = value;
                this.m_actID = Convert.ToInt32(value);
            }
        }
        /// <summary>
        /// Default constructor of a PrinterIDControl Object
        /// </summary>
        public PrinterIDControl(string printerName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            if (!string.IsNullOrEmpty(printerName))
            {
                this.LBL_PrinterName.Text   = printerName;
            }

        }
        /// <summary>
        /// If Printer_ID is validated as valid the dialog is closed
        /// otherwise a messagebox is displayed
        /// </summary>
        private void BTN_OK_Click(object sender, System.EventArgs e)
        {
            // "0" is refused just like empty text.
            if (this.TB_PrinterID.Text == null || this.TB_PrinterID.Text.Length == 0 || string.Compare(this.TB_PrinterID.Text,"0") == 0)
            {
                MessageBox.Show(LocalizedResources.GetString("INFO_EnterID"), LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                this.TB_PrinterID.Focus();
                return;
            }

            if (this.m_ListExistingIDs != null)
            {
                // BinarySearch only gives correct results on an ascending array.
                System.Array.Sort(this.m_ListExistingIDs);

                try 
                {
                    // Example: with existing IDs {9, 3, 5} and m_actID 3, entering 3 passes as the
                    // printer's own ID, while 5 shows the warning.
                    if((System.Array.BinarySearch(this.m_ListExistingIDs, Convert.ToInt32(this.TB_PrinterID.Text)) >= 0) && (m_actID != Convert.ToInt32(TB_PrinterID.Text)))
                    {
                        MessageBox.Show(LocalizedResources.GetString("WARNING_IDExists"),LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                        TB_PrinterID.Focus();
                        TB_PrinterID.SelectAll();
                        return;
                    }
                }
                catch(Exception ex)
                {
                    // A conversion error, such as a number too large for Int32, is shown as its
                    // message and the dialog stays open.
                    MessageBox.Show(ex.Message,LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                    return;
                }
            }

            this.m_ID = this.TB_PrinterID.Text;

            // Setting DialogResult on a modal form ends it; the caller then reads ID.
            this.DialogResult = DialogResult.OK;

            this.Close();
        }
        /// <summary>
        /// Occurs just before the control.KeyDown Event
        /// and is used to enable the user to fill this control
        /// with a leading zero for example 02
        /// </summary>
        private void TB_PrinterID_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0)
            {
                this.wasZeroClicked = true;
            }

        }
        /// <summary>
        /// Occurs just before the control.KeyPress Event
        /// and is used to allow just numerics.
        /// To suppress all unnecessary characters the Handler
        /// e.Handled is set to true
        /// </summary>
        private void TB_PrinterID_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass so the text stays editable. Text that
            // arrives without KeyPress, such as a paste, is handled in TextChanged.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
        /// <summary>
        /// Occurs after the control.KeyDown Event
        /// and is used to ignore all leading zeros as input
        /// and suppress them in the textbox
        /// </summary>
        private void TB_PrinterID_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                int printerID = Convert.ToInt32(this.TB_PrinterID.Text);

                // Rewrites the box in plain form, so "007" becomes "7".
                this.TB_PrinterID.Text = printerID.ToString();

                if (this.wasZeroClicked && printerID == 0)
                {
                    // A typed zero that leaves the value at 0 empties the box. That empty text
                    // reruns TextChanged, which lands in the catch below.
                    this.TB_PrinterID.Text = string.Empty;
                    this.wasZeroClicked = false;
                }
                else if (printerID!=0)
                {
                    this.m_ID=Convert.ToInt32(this.TB_PrinterID.Text).ToString();
                }
                else
                {
                    // A 0 reached without the zero key, for example by setting ID to "0", also
                    // empties the box.
                    this.TB_PrinterID.Text = string.Empty;
                }
            }
            catch (Exception) 
            {
                // Empty or non-numeric text lands here. The box gets m_ID back, or stays empty
                // when m_ID is "0", so erasing all digits refills the box with the last accepted
                // ID.
                this.TB_PrinterID.Text = this.m_ID=="0"?"":this.m_ID;
                // Moves the caret to the end of the restored text so typing continues after it.
                this.TB_PrinterID.SelectionStart = this.TB_PrinterID.Text.Length;
            }

        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrinterIDControl));
            this.BTN_OK = new System.Windows.Forms.Button();
            this.BTN_CANCEL = new System.Windows.Forms.Button();
            this.LBL_DescPrinterID = new System.Windows.Forms.Label();
            this.TB_PrinterID = new System.Windows.Forms.TextBox();
            this.LBL_PrinterName = new System.Windows.Forms.Label();
            this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.SuspendLayout();
            // 
            // BTN_OK
            // 
            this.BTN_OK.AccessibleDescription = null;
            this.BTN_OK.AccessibleName = null;
            resources.ApplyResources(this.BTN_OK, "BTN_OK");
            this.BTN_OK.BackgroundImage = null;
            this.BTN_OK.Font = null;
            this.BTN_OK.Name = "BTN_OK";
            this.BTN_OK.UseVisualStyleBackColor = true;
            this.BTN_OK.Click += new System.EventHandler(this.BTN_OK_Click);
            // 
            // BTN_CANCEL
            // 
            this.BTN_CANCEL.AccessibleDescription = null;
            this.BTN_CANCEL.AccessibleName = null;
            resources.ApplyResources(this.BTN_CANCEL, "BTN_CANCEL");
            this.BTN_CANCEL.BackgroundImage = null;
            this.BTN_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BTN_CANCEL.Font = null;
            this.BTN_CANCEL.Name = "BTN_CANCEL";
            this.BTN_CANCEL.UseVisualStyleBackColor = true;
            // 
            // LBL_DescPrinterID
            // 
            this.LBL_DescPrinterID.AccessibleDescription = null;
            this.LBL_DescPrinterID.AccessibleName = null;
            resources.ApplyResources(this.LBL_DescPrinterID, "LBL_DescPrinterID");
            this.LBL_DescPrinterID.Font = null;
            this.LBL_DescPrinterID.Name = "LBL_DescPrinterID";
            // 
            // TB_PrinterID
            // 
            this.TB_PrinterID.AccessibleDescription = null;
            this.TB_PrinterID.AccessibleName = null;
            resources.ApplyResources(this.TB_PrinterID, "TB_PrinterID");
            this.TB_PrinterID.BackgroundImage = null;
            this.TB_PrinterID.Font = null;
            this.TB_PrinterID.Name = "TB_PrinterID";
            this.TB_PrinterID.TextChanged += new System.EventHandler(this.TB_PrinterID_TextChanged);
            this.TB_PrinterID.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.TB_PrinterID_PreviewKeyDown);
            this.TB_PrinterID.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TB_PrinterID_KeyPress);
            // 
            // LBL_PrinterName
            // 
            this.LBL_PrinterName.AccessibleDescription = null;
            this.LBL_PrinterName.AccessibleName = null;
            resources.ApplyResources(this.LBL_PrinterName, "LBL_PrinterName");
            this.LBL_PrinterName.AutoEllipsis = true;
            this.LBL_PrinterName.Font = null;
            this.LBL_PrinterName.MaximumSize = new System.Drawing.Size(240, 0);
            this.LBL_PrinterName.Name = "LBL_PrinterName";
            // 
            // fileSystemWatcher1
            // 
            this.fileSystemWatcher1.EnableRaisingEvents = true;
            this.fileSystemWatcher1.SynchronizingObject = this;
            // 
            // PrinterIDControl
            // 
            this.AcceptButton = this.BTN_OK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.BTN_CANCEL;
            this.Controls.Add(this.LBL_PrinterName);
            this.Controls.Add(this.TB_PrinterID);
            this.Controls.Add(this.LBL_DescPrinterID);
            this.Controls.Add(this.BTN_CANCEL);
            this.Controls.Add(this.BTN_OK);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrinterIDControl";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
