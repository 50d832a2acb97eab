/*
 * Builds the WinForms context menus for four places: edit settings, a single printer item, the
 * printers node and the result pane. Each Init method creates new MenuItem objects, stores them in
 * the fields, sets localized captions and wires each Click to a private handler. Every handler
 * only forwards to a method of the PPMainControl passed to the constructor, so that object must be
 * set before any menu item is clicked. Several Init methods reassign the same item fields, so each
 * field holds only the item made by the most recent Init call, while menus already returned keep
 * their own items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using DalroTo.Common.Localization;

namespace DalroTo.VelmeBex.EVTANEX.ContextMenu
{
    public class ContextMenus
    {
        #region Members
        /// <summary>
        /// reference to main PPMainControl
        /// </summary>
        private PPMainControl m_Control;
        #endregion

        #region ContextMenu for EditSettings
        /// <summary>
        /// contextmenu Editsettings 
        /// </summary>
        private System.Windows.Forms.ContextMenu CM_EditSettings;
        /// <summary>
        /// Item fields are reassigned on every Init call that uses them, so a field points at the
        /// item from the last menu built, not at every menu containing that kind of item.
        /// </summary>
        private MenuItem CMI_EditSettingsProperties;
        private MenuItem CMI_EditSettingsRefresh;
        #endregion

        #region Contextmenu for Printeritem
        /// <summary>
        /// contextmenu printeritem
        /// </summary>
        private System.Windows.Forms.ContextMenu CM_PrinterItem;
        private MenuItem CMI_PrinterItemChangeID;
        private MenuItem CMI_PrinterItemRefresh;
        private MenuItem CMI_PrinterDelete;
        #endregion

        #region contextmenu printers
        private System.Windows.Forms.ContextMenu CM_Printers;
        private MenuItem CMI_PrintersAddID;
        private MenuItem CMI_PrintersDelete;
        #endregion

        #region contextmenu Resultpane
        private System.Windows.Forms.ContextMenu CM_ResultPane;
        private MenuItem CMI_ResultPaneRefresh;
        #endregion

        #region Global
        /// <summary>
        /// Shared by three Init methods; each one replaces it with a new separator item, because
        /// one MenuItem object can't sit in two menus at once.
        /// </summary>
        private MenuItem CMI_Separator;
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="control">mainobject PPMainControl</param>
        public ContextMenus(PPMainControl control)
        {
            // Stored without a null check; every click handler below dereferences it, so a null
            // control fails only when an item is clicked.
            m_Control = control;
        }

        #region create Menu #
        #region Editsettings
        /// <summary>
        /// create contextmenu for editsettings
        /// </summary>
        /// <returns>contextmenu</returns>
        public System.Windows.Forms.ContextMenu InitCMEditSettings()
        {
            // Each call creates a new menu and new items, so calling it again never adds a second
            // Click subscription to an existing item; the earlier menu keeps working with its own
            // items.
            CM_EditSettings = new System.Windows.Forms.ContextMenu();

            this.CMI_EditSettingsProperties = new MenuItem();
            this.CMI_EditSettingsRefresh = new MenuItem();

            // separator
            this.CMI_Separator = new MenuItem();
            // A MenuItem whose text is "-" is drawn by WinForms as a separator line, not as a
            // clickable entry.
            this.CMI_Separator.Text = "-";

            // The array order sets the display positions: Properties at 0, separator at 1, Refresh
            // at 2.
            this.CM_EditSettings.MenuItems.AddRange(
                        new MenuItem[] { this.CMI_EditSettingsProperties, 
                                         this.CMI_Separator, 
                                         this.CMI_EditSettingsRefresh });
            // The Index values below repeat the positions AddRange already gave; a different value
            // would move the item within its menu.
            this.CMI_EditSettingsProperties.Index = 0;
            this.CMI_EditSettingsProperties.Name = "EditSettingsProperties";
            // The caption comes from the localized resources by key, so the menu text follows the
            // current UI language; Name is only an identifier.
            this.CMI_EditSettingsProperties.Text = LocalizedResources.GetString("CONTEXTMENU_EditSettingsProperties");
            this.CMI_EditSettingsProperties.Click += new System.EventHandler(this.EditSettingsProperties_Click);

            this.CMI_EditSettingsRefresh.Index = 2;
            this.CMI_EditSettingsRefresh.Name = "EditSettingsRefresh";
            this.CMI_EditSettingsRefresh.Text = LocalizedResources.GetString("CONTEXTMENU_EditSettingsRefresh");
            this.CMI_EditSettingsRefresh.Click += new System.EventHandler(this.EditSettingsRefresh_Click);

            return CM_EditSettings;
        }
        #endregion

        /// <summary>
        /// Show propertypage "Editsettings"
        /// </summary>
        private void EditSettingsProperties_Click(object sender, System.EventArgs e)
        {
            // Clicks from both the edit-settings menu and the result-pane menu end up here.
            m_Control.ShowEditSettingsPropPage();
        }

        /// <summary>
        /// refresh editsettings
        /// </summary>
        private void EditSettingsRefresh_Click(object sender, System.EventArgs e)
        {
            // Only refreshes the edit settings; the result-pane Refresh calls RefreshAll instead.
            m_Control.RefreshEditSettings();
        }

        /// <summary>
        /// create contextmenu for printeritems
        /// </summary>
        /// <returns>contextmenu</returns>
        public System.Windows.Forms.ContextMenu InitCMPrinterItem()
        {
            CM_PrinterItem = new System.Windows.Forms.ContextMenu();
            
            this.CMI_PrinterItemChangeID = new MenuItem();
            this.CMI_PrinterItemRefresh = new MenuItem();
            this.CMI_PrinterDelete = new MenuItem();
            
            // separator
            this.CMI_Separator = new MenuItem();
            this.CMI_Separator.Text = "-";

            // Display order: Change ID at 0, Delete at 1, separator at 2, Refresh at 3.
            this.CM_PrinterItem.MenuItems.AddRange(
                        new MenuItem[] { this.CMI_PrinterItemChangeID, 
                                         this.CMI_PrinterDelete,
                                         this.CMI_Separator, 
                                         this.CMI_PrinterItemRefresh });

            this.CMI_PrinterItemChangeID.Index = 0;
            this.CMI_PrinterItemChangeID.Name = "PrinterItemChangeID";
            this.CMI_PrinterItemChangeID.Text = LocalizedResources.GetString("CONTEXTMENU_PrinterItemChangeID");
            this.CMI_PrinterItemChangeID.Click += new System.EventHandler(this.PrinterItemChangeID_Click);

			// Uses the same resource key and handler as the Delete item on the printers node, so
			// both menus open the same delete dialog.
			this.CMI_PrinterDelete.Index = 1;
            this.CMI_PrinterDelete.Name = "PrintersDelete";
            this.CMI_PrinterDelete.Text = LocalizedResources.GetString("CONTEXTMENU_PrintersDelete");
            this.CMI_PrinterDelete.Click += new System.EventHandler(this.PrintersDelete_Click);

            // Index 3 skips position 2, which the separator occupies.
            this.CMI_PrinterItemRefresh.Index = 3;
            this.CMI_PrinterItemRefresh.Name = "PrinterItemRefresh";
            this.CMI_PrinterItemRefresh.Text = LocalizedResources.GetString("CONTEXTMENU_PrinterItemRefresh");
            this.CMI_PrinterItemRefresh.Click += new System.EventHandler(this.PrinterItemRefresh_Click);

            return CM_PrinterItem;
        }

        /// <summary>
        /// show dialog to change ID
        /// </summary>
        private void PrinterItemChangeID_Click(object sender, System.EventArgs e)
        {
            // Shared by the printer-item menu and the result-pane menu.
            m_Control.ShowChangeID();
        }

        /// <summary>
        /// refresh treenode printers
        /// </summary>
        private void PrinterItemRefresh_Click(object sender, System.EventArgs e)
        {
            // Reached from the Refresh entry of both the printer-item menu and the printers-node
            // menu.
            m_Control.RefreshPrinters();
        }

        /// <summary>
        /// create contextmenu for printers
        /// </summary>
        /// <returns>contextmenu</returns>
        public System.Windows.Forms.ContextMenu InitCMPrinters()
        {
            CM_Printers = new System.Windows.Forms.ContextMenu();

            this.CMI_PrintersAddID = new MenuItem();
            this.CMI_PrintersDelete = new MenuItem();
            // Reuses the printer-item Refresh field; the new item replaces the field's earlier
            // value, but the menu built by InitCMPrinterItem keeps its own item.
            this.CMI_PrinterItemRefresh = new MenuItem();

            // separator
            this.CMI_Separator = new MenuItem();
            this.CMI_Separator.Text = "-";

            this.CM_Printers.MenuItems.AddRange(
                        new MenuItem[] { this.CMI_PrintersAddID,
                                         this.CMI_PrintersDelete,
                                         this.CMI_Separator, 
                                         this.CMI_PrinterItemRefresh });

            this.CMI_PrintersAddID.Index = 0;
            this.CMI_PrintersAddID.Name = "PrintersAddID";
            this.CMI_PrintersAddID.Text = LocalizedResources.GetString("CONTEXTMENU_PrintersAddID");
            this.CMI_PrintersAddID.Click += new System.EventHandler(this.PrintersAddID_Click);

            this.CMI_PrintersDelete.Index = 1;
            this.CMI_PrintersDelete.Name = "PrintersDelete";
            this.CMI_PrintersDelete.Text = LocalizedResources.GetString("CONTEXTMENU_PrintersDelete");
            this.CMI_PrintersDelete.Click += new System.EventHandler(this.PrintersDelete_Click);

            this.CMI_PrinterItemRefresh.Index = 3;
            this.CMI_PrinterItemRefresh.Name = "PrinterItemRefresh";
            this.CMI_PrinterItemRefresh.Text = LocalizedResources.GetString("CONTEXTMENU_PrinterItemRefresh");
            // Same handler as the printer-item Refresh, so both call RefreshPrinters.
            this.CMI_PrinterItemRefresh.Click += new System.EventHandler(this.PrinterItemRefresh_Click);

            return CM_Printers;
        }

        /// <summary>
        /// Eventhandler for adding printer 
        /// </summary>
        private void PrintersAddID_Click(object sender, System.EventArgs e)
        {
            // Reached from the printers-node menu and the result-pane menu.
            m_Control.ShowAddDialog();
        }

        /// <summary>
        /// Eventhandler for deleting printer (all or selected)
        /// </summary>
        private void PrintersDelete_Click(object sender, System.EventArgs e)
        {
            // Reached from the printer-item, printers-node and result-pane menus.
            m_Control.ShowDeleteDialog();
        }

        /// <summary>
        /// create contextmenu for resultpane
        /// </summary>
        /// <returns>contextmenu</returns>
        public System.Windows.Forms.ContextMenu InitCMResultPane()
        {
            // Built with single Add calls, so the order of the calls sets the positions: Add ID 0,
            // Change ID 1, Delete 2, separator 3, Properties 4, separator 5, Refresh 6.
            CM_ResultPane = new System.Windows.Forms.ContextMenu();

            // No Index is set here; being the first item added puts it at position 0.
            this.CMI_PrintersAddID = new MenuItem();
            this.CMI_PrintersAddID.Name = "PrintersAddID";
            this.CMI_PrintersAddID.Text = LocalizedResources.GetString("CONTEXTMENU_PrintersAddID");
            this.CMI_PrintersAddID.Click += new System.EventHandler(this.PrintersAddID_Click);
            this.CM_ResultPane.MenuItems.Add(this.CMI_PrintersAddID);

            this.CMI_PrinterItemChangeID = new MenuItem();
            // The Index is set before the item joins the menu; the value matches the position the
            // following Add call gives it.
            this.CMI_PrinterItemChangeID.Index = 1;
            this.CMI_PrinterItemChangeID.Name = "PrinterItemChangeID";
            this.CMI_PrinterItemChangeID.Text = LocalizedResources.GetString("CONTEXTMENU_PrinterItemChangeID");
            this.CMI_PrinterItemChangeID.Click += new System.EventHandler(this.PrinterItemChangeID_Click);
            this.CM_ResultPane.MenuItems.Add(this.CMI_PrinterItemChangeID);

            this.CMI_PrintersDelete = new MenuItem();
            this.CMI_PrintersDelete.Index = 2;
            this.CMI_PrintersDelete.Name = "PrintersDelete";
            this.CMI_PrintersDelete.Text = LocalizedResources.GetString("CONTEXTMENU_PrintersDelete");
            this.CMI_PrintersDelete.Click += new System.EventHandler(this.PrintersDelete_Click);
            this.CM_ResultPane.MenuItems.Add(this.CMI_PrintersDelete);

            // separator
            this.CM_ResultPane.MenuItems.Add(new MenuItem("-"));

            this.CMI_EditSettingsProperties = new MenuItem();
            this.CMI_EditSettingsProperties.Index = 4;
            this.CMI_EditSettingsProperties.Name = "EditSettingsProperties";
            this.CMI_EditSettingsProperties.Text = LocalizedResources.GetString("CONTEXTMENU_EditSettingsProperties");
            this.CMI_EditSettingsProperties.Click += new System.EventHandler(this.EditSettingsProperties_Click);
            this.CM_ResultPane.MenuItems.Add(this.CMI_EditSettingsProperties);

            // separator
            this.CM_ResultPane.MenuItems.Add(new MenuItem("-"));

            this.CMI_ResultPaneRefresh = new MenuItem();
            this.CMI_ResultPaneRefresh.Index = 6;
            this.CMI_ResultPaneRefresh.Name = "ResultPaneRefresh";
            this.CMI_ResultPaneRefresh.Text = LocalizedResources.GetString("CONTEXTMENU_ResultPaneRefresh");
            this.CMI_ResultPaneRefresh.Click += new System.EventHandler(this.ResultPaneRefresh_Click);
            this.CM_ResultPane.MenuItems.Add(this.CMI_ResultPaneRefresh);

            return CM_ResultPane;
        }      

        /// <summary>
        /// refresh all snapins (Editsettings, Printers)
        /// </summary>
        private void ResultPaneRefresh_Click(object sender, System.EventArgs e)
        {
            // The only handler that calls RefreshAll; the other Refresh entries refresh a single
            // area.
            m_Control.RefreshAll();
        }

        #endregion
    }
}
