#region Using Directives
using System.Windows.Forms;
#endregion

namespace DalroTo.VelmeBex.EVTANEX.GUI
{
    /// <summary>
    /// This dialog displays details about license usage
    /// </summary>
    public partial class LicenseUsage : Form
    {
        /// <summary>
        /// The four values are plain strings shown exactly as set, with no parsing, so callers must
        /// format the numbers themselves.
        /// </summary>
        private string m_ADAMAvail;
        /// <summary>
        /// Dialog property: Number of available licenses for users on ADAM
        /// </summary>
        public string ADAMAvail
        {
            get { return m_ADAMAvail; }
            set
            {
                m_ADAMAvail = value;
                // The label is refreshed on every set, so the value can be assigned before or
                // after the dialog is shown. The getter returns the stored field, not the label
                // text.
                LBL_LICUSAGE_LicADAMAcail.Text = m_ADAMAvail;
            }
        }

        private string m_ADAMUsed;
        /// <summary>
        /// Dialog property:Number of used licenses for users on ADAM
        /// </summary>
        public string ADAMUsed
        {
            get { return m_ADAMUsed; }
            set
            {
                m_ADAMUsed = value;
                LBL_LICUSAGE_LicADAMUsed.Text = m_ADAMUsed;
            }
        }

        private string m_ServerAvail;
        /// <summary>
        /// Dialog property: Number of available licenses for users on Windows
        /// </summary>
        public string ServerAvail
        {
            get { return m_ServerAvail; }
            set
            {
                m_ServerAvail = value;
                LBL_LICUSAGE_LicServerAvail.Text = m_ServerAvail;
            }
        }

        private string m_ServerUsed;
        /// <summary>
        /// Dialog property: Number of used licenses for users on Windows
        /// </summary>
        public string ServerUsed
        {
            get { return m_ServerUsed; }
            set
            {
                m_ServerUsed = value;
                LBL_LICUSAGE_LicServerUsed.Text = m_ServerUsed;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseUsage()
        {
            InitializeComponent();
        }
    }
}
