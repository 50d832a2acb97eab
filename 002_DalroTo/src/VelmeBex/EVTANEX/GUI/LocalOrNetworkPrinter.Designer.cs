namespace DalroTo.VelmeBex.EVTANEX.GUI
{
    partial class LocalOrNetworkPrinter
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( LocalOrNetworkPrinter ) );
            this.LBL_WhichKind = new System.Windows.Forms.Label();
            this.RB_Local = new System.Windows.Forms.RadioButton();
            this.RB_NetworkPrinter = new System.Windows.Forms.RadioButton();
            this.BTN_Show = new System.Windows.Forms.Button();
            this.BTN_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LBL_WhichKind
            // 
            resources.ApplyResources( this.LBL_WhichKind, "LBL_WhichKind" );
            this.LBL_WhichKind.Name = "LBL_WhichKind";
            // 
            // RB_Local
            // 
            resources.ApplyResources( this.RB_Local, "RB_Local" );
            this.RB_Local.Checked = true;
            this.RB_Local.Name = "RB_Local";
            this.RB_Local.TabStop = true;
            this.RB_Local.UseVisualStyleBackColor = true;
            // 
            // RB_NetworkPrinter
            // 
            resources.ApplyResources( this.RB_NetworkPrinter, "RB_NetworkPrinter" );
            this.RB_NetworkPrinter.Name = "RB_NetworkPrinter";
            this.RB_NetworkPrinter.UseVisualStyleBackColor = true;
            // 
            // BTN_Show
            // 
            resources.ApplyResources( this.BTN_Show, "BTN_Show" );
            this.BTN_Show.Name = "BTN_Show";
            this.BTN_Show.UseVisualStyleBackColor = true;
            this.BTN_Show.Click += new System.EventHandler( this.BTN_Show_Click );
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources( this.BTN_Cancel, "BTN_Cancel" );
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.UseVisualStyleBackColor = true;
            // 
            // LocalOrNetworkPrinter
            // 
            this.AcceptButton = this.BTN_Show;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BTN_Cancel;
            this.Controls.Add( this.BTN_Cancel );
            this.Controls.Add( this.BTN_Show );
            this.Controls.Add( this.RB_NetworkPrinter );
            this.Controls.Add( this.RB_Local );
            this.Controls.Add( this.LBL_WhichKind );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LocalOrNetworkPrinter";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label LBL_WhichKind;
        private System.Windows.Forms.RadioButton RB_Local;
        private System.Windows.Forms.RadioButton RB_NetworkPrinter;
        private System.Windows.Forms.Button BTN_Show;
        private System.Windows.Forms.Button BTN_Cancel;
    }
}
