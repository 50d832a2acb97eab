/*
 * Backs a management-console property page for authentication settings. SetData loads the default
 * user PIN, the barcode-scan settings and the SeccOS setting from HKLM registry keys into the
 * controls. The read-only properties then give the current values back to the owning PropertyPage.
 * Every edit sets the parent page's Dirty flag. The barcode checkbox handler asks the parent
 * PropPageAuthMethods whether a server URL can be added, and then enables or disables the e-mail
 * server fields and the force-PIN checkbox. SetData must run after construction, because it clears
 * both the loading flag and Dirty.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.ManagementConsole;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using DalroTo.Common.Localization;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
	using DalroTo.Common.Logging;

	public partial class PropPageAuthMethodsControl : UserControl
	{
		private PropertyPage m_ParentPropPage;
		/// <summary>
		/// True from construction until SetData ends. The barcode handler also uses it as a
		/// re-entry guard when it unchecks the box itself.
		/// </summary>
		private bool m_InitPropPage;
		private Logger logger = new Logger("PropPageAuthMethodsControl");
		/// <summary>
		/// Constructor
		/// </summary>
		public PropPageAuthMethodsControl(PropertyPage parentPropertyPage)
		{
			InitializeComponent();
			
			m_ParentPropPage = parentPropertyPage;

			// The e-mail fields start disabled and are enabled only through the barcode checkbox
			// handler.
			EDIT_EMailServerURL.Enabled = false;
			EDIT_EMailServerName.Enabled = false;
			LBL_EMailServerURL.Enabled = false;
			LBL_EMailServerName.Enabled = false;
			CB_ForcePinEntry_asDefault.Enabled = false;

			m_InitPropPage = true;
			// Tag tracks where the PIN text came from: -1 means nothing was loaded, 0 means it was
			// loaded from the registry, and 1 means the user edited it.
			EDIT_DefaultUserPIN.Tag = -1;
		}
		
		public string EMailServerName
		{
			get { return EDIT_EMailServerName.Text; }
		}
		
		public string PPServerURL
		{
			get { return EDIT_EMailServerURL.Text; }
			set { EDIT_EMailServerURL.Text = value; }
		}
		
		public string DefaultUserPIN
		{
			get 
			{
				// Tag holds a boxed int, so ToString gives "1" only after a user edit. A PIN that
				// was only loaded returns null, so callers can tell it was not changed.
				if (EDIT_DefaultUserPIN.Tag.ToString() == "1")
				{
					return EDIT_DefaultUserPIN.Text;
				}
				else
				{
					return null; 
				}
			}
		} 
		
		public bool IsBarcodeScan
		{
			get { return CB_Barcode.Checked; }
		} 

		public bool IsSeccOS
		{
			get { return CB_SecOS.Checked; }
		} 

        public bool IsForcePinEntry
        {
            get { return CB_ForcePinEntry_asDefault.Checked; }
        } 

		
		/// <summary>
		/// Read the settings from the registry and write them to the fields
		/// </summary>
		public void SetData()
		{
			RegistryKey tpAppKey = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX");
			if (tpAppKey != null)
			{
				// read DefaultUserPIN
				if (tpAppKey.GetValue("DefaultUserPIN") != null && 
					!String.IsNullOrEmpty(tpAppKey.GetValue("DefaultUserPIN").ToString()))
				{
					
					// Setting Text raises TextChanged, which sets Tag to 1. The next line must
					// therefore come after this one to mark the value as loaded rather than
					// edited.
					EDIT_DefaultUserPIN.Text = Encryption.Decrypt(tpAppKey.GetValue("DefaultUserPIN").ToString());
					EDIT_DefaultUserPIN.Tag = 0;
				}
				tpAppKey.Close();
			}
			
			// read barcode scan settings
			RegistryKey tpBarcodeKey = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX\\BarCodeScan");
			if (tpBarcodeKey != null)
			{
				if (tpBarcodeKey.GetValue("Activate") != null)
				{
					// Only the exact string "0" unchecks the box; any other stored value checks
					// it. A missing value leaves the checkbox as it was.
					CB_Barcode.Checked = (String.Compare(tpBarcodeKey.GetValue("Activate").ToString(), "0") == 0) ? false : true;
					
				}
				if (tpBarcodeKey.GetValue("Mailserver") != null)
				{
					EDIT_EMailServerName.Text = tpBarcodeKey.GetValue("Mailserver").ToString();
				}
				if (tpBarcodeKey.GetValue("ForcePinEntry") != null)
				{
					CB_ForcePinEntry_asDefault.Checked = (String.Compare(tpBarcodeKey.GetValue("ForcePinEntry").ToString(), "0") == 0) ? false : true;
				}
				tpBarcodeKey.Close();
			}
			
			// read seccos settings
			RegistryKey tpSecOSKey = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX\\SeccOS");
			if (tpSecOSKey != null)
			{
				if (tpSecOSKey.GetValue("Activate") != null)
				{
					CB_SecOS.Checked = (String.Compare(tpSecOSKey.GetValue("Activate").ToString(), "0") == 0) ? false : true;
				}
				tpSecOSKey.Close();
			}
			
			// Setting the control values above fires their change handlers, which mark the page
			// dirty. Resetting Dirty here, after every value is loaded, keeps a freshly loaded
			// page clean.
			m_ParentPropPage.Dirty = false;
			m_InitPropPage = false;

		}
		
		
		#region events
		
		private void CB_Barcode_CheckedChanged(object sender, EventArgs e)
		{
			if (((PropPageAuthMethods)m_ParentPropPage).CanAddPPServerURL())
			{
				EDIT_EMailServerName.Enabled = CB_Barcode.Checked;
				EDIT_EMailServerURL.Enabled = CB_Barcode.Checked;
				LBL_EMailServerName.Enabled = CB_Barcode.Checked;
				LBL_EMailServerURL.Enabled = CB_Barcode.Checked;
				CB_ForcePinEntry_asDefault.Enabled = CB_Barcode.Checked;
				m_ParentPropPage.Dirty = true;
			}
			else
			{
				EDIT_EMailServerName.Enabled = false;
				EDIT_EMailServerURL.Enabled = false;
				CB_ForcePinEntry_asDefault.Enabled = false;
				LBL_EMailServerName.Enabled = false;
				LBL_EMailServerURL.Enabled = false;
				// Suppose the user checks the box while no URL can be added. The flag is false, so
				// the message is shown, the flag is set, and the box is unchecked. That uncheck
				// re-enters this handler, which sees the flag set, skips the message, and clears
				// the flag again.
				if (!m_InitPropPage)
				{
					MessageBox.Show(LocalizedResources.GetString("FAIL_NoADAMConnectionSaved"), LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
 					m_ParentPropPage.Dirty = true;
					m_InitPropPage = true;
					CB_Barcode.Checked = false;
					return;
				}
				m_InitPropPage = false;
				CB_Barcode.Checked = false;
			}
		}
		
		private void CB_SecOS_CheckedChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
		}
		
		private void EDIT_DefaultUserPIN_TextChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
			EDIT_DefaultUserPIN.Tag = 1; 
		}
		
		
		private void EDIT_DefaultCardPIN_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets through only digits and control characters such as Backspace.
			if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
				e.Handled = true;
			else
				e.Handled = false;
		}
		
		private void COMBO_CardReader_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
		}
		
		private void COMBO_CardReader_TextChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
		}
		
		private void EDIT_EMailServerName_TextChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
		}

		private void EDIT_MailPort_TextChanged(object sender, EventArgs e)
		{

		}

		private void EDIT_MasterPIN_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
				e.Handled = true;
			else
				e.Handled = false;
		}

		private void EDIT_EMailServerURL_TextChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
		}
		#endregion
		
		/// <summary>
		/// Helper method to avoid invalid return in descendent cells
		/// </summary>
		private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Marks Return as an input key so it reaches the control instead of being handled as a
			// dialog key.
			if (e.KeyCode == Keys.Return)
				e.IsInputKey = true;
		}
		
		/// <summary>
		/// Helper method to avoid invalid return in descendent cells
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Swallows Return once it reaches the control, so pressing it has no further effect.
			if (e.KeyCode == Keys.Return)
				e.Handled = true;
		}

		private void CB_ForcePinEntry_asDefault_CheckedChanged(object sender, EventArgs e)
		{
			m_ParentPropPage.Dirty = true;
		}
		

	}
}
