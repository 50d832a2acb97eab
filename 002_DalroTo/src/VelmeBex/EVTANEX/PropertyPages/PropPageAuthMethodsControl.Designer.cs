namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
    partial class PropPageAuthMethodsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropPageAuthMethodsControl));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.CB_ForcePinEntry_asDefault = new System.Windows.Forms.CheckBox();
            this.LBL_EMailServerURL = new System.Windows.Forms.Label();
            this.EDIT_EMailServerURL = new System.Windows.Forms.TextBox();
            this.CB_SecOS = new System.Windows.Forms.CheckBox();
            this.LBL_EMailServerName = new System.Windows.Forms.Label();
            this.EDIT_EMailServerName = new System.Windows.Forms.TextBox();
            this.CB_Barcode = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.EDIT_DefaultUserPIN = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // groupBox2
            this.groupBox2.Controls.Add(this.CB_ForcePinEntry_asDefault);
            this.groupBox2.Controls.Add(this.LBL_EMailServerURL);
            this.groupBox2.Controls.Add(this.EDIT_EMailServerURL);
            this.groupBox2.Controls.Add(this.CB_SecOS);
            this.groupBox2.Controls.Add(this.LBL_EMailServerName);
            this.groupBox2.Controls.Add(this.EDIT_EMailServerName);
            this.groupBox2.Controls.Add(this.CB_Barcode);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // CB_ForcePinEntry_asDefault
            resources.ApplyResources(this.CB_ForcePinEntry_asDefault, "CB_ForcePinEntry_asDefault");
            this.CB_ForcePinEntry_asDefault.Name = "CB_ForcePinEntry_asDefault";
            this.CB_ForcePinEntry_asDefault.UseVisualStyleBackColor = true;
            this.CB_ForcePinEntry_asDefault.CheckedChanged += new System.EventHandler(this.CB_ForcePinEntry_asDefault_CheckedChanged);
            this.CB_ForcePinEntry_asDefault.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            this.CB_ForcePinEntry_asDefault.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // LBL_EMailServerURL
            resources.ApplyResources(this.LBL_EMailServerURL, "LBL_EMailServerURL");
            this.LBL_EMailServerURL.Name = "LBL_EMailServerURL";
            // EDIT_EMailServerURL
            resources.ApplyResources(this.EDIT_EMailServerURL, "EDIT_EMailServerURL");
            this.EDIT_EMailServerURL.Name = "EDIT_EMailServerURL";
            this.EDIT_EMailServerURL.TextChanged += new System.EventHandler(this.EDIT_EMailServerURL_TextChanged);
            this.EDIT_EMailServerURL.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            this.EDIT_EMailServerURL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // CB_SecOS
            resources.ApplyResources(this.CB_SecOS, "CB_SecOS");
            this.CB_SecOS.Name = "CB_SecOS";
            this.CB_SecOS.UseVisualStyleBackColor = true;
            this.CB_SecOS.CheckedChanged += new System.EventHandler(this.CB_SecOS_CheckedChanged);
            this.CB_SecOS.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            this.CB_SecOS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // LBL_EMailServerName
            resources.ApplyResources(this.LBL_EMailServerName, "LBL_EMailServerName");
            this.LBL_EMailServerName.Name = "LBL_EMailServerName";
            // EDIT_EMailServerName
            resources.ApplyResources(this.EDIT_EMailServerName, "EDIT_EMailServerName");
            this.EDIT_EMailServerName.Name = "EDIT_EMailServerName";
            this.EDIT_EMailServerName.TextChanged += new System.EventHandler(this.EDIT_EMailServerName_TextChanged);
            this.EDIT_EMailServerName.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            this.EDIT_EMailServerName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // CB_Barcode
            resources.ApplyResources(this.CB_Barcode, "CB_Barcode");
            this.CB_Barcode.Name = "CB_Barcode";
            this.CB_Barcode.UseVisualStyleBackColor = true;
            this.CB_Barcode.CheckedChanged += new System.EventHandler(this.CB_Barcode_CheckedChanged);
            this.CB_Barcode.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            this.CB_Barcode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // label7
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // EDIT_DefaultUserPIN
            resources.ApplyResources(this.EDIT_DefaultUserPIN, "EDIT_DefaultUserPIN");
            this.EDIT_DefaultUserPIN.Name = "EDIT_DefaultUserPIN";
            this.EDIT_DefaultUserPIN.TextChanged += new System.EventHandler(this.EDIT_DefaultUserPIN_TextChanged);
            this.EDIT_DefaultUserPIN.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            this.EDIT_DefaultUserPIN.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // PropPageAuthMethodsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label7);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.EDIT_DefaultUserPIN);
            this.Controls.Add(this.label1);
            this.Name = "PropPageAuthMethodsControl";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox CB_SecOS;
        private System.Windows.Forms.CheckBox CB_Barcode;
        private System.Windows.Forms.TextBox EDIT_EMailServerName;
        private System.Windows.Forms.Label LBL_EMailServerName;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox EDIT_DefaultUserPIN;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label LBL_EMailServerURL;
        private System.Windows.Forms.TextBox EDIT_EMailServerURL;
        private System.Windows.Forms.CheckBox CB_ForcePinEntry_asDefault;

        #endregion
    }

}
