/*
 * Registers the snap-in with the management console, giving its display name, vendor, about-box
 * resources and help file. The constructor first sets up logging, then sets the UI culture and
 * loads localized strings. Only after that does it add the icons and create PPViewNode as the root
 * node.
 */
using System;
using Microsoft.ManagementConsole;
using DalroTo.Common.Localization;
using DalroTo.VelmeBex.EVTANEX.GUI;
using DalroTo.VelmeBex.EVTANEX.GUI.PropertyPages;
using DalroTo.VelmeBex.EVTANEX.PropertyPages;
using System.Security.Principal;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using DalroTo.Common.Logging;




namespace DalroTo.VelmeBex.EVTANEX
{
    [SnapInSettings("{FFEEDD06-390E-4911-924D-3866CF161DFF}",
    DisplayName = "Personal Printing",
    Vendor = "Cyrarix AG")]
    [SnapInAbout("EVTANEX.dll", ApplicationBaseRelative = true, IconId = 106,
        SmallFolderBitmapId = 103, LargeFolderBitmapId = 104, SmallFolderSelectedBitmapId = 103,
        FolderBitmapsColorMask = 0xff00ff)]
    [SnapInLinkedHelpTopic("EVTANEX.chm", ApplicationBaseRelative = true)]
    [SnapInHelpTopic("EVTANEX.chm", ApplicationBaseRelative = true)]
    public class PPSnapIn : SnapIn
    {
        public delegate void AddMachine(String strMachineName, out UInt64 hNode);
        private Logger logger = new Logger("SnapInExt");
        private const string clipboardKey = "MMC_SNAPIN_MACHINE_NAME";

        public PPSnapIn()
        {
            // Debug logging is initialized first so the trace lines that follow can be recorded.
            DbgLog.GetInstance().Initialize();

            logger.Trace("EVTANEX PPSnapIn: SnapInExt: Loading.");

            // set culture before first call to LocalizedResources:
            TPLocal.SetCurrentUICulture(false);

            // A localization failure is only logged, and loading continues. Later calls to
            // GetString then depend on whatever state the resources were left in.
            if (!LocalizedResources.Initialize("DalroTo.VelmeBex.EVTANEX.Localization"))
            {
                logger.Error("EVTANEX PPSnapIn: Snapin: Localization failed!");
            }
            logger.Info("EVTANEX PPSnapIn: Version:" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // One small and one large icon are added, each as the first entry in its list.
            SmallImages.Add(DalroTo.VelmeBex.EVTANEX.Properties.Resources.pp_icon_16);
            LargeImages.Add(DalroTo.VelmeBex.EVTANEX.Properties.Resources.pp_icon);
            // The root node is created last because its constructor reads the localized
            // DISPLAYNAME.
            RootNode = new PPViewNode();
        }
    }
}
