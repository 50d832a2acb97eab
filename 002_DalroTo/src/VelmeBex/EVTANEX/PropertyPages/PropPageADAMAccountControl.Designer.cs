namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
    partial class PropPageADAMAccountControl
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropPageADAMAccountControl));
            this.BTN_Browse = new System.Windows.Forms.Button();
            this.TB_Password = new System.Windows.Forms.TextBox();
            this.TB_Name = new System.Windows.Forms.TextBox();
            this.LBL_Pwd = new System.Windows.Forms.Label();
            this.LBL_Name = new System.Windows.Forms.Label();
            this.LBL_DescADAMAccount = new System.Windows.Forms.Label();
            this.TB_URL = new System.Windows.Forms.TextBox();
            this.LBL_Path = new System.Windows.Forms.Label();
            this.LBL_DescUrl = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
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
            this.errorProvider1.SetError(this.TB_Name, resources.GetString("TB_Name.Error"));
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
            // LBL_DescADAMAccount
            // 
            resources.ApplyResources(this.LBL_DescADAMAccount, "LBL_DescADAMAccount");
            this.LBL_DescADAMAccount.Name = "LBL_DescADAMAccount";
            // 
            // TB_URL
            // 
            resources.ApplyResources(this.TB_URL, "TB_URL");
            this.TB_URL.Name = "TB_URL";
            this.TB_URL.TextChanged += new System.EventHandler(this.TB_URL_TextChanged);
            this.TB_URL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.TB_URL.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            // 
            // LBL_Path
            // 
            resources.ApplyResources(this.LBL_Path, "LBL_Path");
            this.LBL_Path.Name = "LBL_Path";
            // 
            // LBL_DescUrl
            // 
            resources.ApplyResources(this.LBL_DescUrl, "LBL_DescUrl");
            this.LBL_DescUrl.Name = "LBL_DescUrl";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // PropPageADAMAccountControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LBL_DescUrl);
            this.Controls.Add(this.TB_URL);
            this.Controls.Add(this.LBL_Path);
            this.Controls.Add(this.BTN_Browse);
            this.Controls.Add(this.TB_Password);
            this.Controls.Add(this.TB_Name);
            this.Controls.Add(this.LBL_Pwd);
            this.Controls.Add(this.LBL_Name);
            this.Controls.Add(this.LBL_DescADAMAccount);
            this.Name = "PropPageADAMAccountControl";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button BTN_Browse;
        private System.Windows.Forms.TextBox TB_Password;
        private System.Windows.Forms.TextBox TB_Name;
        private System.Windows.Forms.Label LBL_Pwd;
        private System.Windows.Forms.Label LBL_Name;
        private System.Windows.Forms.Label LBL_DescADAMAccount;
        private System.Windows.Forms.TextBox TB_URL;
        private System.Windows.Forms.Label LBL_Path;
        private System.Windows.Forms.Label LBL_DescUrl;
        private System.Windows.Forms.ErrorProvider errorProvider1;
    }
}
