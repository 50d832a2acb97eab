/*
 * The snap-in's single scope node. It declares one form view that pairs PPMainView with
 * PPMainControl, and holds state shared by the view, the control and the property pages: server
 * name, LDAP connection, refresh flags and the initial page. Refreshes are sent as RefreshEvent,
 * with an integer code that handlers read back through RefreshWhat. Opening properties builds four
 * pages from the node's current values.
 */
using System;
using System.Text;
using Microsoft.ManagementConsole;
using DalroTo.Common.Localization;
using DalroTo.VelmeBex.EVTANEX.PropertyPages;
using DalroTo.VelmeBex.EVTANEX.GUI;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using DalroTo.Common.Logging;

namespace DalroTo.VelmeBex.EVTANEX
{
    public class PPViewNode : ScopeNode
    {
        private int m_ActivePage;
        private bool m_EnableApplyButton;
        private LdapConnection m_LdapConnection;
        private int m_refreshWhat;
        /// <summary>
        /// Holds the code of the most recent refresh request. TriggerRefreshEvent sets it before
        /// raising the event.
        /// </summary>
        public int RefreshWhat
        {
            get { return m_refreshWhat; }
            set { m_refreshWhat = value; }
        }
        private bool m_RefreshSettings;
        public bool RefreshSettings
        {
            get { return m_RefreshSettings; }
            set { m_RefreshSettings = value; }
        }
        private bool m_InitPropPageAdamAccount;
        public bool InitPropPageAdamAccount
        {
            get { return m_InitPropPageAdamAccount; }
            set { m_InitPropPageAdamAccount = value; }
        }    
        String strServer;
        /// <summary>
        /// Set by PPMainView.OnInitialize to the local computer name and passed to the tracking
        /// page.
        /// </summary>
        public string Server
        {
            get { return strServer; }
            set { strServer = value; }
        }
        static public UInt64 _tpExtId;
        public LdapConnection LDAPConnection
        {
            get { return m_LdapConnection; }
            set { m_LdapConnection = value; }
        }
        public event System.EventHandler RefreshEvent;
        
        /// <summary>
        /// Assigned by PPMainView.OnInitialize, so it stays null until the view has been shown.
        /// </summary>
        private PPMainView childView;
        public PPMainView ChildView
        {
            get { return childView; }
            set { childView = value; }
        }

        public PPViewNode()
            : base(true)
        {
            DisplayName = LocalizedResources.GetString("DISPLAYNAME");
            // The only view description, set as default, so selecting the node always opens
            // PPMainView hosting PPMainControl.
            FormViewDescription primaryView = new FormViewDescription();
            primaryView.DisplayName = this.DisplayName;
            primaryView.ViewType = typeof(PPMainView);
            primaryView.ControlType = typeof(PPMainControl);
            ViewDescriptions.Add(primaryView);
            ViewDescriptions.DefaultIndex = 0;

        }

        /// <summary>
        /// Runs for the Refresh verb that the view enables. It re-checks admin rights and the
        /// registry, then requests refresh code 2.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            PPMainControl.CheckIfAdminAndRegistry();
            TriggerRefreshEvent(2);
        }

        public void TriggerRefreshEvent(int refreshWhat)
        {
            // The code is stored before the event is raised so that handlers see the new value
            // through RefreshWhat.
            m_refreshWhat = refreshWhat;
            // The event is raised without a null check, so a handler must already be subscribed
            // when any refresh is triggered.
            RefreshEvent(this, new EventArgs());
        }
        /// <summary>
        /// The value is only read when property pages are built, so it must be set before the
        /// properties sheet opens.
        /// </summary>
        public void SetActivePage(int value)
        {
            m_ActivePage = value;
        }
        public void EnableApplyButton(bool enable)
        {
            m_EnableApplyButton = enable;
        }

        protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
            // Active page and Apply-button state are copied at creation, so later calls to
            // SetActivePage or EnableApplyButton do not reach a sheet that is already open.
            propertyPageCollection.Add(new PropertyPages.PropPageGeneral(LocalizedResources.GetString("PROPPAGE_GENERAL_Tabname"), this, m_ActivePage, m_EnableApplyButton));
            
            propertyPageCollection.Add(new PropertyPages.PropPageADAMAccount(LocalizedResources.GetString("PROPPAGE_ADAMACCOUNT_Tabname"), this));
            
            // The auth-methods page receives whatever connection is currently set, which is null
            // until LDAPConnection is assigned.
            propertyPageCollection.Add(new PropertyPages.PropPageAuthMethods(LocalizedResources.GetString("PROPPAGE_AUTHMETHODS_Tabname"), this, m_LdapConnection));
            
            propertyPageCollection.Add(new GUI.PropertyPages.PropPageTracking(LocalizedResources.GetString("PROPPAGE_Tracking_Tabname"), this, Server));
        }


        /// <summary>
        /// Requests refresh code 3, as distinct from the code 2 used by the console's Refresh verb.
        /// </summary>
        public void StartRefresh()
        {
            TriggerRefreshEvent(3);
        }

    }
}
