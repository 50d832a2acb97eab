namespace DalroTo.VelmeBex.EVTANEX.GUI
{
    partial class LocalPrinterDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( LocalPrinterDialog ) );
            this.BTN_OK = new System.Windows.Forms.Button();
            this.BTN_Cancel = new System.Windows.Forms.Button();
            this.LBL_SelecetLocalPrinter = new System.Windows.Forms.Label();
            this.LIST_LocalPrinter = new System.Windows.Forms.ListView();
            this.COL_PrinterName = new System.Windows.Forms.ColumnHeader();
            this.COL_DriverName = new System.Windows.Forms.ColumnHeader();
            this.COL_Comment = new System.Windows.Forms.ColumnHeader();
            this.COL_Location = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // BTN_OK
            // 
            resources.ApplyResources( this.BTN_OK, "BTN_OK" );
            this.BTN_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BTN_OK.Name = "BTN_OK";
            this.BTN_OK.UseVisualStyleBackColor = true;
            this.BTN_OK.Click += new System.EventHandler( this.BTN_OK_Click );
            // 
            // BTN_Cancel
            // 
            resources.ApplyResources( this.BTN_Cancel, "BTN_Cancel" );
            this.BTN_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.UseVisualStyleBackColor = true;
            // 
            // LBL_SelecetLocalPrinter
            // 
            resources.ApplyResources( this.LBL_SelecetLocalPrinter, "LBL_SelecetLocalPrinter" );
            this.LBL_SelecetLocalPrinter.Name = "LBL_SelecetLocalPrinter";
            // 
            // LIST_LocalPrinter
            // 
            resources.ApplyResources( this.LIST_LocalPrinter, "LIST_LocalPrinter" );
            this.LIST_LocalPrinter.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.COL_PrinterName,
            this.COL_DriverName,
            this.COL_Location,
            this.COL_Comment} );
            this.LIST_LocalPrinter.FullRowSelect = true;
            this.LIST_LocalPrinter.HideSelection = false;
            this.LIST_LocalPrinter.Name = "LIST_LocalPrinter";
            this.LIST_LocalPrinter.ShowItemToolTips = true;
            this.LIST_LocalPrinter.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.LIST_LocalPrinter.UseCompatibleStateImageBehavior = false;
            this.LIST_LocalPrinter.View = System.Windows.Forms.View.Details;
            this.LIST_LocalPrinter.SelectedIndexChanged += new System.EventHandler( this.LIST_LocalPrinter_SelectedIndexChanged );
            this.LIST_LocalPrinter.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler( this.LIST_LocalPrinter_ColumnClick );
            // 
            // COL_PrinterName
            // 
            resources.ApplyResources( this.COL_PrinterName, "COL_PrinterName" );
            // 
            // COL_DriverName
            // 
            resources.ApplyResources( this.COL_DriverName, "COL_DriverName" );
            // 
            // COL_Comment
            // 
            resources.ApplyResources( this.COL_Comment, "COL_Comment" );
            // 
            // COL_Location
            // 
            resources.ApplyResources( this.COL_Location, "COL_Location" );
            // 
            // LocalPrinterDialog
            // 
            this.AcceptButton = this.BTN_OK;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BTN_Cancel;
            this.Controls.Add( this.LIST_LocalPrinter );
            this.Controls.Add( this.LBL_SelecetLocalPrinter );
            this.Controls.Add( this.BTN_Cancel );
            this.Controls.Add( this.BTN_OK );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LocalPrinterDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout( false );
        }

        #endregion

        private System.Windows.Forms.Button BTN_OK;
        private System.Windows.Forms.Button BTN_Cancel;
        private System.Windows.Forms.Label LBL_SelecetLocalPrinter;
        private System.Windows.Forms.ListView LIST_LocalPrinter;
        private System.Windows.Forms.ColumnHeader COL_PrinterName;
        private System.Windows.Forms.ColumnHeader COL_DriverName;
        private System.Windows.Forms.ColumnHeader COL_Comment;
        private System.Windows.Forms.ColumnHeader COL_Location;
    }
}
