namespace DalroTo.VelmeBex.EVTANEX.GUI
{
    partial class LicenseUsage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( LicenseUsage ) );
            this.LBL_LICUSAGE_LicType = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_Desc = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicServerAvail = new System.Windows.Forms.Label();
            this.BTN_Ok = new System.Windows.Forms.Button();
            this.LBL_LICUSAGE_LicAvail = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicUsed = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicADAMAcail = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicServerAcc = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicADAMUsed = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicServerUsed = new System.Windows.Forms.Label();
            this.LBL_LICUSAGE_LicADAMUser = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // LBL_LICUSAGE_LicType
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicType, "LBL_LICUSAGE_LicType" );
            this.LBL_LICUSAGE_LicType.Name = "LBL_LICUSAGE_LicType";
            // 
            // LBL_LICUSAGE_Desc
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_Desc, "LBL_LICUSAGE_Desc" );
            this.LBL_LICUSAGE_Desc.Name = "LBL_LICUSAGE_Desc";
            // 
            // LBL_LICUSAGE_LicServerAvail
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicServerAvail, "LBL_LICUSAGE_LicServerAvail" );
            this.LBL_LICUSAGE_LicServerAvail.Name = "LBL_LICUSAGE_LicServerAvail";
            // 
            // BTN_Ok
            // 
            this.BTN_Ok.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources( this.BTN_Ok, "BTN_Ok" );
            this.BTN_Ok.Name = "BTN_Ok";
            this.BTN_Ok.UseVisualStyleBackColor = true;
            // 
            // LBL_LICUSAGE_LicAvail
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicAvail, "LBL_LICUSAGE_LicAvail" );
            this.LBL_LICUSAGE_LicAvail.Name = "LBL_LICUSAGE_LicAvail";
            // 
            // LBL_LICUSAGE_LicUsed
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicUsed, "LBL_LICUSAGE_LicUsed" );
            this.LBL_LICUSAGE_LicUsed.Name = "LBL_LICUSAGE_LicUsed";
            // 
            // LBL_LICUSAGE_LicADAMAcail
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicADAMAcail, "LBL_LICUSAGE_LicADAMAcail" );
            this.LBL_LICUSAGE_LicADAMAcail.Name = "LBL_LICUSAGE_LicADAMAcail";
            // 
            // LBL_LICUSAGE_LicServerAcc
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicServerAcc, "LBL_LICUSAGE_LicServerAcc" );
            this.LBL_LICUSAGE_LicServerAcc.Name = "LBL_LICUSAGE_LicServerAcc";
            // 
            // LBL_LICUSAGE_LicADAMUsed
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicADAMUsed, "LBL_LICUSAGE_LicADAMUsed" );
            this.LBL_LICUSAGE_LicADAMUsed.Name = "LBL_LICUSAGE_LicADAMUsed";
            // 
            // LBL_LICUSAGE_LicServerUsed
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicServerUsed, "LBL_LICUSAGE_LicServerUsed" );
            this.LBL_LICUSAGE_LicServerUsed.Name = "LBL_LICUSAGE_LicServerUsed";
            // 
            // LBL_LICUSAGE_LicADAMUser
            // 
            resources.ApplyResources( this.LBL_LICUSAGE_LicADAMUser, "LBL_LICUSAGE_LicADAMUser" );
            this.LBL_LICUSAGE_LicADAMUser.Name = "LBL_LICUSAGE_LicADAMUser";
            // 
            // LicenseUsage
            // 
            this.AcceptButton = this.BTN_Ok;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BTN_Ok;
            this.Controls.Add( this.LBL_LICUSAGE_LicType );
            this.Controls.Add( this.LBL_LICUSAGE_Desc );
            this.Controls.Add( this.LBL_LICUSAGE_LicServerAvail );
            this.Controls.Add( this.BTN_Ok );
            this.Controls.Add( this.LBL_LICUSAGE_LicAvail );
            this.Controls.Add( this.LBL_LICUSAGE_LicUsed );
            this.Controls.Add( this.LBL_LICUSAGE_LicADAMAcail );
            this.Controls.Add( this.LBL_LICUSAGE_LicServerAcc );
            this.Controls.Add( this.LBL_LICUSAGE_LicADAMUsed );
            this.Controls.Add( this.LBL_LICUSAGE_LicServerUsed );
            this.Controls.Add( this.LBL_LICUSAGE_LicADAMUser );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseUsage";
            this.ShowIcon = false;
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label LBL_LICUSAGE_LicType;
        private System.Windows.Forms.Label LBL_LICUSAGE_Desc;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicServerAvail;
        private System.Windows.Forms.Button BTN_Ok;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicAvail;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicUsed;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicADAMAcail;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicServerAcc;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicADAMUsed;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicServerUsed;
        private System.Windows.Forms.Label LBL_LICUSAGE_LicADAMUser;
    }
}
