/*
 * Shows a copy of the caller's printer items in a checkbox list and lets the user sort it by
 * clicking column headers. On OK, every checked row is handed to the LdapConnection given to the
 * constructor for deletion. The deletions run inside the OK click handler, before the dialog
 * returns DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
	/// <summary>
	/// Summary description for DeletePrinterDialog.
	/// </summary>
	public class DeletePrinterDialog : System.Windows.Forms.Form
	{
        Logger logger = new DalroTo.Common.Logging.Logger("DeletePrinterDialog");

        /// <summary>
        /// Column last sorted in the first direction. -1 means none, so the next header click on
        /// any column starts a fresh sort.
        /// </summary>
        private int m_LastSortColumn = -1;

        private ListView.ListViewItemCollection m_AddPrinterList    = new ListView.ListViewItemCollection(null);
        private ListView.ListViewItemCollection m_EditPrinterList   = new ListView.ListViewItemCollection(null);
        private ListView.ListViewItemCollection m_DeletePrinterList = new ListView.ListViewItemCollection(null);

        /// <summary>
        /// Supplied by the caller and used only when OK is clicked.
        /// </summary>
        private LdapConnection m_LdapConnection;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ColumnHeader COL_Driver;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader COL_ID;
        private System.Windows.Forms.ColumnHeader COL_Name;
        private System.Windows.Forms.Button BTN_Ok;
        private System.Windows.Forms.Button BTN_Cancel;
        private System.Windows.Forms.ColumnHeader COL_Comment;
        private System.Windows.Forms.ColumnHeader COL_Location;
        private System.Windows.Forms.ColumnHeader COL_UNCName;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="collItems">Printers</param>
        public DeletePrinterDialog(ListView.ListViewItemCollection collItems, LdapConnection ldapConnection)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            foreach (ListViewItem item in collItems)
            {
                // Each item is copied because a ListViewItem can belong to only one ListView;
                // checking and sorting here leave the caller's items untouched. The copy is made
                // from the texts: Mono draws the subitems of a cloned item on the original's row.
                string[] copy = new string[item.SubItems.Count];
                // Covers every subitem, including the item text at index 0, so the copy keeps the
                // same column layout.
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = item.SubItems[i].Text;

                listView1.Items.Add(new ListViewItem(copy));
            }

            m_LdapConnection        = ldapConnection;
        }

        private void BTN_Ok_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem item in this.listView1.Items)
            {
                if (item.Checked)
                {
                    // Subitem 1 sits under the second column, COL_Name, in the column order set in
                    // InitializeComponent.
                    this.logger.Info("EVTANEX BTN_Ok_Click: Delete {0} from Adam", item.SubItems[1]);
                    // Deletion happens item by item here. The button's DialogResult closes the
                    // dialog only after this handler returns, so all checked rows are processed
                    // first.
                    this.m_LdapConnection.DeletePrinterFromAdam(item);
                }
            }
        }
        /// <summary>
        /// sorting by the columns
        /// </summary>
        private void listView1_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // toggle? if this the same row then sorting-order changes
            if (this.m_LastSortColumn == e.Column)
            {
                // Resetting to -1 makes a third click on the same column count as a first click
                // again. Clicking column 2 three times passes true, false, true as the last
                // argument.
                this.m_LastSortColumn = -1;

                // Column 0 is built with true as the second argument, and every other column with
                // false.
                if (e.Column != 0)
                    this.listView1.ListViewItemSorter = new CompareListViewItems(e.Column, false, false);
                else
                    this.listView1.ListViewItemSorter = new CompareListViewItems(e.Column, true, false);
            }
            else
            {
                this.m_LastSortColumn = e.Column;

                if (e.Column != 0)
                    this.listView1.ListViewItemSorter = new CompareListViewItems(e.Column, false, true);
                else
                    this.listView1.ListViewItemSorter = new CompareListViewItems(e.Column, true, true);
            }

            // Sort reorders the rows with the comparer just assigned.
            this.listView1.Sort();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The column order here (ID, Name, Driver, Location, Comment, UNCName) fixes which subitem
        /// index each column shows. Sorting is Ascending, so the rows added in the constructor are
        /// already ordered by item text before any header is clicked.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeletePrinterDialog));
            this.COL_Driver = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.COL_ID = new System.Windows.Forms.ColumnHeader();
            this.COL_Name = new System.Windows.Forms.ColumnHeader();
            this.COL_Location = new System.Windows.Forms.ColumnHeader();
            this.COL_Comment = new System.Windows.Forms.ColumnHeader();
            this.COL_UNCName = new System.Windows.Forms.ColumnHeader();
            this.BTN_Ok = new System.Windows.Forms.Button();
            this.BTN_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // COL_Driver
            // 
            resources.ApplyResources(this.COL_Driver, "COL_Driver");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.COL_ID,
            this.COL_Name,
            this.COL_Driver,
            this.COL_Location,
            this.COL_Comment,
            this.COL_UNCName});
            this.listView1.FullRowSelect = true;
            this.listView1.Name = "listView1";
            this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            // 
            // COL_ID
            // 
            resources.ApplyResources(this.COL_ID, "COL_ID");
            // 
            // COL_Name
            // 
            resources.ApplyResources(this.COL_Name, "COL_Name");
            // 
            // COL_Location
            // 
            resources.ApplyResources(this.COL_Location, "COL_Location");
            // 
            // COL_Comment
            // 
            resources.ApplyResources(this.COL_Comment, "COL_Comment");
            // 
            // COL_UNCName
            // 
            resources.ApplyResources(this.COL_UNCName, "COL_UNCName");
            // 
            // BTN_Ok
            // 
            resources.ApplyResources(this.BTN_Ok, "BTN_Ok");
            this.BTN_Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BTN_Ok.Name = "BTN_Ok";
            this.BTN_Ok.UseVisualStyleBackColor = true;
            this.BTN_Ok.Click += new System.EventHandler(this.BTN_Ok_Click);
            // 
            // BTN_Cancel
            // 
            resources.ApplyResources(this.BTN_Cancel, "BTN_Cancel");
            this.BTN_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.UseVisualStyleBackColor = true;
            // 
            // DeletePrinterDialog
            // 
            this.AcceptButton = this.BTN_Ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BTN_Cancel;
            this.Controls.Add(this.BTN_Cancel);
            this.Controls.Add(this.BTN_Ok);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listView1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeletePrinterDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
	}
}
