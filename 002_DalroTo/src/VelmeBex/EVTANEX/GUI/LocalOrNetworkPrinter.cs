#region Using Directives
using System;
using System.Windows.Forms;

using DalroTo.VelmeBex.EVTANEX;
#endregion

namespace DalroTo.VelmeBex.EVTANEX.GUI
{
    /// <summary>
    /// Dialog for adding a printer - determines if fields of a printer are to be filled 
    /// manually or with choosen printer (local or network)
    /// </summary>
    public partial class LocalOrNetworkPrinter : Form
    {
        private bool localPrinter;
        /// <summary>
        /// Dialog property: True for printer data should be taken from a local printer
        /// </summary>
        public bool LocalPrinter
        {
            get { return localPrinter; }
            set { localPrinter = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LocalOrNetworkPrinter()
        {
            InitializeComponent();
        }

        private void BTN_Show_Click(object sender, EventArgs e)
        {
            // The choice is only taken when Show is clicked. Cancelling leaves LocalPrinter
            // unchanged, so callers must check DialogResult before reading it. RB_Local starts
            // checked.
            localPrinter = RB_Local.Checked ;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
