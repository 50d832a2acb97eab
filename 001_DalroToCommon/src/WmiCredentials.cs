using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace DalroTo.Common
{
    /// <summary>
    /// The machine a WMI or service call targets and the account to use there. An empty server
    /// name means the local machine; an empty user name means the calling account.
    /// </summary>
    [Serializable]
    public class WmiCredentials
    {
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        [NonSerialized]
        private WindowsImpersonationContext m_ImpersonationContext;

        public string ServerName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Runs the calling thread as UserName until UndoImpersonateUserIfNeeded, so that calls
        /// without their own credentials (ServiceController) reach the server with this account.
        /// Does nothing without a user name or while already impersonating.
        /// </summary>
        public void ImpersonateUserIfNeeded()
        {
            if (string.IsNullOrEmpty(UserName) || m_ImpersonationContext != null)
            {
                return;
            }

            string domain = null;
            string user = UserName;
            int separator = user.IndexOf('\\');
            if (separator >= 0)
            {
                domain = user.Substring(0, separator);
                user = user.Substring(separator + 1);
            }

            IntPtr token;
            if (!LogonUser(user, domain, Password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                m_ImpersonationContext = new WindowsIdentity(token).Impersonate();
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Ends an impersonation begun by ImpersonateUserIfNeeded; safe to call when none runs.
        /// </summary>
        public void UndoImpersonateUserIfNeeded()
        {
            if (m_ImpersonationContext != null)
            {
                m_ImpersonationContext.Undo();
                m_ImpersonationContext.Dispose();
                m_ImpersonationContext = null;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
