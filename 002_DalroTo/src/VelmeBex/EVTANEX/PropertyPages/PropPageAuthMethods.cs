/*
 * Backs a property page for authentication settings. On load it fills the page control with the
 * server URL from the directory connection, and on OK or Apply it writes the control's values into
 * the EVTANEX and TPFMExt registry trees. OnApply does nothing on a clean page; otherwise it calls
 * SetRegistryValues, which reports failure through m_lastError. On failure it shows that text in a
 * message box and keeps the sheet open; on success it refreshes the view node. m_LDAPConnection
 * comes from the constructor and can be replaced by CanAddPPServerURL.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using DalroTo.Common.Logging;
using Microsoft.Win32;

namespace DalroTo.VelmeBex.EVTANEX.PropertyPages
{
	/// <summary>
	/// Property page that writes the authentication settings to two registry trees (EVTANEX and
	/// TPFMExt) and registers the server URL through the directory connection.
	/// </summary>
	internal class PropPageAuthMethods : PropertyPage
	{
		#region Variables
		Logger logger = new Logger("PropPageAuthMethods");

		private PropPageAuthMethodsControl m_PropPageAuthMethodsControl = null;
		private LdapConnection m_LDAPConnection = null;
		// FIX for T51XX-991
		private string m_lastError = null;
		private PPViewNode m_PPViewNode = null;

		#endregion

		#region Constructor and initialization
		public PropPageAuthMethods( string TabName, PPViewNode node, LdapConnection ldapConnection )
		{
			Title = TabName;
			m_PPViewNode = node;
			m_PropPageAuthMethodsControl = new PropPageAuthMethodsControl(this);
			Control = m_PropPageAuthMethodsControl;
			// FIX for T51XX-991
			m_LDAPConnection = ldapConnection;
		}

		protected override void OnInitialize()
		{
			if ( m_LDAPConnection != null )
			{
				// The URL is set before SetData so the control can show it; with no connection it
				// is not set here.
				m_PropPageAuthMethodsControl.PPServerURL = m_LDAPConnection.GetPPServerURL();
			}
			else
			{
				logger.Info("EVTANEX OnInitialize: LDAPConnection was null.");
			}

			m_PropPageAuthMethodsControl.SetData();
		}

		#endregion

		#region ButtonActions
		protected override bool OnOK()
		{
			// OK applies too, so a failed write returns false and keeps the sheet open.
			return OnApply();
		}

		protected override bool OnApply()
		{
			if (Dirty)
			{
				// Runs before any registry write on every dirty apply.
				PPMainControl.CheckIfAdminAndRegistry();
				
				if (SetRegistryValues() == false)
				{
					MessageBoxParameters msg = new MessageBoxParameters();
					msg.Caption = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGEBOX_HeaderText");
					msg.Text = string.Empty;
					msg.Buttons = MessageBoxButtons.OK;
					msg.Text = m_lastError;
					ParentSheet.ShowDialog(msg);
					// Cleared after display so the next apply starts with no error, since
					// SetRegistryValues judges success by this field.
					m_lastError = string.Empty;
					return false;
				}

				m_PPViewNode.StartRefresh();
			}
			return true;
		}
		#endregion
		#region SetRegistryValues
		/// <summary>
		/// Writes the entries in to the registry
		/// </summary>
		/// <returns>true if all registry values could be written</returns>
		private bool SetRegistryValues()
		{
			logger.Info("EVTANEX SetRegistryValues: Write new RegistrySettings AuthMethods for TPFMExt");
				
			// OpenSubKey returns null for a key that does not exist; such keys are skipped, so a
			// missing key does not count as an error.
			try
			{
				RegistryKey reg = Registry.LocalMachine.OpenSubKey( @"Software\Dalroto\EVTANEX", true );
				// A null PIN leaves the stored value untouched; otherwise the value returned by
				// Encryption.Encrypt is stored.
				if ( reg != null && m_PropPageAuthMethodsControl.DefaultUserPIN != null )
				{
					reg.SetValue( "DefaultUserPIN", Encryption.Encrypt( m_PropPageAuthMethodsControl.DefaultUserPIN) );
				}

				// var Barcode
				RegistryKey regBarCode = Registry.LocalMachine.OpenSubKey( @"Software\Dalroto\EVTANEX\BarCodeScan", true );
				if (regBarCode != null)
				{
					if (m_PropPageAuthMethodsControl.IsBarcodeScan == true)
					{
						// FIX for T51XX-991 start
						if (String.IsNullOrEmpty(m_PropPageAuthMethodsControl.PPServerURL))
						{
							m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_PPServerURLEmpty");
							return false;
						}

						if (m_LDAPConnection == null)
						{
							m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_LDAPConnectionFailed");
							return false;
						}

						if (String.IsNullOrEmpty(m_PropPageAuthMethodsControl.EMailServerName))
						{
							m_lastError = DalroTo.Common.Localization.LocalizedResources.GetString("FAIL_MailServerEmpty");
							return false;
						}

						// Activate is written as DWORD 1 or 0, and ForcePinEntry maps true to 1
						// and false to 0 in the same way.
						regBarCode.SetValue("Activate", 1, RegistryValueKind.DWord);
						m_LDAPConnection.AddPPServerURL(m_PropPageAuthMethodsControl.PPServerURL);
						regBarCode.SetValue("Mailserver", m_PropPageAuthMethodsControl.EMailServerName);
						regBarCode.SetValue("ForcePinEntry", m_PropPageAuthMethodsControl.IsForcePinEntry ? 1 : 0, RegistryValueKind.DWord);
					}
					else
					{
						regBarCode.SetValue("Activate", 0, RegistryValueKind.DWord);
					}
				}
				
				// var SeccOS
				RegistryKey regSeccOS = Registry.LocalMachine.OpenSubKey( @"Software\Dalroto\EVTANEX\SeccOS", true );
				if (regSeccOS != null)
				{
					regSeccOS.SetValue("Activate", m_PropPageAuthMethodsControl.IsSeccOS ? 1 : 0, RegistryValueKind.DWord);
				}
			

				// TPFMExt
				RegistryKey regTPFMExt = Registry.LocalMachine.OpenSubKey( @"Software\Dalroto\TPFMExt", true );
				if ( regTPFMExt != null && m_PropPageAuthMethodsControl.DefaultUserPIN != null )
				{
					regTPFMExt.SetValue( "DefaultUserPIN", Encryption.Encrypt( m_PropPageAuthMethodsControl.DefaultUserPIN) );
				}
				    
				RegistryKey regTPFMExtBarCode = Registry.LocalMachine.OpenSubKey( @"Software\Dalroto\TPFMExt\BarCodeScan", true );
				if (regTPFMExtBarCode != null)
				{
					//T5SRV-1315 - a ppserverURL should only be needed for the ppmmc config tool but not for the running service.
					if (m_PropPageAuthMethodsControl.IsBarcodeScan == true)
					{
						regTPFMExtBarCode.SetValue("Activate", 1, RegistryValueKind.DWord);
						m_LDAPConnection.AddPPServerURL(m_PropPageAuthMethodsControl.PPServerURL);
						regTPFMExtBarCode.SetValue("Mailserver", m_PropPageAuthMethodsControl.EMailServerName);
						regTPFMExtBarCode.SetValue("ForcePinEntry", m_PropPageAuthMethodsControl.IsForcePinEntry ? 1 : 0, RegistryValueKind.DWord);
					}
					else
					{
						regTPFMExtBarCode.SetValue("Activate", 0, RegistryValueKind.DWord);
					}
				}
				RegistryKey regTPFMExtSeccOS = Registry.LocalMachine.OpenSubKey( @"Software\Dalroto\TPFMExt\SeccOS", true );
				if (regTPFMExtSeccOS != null)
				{
					regTPFMExtSeccOS.SetValue("Activate", m_PropPageAuthMethodsControl.IsSeccOS ? 1 : 0, RegistryValueKind.DWord);
				}
			}
			// can not access registry
			catch (Exception ex) 
			{
				logger.Error("EVTANEX SetRegistryValues: "+ex.ToString());
				m_lastError = ex.Message;
			}

			if (String.IsNullOrEmpty(m_lastError))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion

		#region CanAddPPServerURL
		public bool CanAddPPServerURL()
		{
			// Replaces the connection used by SetRegistryValues with the node's current one, even
			// when that one is null; the result says whether a connection is now available.
			m_LDAPConnection = m_PPViewNode.LDAPConnection;
			if ( m_LDAPConnection != null )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion
	}
}
