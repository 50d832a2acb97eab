/*
 * Loads the snap-in assembly through SnapInConsole and checks what it shows and stores. The tests
 * cover the root node and its view, the settings list read from registry values, both refresh
 * paths, and panel collapse state that carries over to the next load. They also cover the registry
 * check, the install step and the order of language lookup. The constructor writes one JobPath
 * value before each test, and Dispose removes the whole product tree afterwards, so every test
 * starts from that value plus what StubData provides. Most tests run inside a MessageRecorder,
 * whose Messages list lets them check the texts the snap-in reports.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Tests;
using DalroTo.VelmeBex.EVTANEX;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using Xunit;

namespace EVTANEX.Tests
{
    /// <summary>
    /// The snap-in as the console stand-in loads it, on scratch stand-in data and the scratch
    /// registry of the test run.
    /// </summary>
    public class SnapInTests : IDisposable
    {
        /// <summary>
        /// Relative to LocalMachine. The constructor, the refresh test, the registry check and the
        /// install test all read or change values under this key.
        /// </summary>
        private const string EvtanexKey = @"Software\Dalroto\EVTANEX";
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own data, disposed last
        /// in Dispose.
        /// </summary>
        private readonly StubData m_Data = new StubData();

        public SnapInTests()
        {
            // Every test starts with this JobPath. The main view test expects "/srv/jobs" in the
            // settings list, and the install test checks that installing leaves it untouched.
            Registry.LocalMachine.CreateSubKey(EvtanexKey).SetValue("JobPath", "/srv/jobs");
        }

        public void Dispose()
        {
            // Removes every machine key the tests wrote under the product root, including TPView
            // keys made by single tests; the false argument keeps DeleteSubKeyTree from throwing
            // when the tree is already missing.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalroto", false);
            m_Data.Dispose();
        }

        /// <summary>
        /// Finds the settings list as the one ListView with exactly two columns anywhere under the
        /// view control, then the row whose first column equals the localized label for settingKey,
        /// and returns that row's second column. Single throws when no list or row matches or when
        /// several do, so adding another two-column list breaks every caller.
        /// </summary>
        private static string SettingValue(SnapInConsole console, string settingKey)
        {
            ListView settings = MessageRecorder.AllControls(console.View.Control).OfType<ListView>().Single(l => l.Columns.Count == 2);
            return settings.Items.Cast<ListViewItem>().Single(i => i.Text == LocalizedResources.GetString(settingKey)).SubItems[1].Text;
        }

        [Fact]
        public void LoadCreatesTheRootNodeWithItsImagesAndView()
        {
            using (new MessageRecorder())
            {
                SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                // Expected: the root node has one small and one large image, a PPMainView hosting
                // a PPMainControl, Refresh as its only enabled standard verb, and a single
                // actions-pane item drawn with image index 1.
                Assert.Equal("Personal Printing", console.SnapIn.RootNode.DisplayName);
                Assert.Equal(1, console.SnapIn.SmallImages.Count);
                Assert.Equal(1, console.SnapIn.LargeImages.Count);
                Assert.IsType<PPMainView>(console.View);
                Assert.IsType<PPMainControl>(console.View.Control);
                Assert.Equal(StandardVerbs.Refresh, console.View.ScopeNode.EnabledStandardVerbs);
                Assert.Equal(1, ((Microsoft.ManagementConsole.Action)console.View.ActionsPaneItems.Single()).ImageIndex);
            }
        }

        [Fact]
        public void MainViewShowsStoredSettingsTrackingAndWarnings()
        {
            using (MessageRecorder messages = new MessageRecorder())
            {
                SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                // Each value is read by its localized row label; JobPath comes from the
                // constructor, while this test writes none of the other rows.
                Assert.Equal("/srv/jobs", SettingValue(console, "SETTING_JobPath"));
                // With no MaxPrintJobAge value written, the age row shows the never-delete text;
                // the refresh test writes 12 and gets a formatted age instead.
                Assert.Equal(LocalizedResources.GetString("VALUE_NeverDeletePrintJobs"), SettingValue(console, "SETTING_MaxPrintJobAge"));
                Assert.Equal(@"127.0.0.1\SQLEXPRESS", SettingValue(console, "STRING_DatabaseServer"));
                Assert.Equal("Tracking", SettingValue(console, "STRING_Database"));
                Assert.Equal(LocalizedResources.GetString("STRING_unknown"), SettingValue(console, "STRING_Status"));
                // Loading the view also reports these failure and warning texts, and the test
                // expects them rather than treating them as errors.
                Assert.Contains(LocalizedResources.GetString("FAIL_NoADAMConnectionSaved"), messages.Messages);
                Assert.Contains(LocalizedResources.GetString("WARNING_FoundUncofiguredPort"), messages.Messages);
            }
        }

        [Fact]
        public void TrackingStatusFollowsTheRegistryFlags()
        {
            // Across the three steps: both flags at 2 read as TRACKING_ON, only TPView at 0 reads
            // as TRACKING_VALUEUNKNOWN, and both at 0 read as TRACKING_OFF, so in these cases a
            // mismatch between the two keys gives unknown.
            Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPView").SetValue("Tracking", 2, RegistryValueKind.DWord);
            Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPFMSISAPIExtension").SetValue("Tracking", 2, RegistryValueKind.DWord);
            Assert.Equal(TRACKING_STATUS.TRACKING_ON, WMITrackingHelper.ReadTrackingStatus(Environment.MachineName));
            Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPView").SetValue("Tracking", 0, RegistryValueKind.DWord);
            Assert.Equal(TRACKING_STATUS.TRACKING_VALUEUNKNOWN, WMITrackingHelper.ReadTrackingStatus(Environment.MachineName));
            Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPFMSISAPIExtension").SetValue("Tracking", 0, RegistryValueKind.DWord);
            Assert.Equal(TRACKING_STATUS.TRACKING_OFF, WMITrackingHelper.ReadTrackingStatus(Environment.MachineName));
        }

        [Fact]
        public void RefreshVerbAndAppliedPageReloadTheSettings()
        {
            using (new MessageRecorder())
            {
                SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                // Changed after the console has loaded, so the view keeps showing "/srv/jobs"
                // until a refresh reloads the settings.
                Registry.LocalMachine.OpenSubKey(EvtanexKey, true).SetValue("JobPath", "/srv/other");
                // The verb path leaves RefreshWhat at 2, while the StartRefresh call below leaves
                // it at 3; the test tells the two paths apart by these values.
                console.Refresh();
                Assert.Equal(2, ((PPViewNode)console.View.ScopeNode).RefreshWhat);
                Assert.Equal("/srv/other", SettingValue(console, "SETTING_JobPath"));

                // Written as a DWord; the row must then show 12 placed into the
                // VALUE_DeletingTimeFormat pattern, for example a pattern "{0} h" would give "12
                // h".
                Registry.LocalMachine.OpenSubKey(EvtanexKey, true).SetValue("MaxPrintJobAge", 12, RegistryValueKind.DWord);
                ((PPViewNode)console.View.ScopeNode).StartRefresh();
                Assert.Equal(3, ((PPViewNode)console.View.ScopeNode).RefreshWhat);
                Assert.Equal(string.Format(LocalizedResources.GetString("VALUE_DeletingTimeFormat"), 12), SettingValue(console, "SETTING_MaxPrintJobAge"));
            }
        }

        [Fact]
        public void CollapsedPanelsStayCollapsedInTheNextRun()
        {
            using (new MessageRecorder())
            {
                SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                // The window is shown and later closed, and the second console relies on the
                // collapsed state surviving that close.
                console.Window.Show();
                // Last takes the final CollapsiblePanel in control order; the check below expects
                // exactly two panels, so this is the second one.
                DalroTo.Common.UIComponents.CollapsiblePanel settings = MessageRecorder.AllControls(console.View.Control).OfType<DalroTo.Common.UIComponents.CollapsiblePanel>().Last();
                // Animation is turned off, as in the panel test of UiComponentTests, so the
                // collapse does not depend on timing.
                settings.ShowAnimation = false;
                settings.Collapse();
                console.Window.Close();

                SnapInConsole next = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                // In control order, the first panel comes back expanded and the second comes back
                // collapsed.
                Assert.Equal(new[] { false, true }, MessageRecorder.AllControls(next.View.Control).OfType<DalroTo.Common.UIComponents.CollapsiblePanel>().Select(p => p.IsCollapsed));
                // Dispose clears only LocalMachine, so the current user's product tree written
                // during this run is removed here.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Dalroto", false);
            }
        }

        [Fact]
        public void RegistryCheckFailsWithoutTheProductKey()
        {
            using (MessageRecorder messages = new MessageRecorder())
            {
                // With the constructor's key present the check passes without reporting anything.
                // That is why, after the EVTANEX key is deleted and the check fails, exactly one
                // message, FAIL_ReadRegistry, is recorded.
                Assert.True(PPMainControl.CheckIfAdminAndRegistry());
                Registry.LocalMachine.DeleteSubKeyTree(EvtanexKey);
                Assert.False(PPMainControl.CheckIfAdminAndRegistry());
                Assert.Equal(LocalizedResources.GetString("FAIL_ReadRegistry"), messages.Messages.Single());
            }
        }

        [Fact]
        public void InstallWritesTheSnapInKeysAndKeepsExistingProductValues()
        {
            // Written before installing, so the last check can show that an existing product value
            // survives the install.
            Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPView").SetValue("Tracking", 2, RegistryValueKind.DWord);
            // installutil runs InstallUtilSupport; it takes a path starting with '/' for an option.
            using (var installUtil = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe EVTANEX.dll")
                { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Both streams are read to the end before waiting, and their combined text becomes
                // the assert message if the exit code is not 0.
                string output = installUtil.StandardOutput.ReadToEnd() + installUtil.StandardError.ReadToEnd();
                installUtil.WaitForExit();
                Assert.True(installUtil.ExitCode == 0, output);
            }

            // The registration key the installer writes must hold the localized description,
            // SuppressActionsPane as the string "1", and the assembly's version string.
            RegistryKey snapIn = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MMC\SnapIns\FX:{ffeedd06-390e-4911-924d-3866cf161dff}");
            Assert.Equal(LocalizedResources.GetString("MMCModulDescription"), snapIn.GetValue("Description"));
            Assert.Equal("1", snapIn.GetValue("SuppressActionsPane"));
            Assert.Equal(typeof(PPSnapIn).Assembly.GetName().Version.ToString(), snapIn.GetValue("Version"));
            // All five product keys must exist after installing, including those this test never
            // created.
            foreach (string product in new[] { "EVTANEX", "TPFMExt", "TPFMSISAPIExtension", "TPFMSMon", "TPView" })
            {
                Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\" + product));
            }
            // Existing values are kept: the constructor's JobPath and the Tracking DWord, read
            // back as the int 2.
            Assert.Equal("/srv/jobs", Registry.LocalMachine.OpenSubKey(EvtanexKey).GetValue("JobPath"));
            Assert.Equal(2, Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\TPView").GetValue("Tracking"));
        }

        /// <summary>Reaches TPLocal's lookup of the configured language.</summary>
        private class LanguageLookup : TPLocal
        {
            /// <summary>
            /// Being a static method of a TPLocal subclass lets this call reach GetLangConfig even
            /// if that member is protected; the false argument is passed through unchanged.
            /// </summary>
            public static string Find(string assemblyPath)
            {
                return GetLangConfig(false, assemblyPath);
            }
        }

        [Fact]
        public void LanguageIsLookedUpInTheUsersKeysBeforeTheMachines()
        {
            using (ScratchFolder folder = new ScratchFolder())
            {
                string assembly = folder.File("EVTANEX.dll");
                // With no Lang value anywhere the lookup gives null. Each later step writes a more
                // specific value, and that value must win: machine root FRA, then machine EVTANEX
                // ENU, then user root DEU, then user EVTANEX ESN. User keys therefore outrank
                // machine keys, and the product key outranks the root.
                Assert.Null(LanguageLookup.Find(assembly));
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DalroTo").SetValue("Lang", "FRA");
                Assert.Equal("FRA", LanguageLookup.Find(assembly));
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DalroTo\EVTANEX").SetValue("Lang", "ENU");
                Assert.Equal("ENU", LanguageLookup.Find(assembly));
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DalroTo").SetValue("Lang", "DEU");
                Assert.Equal("DEU", LanguageLookup.Find(assembly));
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\DalroTo\EVTANEX").SetValue("Lang", "ESN");
                Assert.Equal("ESN", LanguageLookup.Find(assembly));
                // Only the user tree is removed here; the machine values are left for Dispose.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\DalroTo");
            }
        }
    }
}
