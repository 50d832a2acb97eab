/*
 * Shows the machine's printers in a list so the user can pick some, and returns the picks through
 * ListSelectedPrinter. The constructor fills the list and greys out printers whose name and driver
 * already appear in the caller's list. The selection handler unselects those greyed rows. OK then
 * copies the remaining selected rows into arrays, and clicking a column header re-sorts the list.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DalroTo.Common.Localization;
using DalroTo.VelmeBex.EVTANEX;
using DalroTo.Common.NativeMethods;
#endregion

namespace DalroTo.VelmeBex.EVTANEX.GUI
{
    /// <summary>
    /// Dialog to display local printers 
    /// </summary>
    public partial class LocalPrinterDialog : Form
    {
        /// <summary>
        /// Filled only by FillPrinterList when OK is clicked. It stays empty if the dialog is
        /// cancelled.
        /// </summary>
        private List<string[]> listSelectedPrinter;
        /// <summary>
        /// List of selected printers
        /// </summary>
        public List<string[]> ListSelectedPrinter
        {
            get { return listSelectedPrinter; }
            set { listSelectedPrinter = value; }
        }

        /// <summary>
        /// Starts at 0, so the first click on the first column takes the repeated-column branch.
        /// </summary>
        private int m_LastSortColumn;

        /// <summary>
        /// Dialog constructor
        /// </summary>
        public LocalPrinterDialog ( string servername, ListView.ListViewItemCollection addedPrinter )
        {
            InitializeComponent();
            m_LastSortColumn = 0;
            listSelectedPrinter = new List<string[]>();
            try
            {
                // If this returns null, a message box is shown and the constructor returns early,
                // so the dialog opens with an empty list.
                List<PRINTER_INFO_2> printers = HelperClass.GetPrinterList( string.Empty );
                if ( printers == null )
                {
                    System.Windows.Forms.MessageBox.Show( LocalizedResources.GetString( "FAIL_EnumPrinters" ),
				    		LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                    return;
                }
                foreach ( PRINTER_INFO_2 p in printers )
                {
                    bool bNameConflict = false;
                    string[] saData = new string[ 4 ];
                    saData[ 0 ] = p.pPrinterName;
                    saData[ 1 ] = p.pDriverName;
                    saData[ 2 ] = p.pLocation;
                    saData[ 3 ] = p.pComment;

                    ListViewItem item = new ListViewItem( saData );
                    
                    // The caller's rows hold the name in SubItems[1] and the driver in
                    // SubItems[2], one place right of this dialog's own columns. Both must match
                    // for a row to count as already added.
                    foreach ( ListViewItem addedItem in addedPrinter )
                    {
                        if ( ( string.Compare( addedItem.SubItems[ 1 ].Text, p.pPrinterName ) == 0 )
                            && ( string.Compare( addedItem.SubItems[ 2 ].Text, p.pDriverName ) == 0 ) )
                        {
                            bNameConflict = true;
                            break;
                        }
                    }
                    if ( bNameConflict )
                    {
                        // LIST_LocalPrinter_SelectedIndexChanged recognises such rows by this
                        // exact colour.
                        item.ForeColor = SystemColors.GrayText;
                        item.ToolTipText = LocalizedResources.GetString( "TOOLTIP_AlreadyAddedPrinter" );
                    }

                    LIST_LocalPrinter.Items.Add( item );
                }

                // resize columns
                for ( int i = 0; i < LIST_LocalPrinter.Columns.Count; i++ )
                {
                    // A width of -2 sizes each column to fit both its contents and its header.
                    LIST_LocalPrinter.Columns[ i ].Width = -2;
                }
            }
            catch ( Exception e )
            {
                throw e;
            }
        }

        #region event handlers

        private void BTN_OK_Click( object sender, EventArgs e )
        {
            // BTN_OK has DialogResult.OK, so the form closes after this handler has filled the
            // list.
            FillPrinterList();
        }

        #endregion event handlers


        #region private methods

        private void FillPrinterList()
        {
            listSelectedPrinter.Clear();
            foreach ( ListViewItem item in LIST_LocalPrinter.SelectedItems )
            {
                // Index 0 is left null so that the layout matches the caller's rows. With 4
                // columns the array has 5 slots: [1] name, [2] driver, [3] location and [4]
                // comment.
                string[] saPrinter = new string[ LIST_LocalPrinter.Columns.Count + 1 ];
                for ( int i = 0; i < item.SubItems.Count; i++ )
                {
                    saPrinter[i + 1] = item.SubItems[ i ].Text;
                }
                listSelectedPrinter.Add( saPrinter );
            }
        }

        #endregion private methods

        private void LIST_LocalPrinter_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach ( ListViewItem item in LIST_LocalPrinter.SelectedItems )
            {
                if ( item.ForeColor == SystemColors.GrayText )
                {
                    // Unselecting greyed rows here keeps them out of FillPrinterList.
                    item.Selected = false;
                }
            }
        }

        #region Sorting

        private void LIST_LocalPrinter_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the same column twice switches the third constructor argument from true to
            // false. Setting the field to -1 makes a third click take the other branch again.
            if ( m_LastSortColumn == e.Column )
            {
                // Inverse the sort order
                m_LastSortColumn = -1;
                LIST_LocalPrinter.ListViewItemSorter = new CompareListViewItems( e.Column, false, false );
            }
            else
            {
                // Sort by the selected column
                m_LastSortColumn = e.Column;
                LIST_LocalPrinter.ListViewItemSorter = new CompareListViewItems( e.Column, false, true );
            }

            LIST_LocalPrinter.Sort();
        }

        #endregion Sorting
    }
}
