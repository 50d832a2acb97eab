/*
 * Opens the property sheet of the snap-in root node, shows it, activates the tracking page and
 * drives that page's controls by field name. The tests then check what ApplyPages accepts and what
 * it writes to the wmi.xml file of the StubData folder. MessageRecorder.Field reaches the
 * controls, and WaitFor pumps window messages while the background server and database searches
 * finish. The constructor gives each test a fresh console, sheet, page and recorder. Dispose
 * closes the sheet, stops recording, and clears the product keys and data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Tests;
using DalroTo.VelmeBex.EVTANEX;
using DalroTo.VelmeBex.EVTANEX.GUI.PropertyPages;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using Xunit;

namespace EVTANEX.Tests
{
    /// <summary>
    /// The tracking page on the WMI and SQL Server stand-ins, as the sheet joins it.
    /// </summary>
    public class TrackingPageTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the data and the recorder exist
        /// before the console loads.
        /// </summary>
        private readonly StubData m_Data = new StubData();
        private readonly MessageRecorder m_Recorder = new MessageRecorder();
        private readonly SnapInConsole m_Console;
        private readonly PropertySheet m_Sheet;
        private readonly PropPageTracking m_Page;

        public TrackingPageTests()
        {
            // Only these three product keys are created for the page tests; the EVTANEX key is not
            // written here.
            TestRegistry.CreateProductKeys("TPFMExt", "TPFMSISAPIExtension", "TPView");
            m_Console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
            m_Sheet = m_Console.View.ScopeNode.CreatePropertySheet("Properties");
            m_Sheet.Window.Show();
            m_Page = m_Sheet.Pages.OfType<PropPageTracking>().Single();
            // The tracking page is expected at index 3; SetActivePage takes an index, so a change
            // in page order would activate a different page.
            m_Sheet.SetActivePage(3);
        }

        public void Dispose()
        {
            // The sheet is closed while the recorder is still listening, then recording stops,
            // then keys and data are removed.
            m_Sheet.Window.Close();
            m_Recorder.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalroto", false);
            m_Data.Dispose();
        }

        /// <summary>
        /// Looks up a page control by its field name, so renaming a field breaks these tests at run
        /// time rather than at compile time.
        /// </summary>
        private T Field<T>(string name)
        {
            return MessageRecorder.Field<T>(m_Page.Control, name);
        }

        /// <summary>
        /// Polls the condition, pumping the message loop with Application.DoEvents and sleeping 20
        /// ms per round, for at most 20 seconds. A search that ends after 1 second takes about 50
        /// rounds. The final assert evaluates the condition once more, so a timeout fails the test
        /// instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public void StoredConnectionIsShown()
        {
            // The stored connection is shown before anything is changed: server, database, user
            // name, and SQL authentication selected.
            Assert.Equal(@"127.0.0.1\SQLEXPRESS", Field<ComboBox>("COMBO_Server").Text);
            Assert.Equal("Tracking", Field<ComboBox>("COMBO_Database").Text);
            Assert.Equal("tracker", Field<TextBox>("TEXTBOX_UserName").Text);
            Assert.True(Field<RadioButton>("RB_SQLServerAuth").Checked);
        }

        [Fact]
        public void SearchFindsServerAndDatabasesAndApplySavesTheConnection()
        {
            // The object created here answers the server search for the length of this block;
            // without it the search finds nothing, as ServerSearchWithoutAnswerLeavesTheListEmpty
            // shows.
            using (new SqlServerStandIn())
            {
                Field<CheckBox>("CB_EnableDBConnect").Checked = true;
                // Refresh starts a background search; the wait ends once servers are listed and
                // the Refresh button is enabled again.
                Field<Button>("BTN_Refresh").PerformClick();
                WaitFor(() => Field<ComboBox>("COMBO_Server").Items.Count > 0 && Field<Button>("BTN_Refresh").Enabled);
                Assert.Equal(new object[] { @"127.0.0.1\SQLEXPRESS", @"127.0.0.1\REPORTING" }, Field<ComboBox>("COMBO_Server").Items.Cast<object>());

                Field<TextBox>("TEXTBOX_UserName").Text = "tracker";
                Field<TextBox>("TEXTBOX_Password").Text = "tracker-secret";
                // Selecting a server, with user name and password filled in, starts loading its
                // databases, which the next wait picks up.
                Field<ComboBox>("COMBO_Server").SelectedIndex = 0;
                WaitFor(() => Field<ComboBox>("COMBO_Database").Items.Count > 0);
                Assert.Contains("Accounting", Field<ComboBox>("COMBO_Database").Items.Cast<object>());
                Field<ComboBox>("COMBO_Database").SelectedItem = "Accounting";

                // Choosing the second server and cancelling must leave the database list empty;
                // choosing the first server again reloads it, so Accounting is selected anew
                // before applying.
                Field<ComboBox>("COMBO_Server").SelectedIndex = 1;
                Field<Button>("BTN_CancelSearch").PerformClick();
                WaitFor(() => Field<Button>("BTN_Refresh").Enabled);
                Assert.Empty(Field<ComboBox>("COMBO_Database").Items);
                Field<ComboBox>("COMBO_Server").SelectedIndex = 0;
                WaitFor(() => Field<ComboBox>("COMBO_Database").Items.Count > 0);
                Field<ComboBox>("COMBO_Database").SelectedItem = "Accounting";

                // ApplyPages(false) returns whether every page accepted. The saved connection is
                // then found as text in wmi.xml, with the database as Initial Catalog and the
                // password as the DBPassword property.
                Assert.True(m_Sheet.ApplyPages(false));
                string repository = File.ReadAllText(m_Data.File("wmi.xml"));
                Assert.Contains("Initial Catalog=Accounting", repository);
                Assert.Contains("<property name=\"DBPassword\">tracker-secret</property>", repository);
            }
        }

        [Fact]
        public void ServerAndDatabaseAreReadFromTheConnectionString()
        {
            // Data Source gives the server without its ",port" part, so "SRV\SQL,1433" becomes
            // "SRV\SQL", and Initial Catalog gives the database. When there is no catalog, the
            // second entry is null.
            Assert.Equal(new[] { @"SRV\SQL", "Track" }, WMITrackingHelper.ParseServerAndDatabase(@"Data Source=SRV\SQL,1433;Initial Catalog=Track;User ID=u;"));
            Assert.Equal(new[] { "SRV", null }, WMITrackingHelper.ParseServerAndDatabase("Data Source=SRV;Integrated Security=True"));
            // Closing the TPTrackSvc class at once and renaming what followed leaves that class
            // with no properties, and the connection string then reads as empty.
            File.WriteAllText(m_Data.File("wmi.xml"), File.ReadAllText(m_Data.File("wmi.xml")).Replace("<class name=\"TPTrackSvc\">", "<class name=\"TPTrackSvc\"></class><class name=\"Unused\">"));
            Assert.Equal(string.Empty, WMITrackingHelper.GetTrackingConnectionString(Environment.MachineName));
        }

        [Fact]
        public void SavedConnectionIsShownAgainWithPortAndLogin()
        {
            Field<CheckBox>("CB_EnableDBConnect").Checked = true;
            Field<TextBox>("textBox_TCPPort").Text = "14331";
            Field<CheckBox>("CB_Encryption").Checked = true;
            // The page is marked dirty directly so the apply does not depend on change events from
            // the controls above.
            m_Page.Dirty = true;
            Assert.True(m_Sheet.ApplyPages(false));
            Assert.Contains(@"127.0.0.1\SQLEXPRESS,14331", File.ReadAllText(m_Data.File("wmi.xml")));

            // A second sheet from the same node builds its page anew, so its fields show what was
            // just saved rather than what the first page holds.
            PropertySheet sheet = m_Console.View.ScopeNode.CreatePropertySheet("Properties");
            Control page = sheet.Pages.OfType<PropPageTracking>().Single().Control;
            Assert.Equal("14331", MessageRecorder.Field<TextBox>(page, "textBox_TCPPort").Text);
            Assert.Equal(@"127.0.0.1\SQLEXPRESS", MessageRecorder.Field<ComboBox>(page, "COMBO_Server").Text);
            Assert.True(MessageRecorder.Field<CheckBox>(page, "CB_Encryption").Checked);
            Assert.Equal("tracker", MessageRecorder.Field<TextBox>(page, "TEXTBOX_UserName").Text);
        }

        [Fact]
        public void ServerSearchWithoutAnswerLeavesTheListEmpty()
        {
            Field<CheckBox>("CB_EnableDBConnect").Checked = true;
            Field<Button>("BTN_Refresh").PerformClick();
            // With nothing answering, the search still ends with Refresh enabled and the server
            // list left empty.
            WaitFor(() => Field<Button>("BTN_Refresh").Enabled);
            Assert.Empty(Field<ComboBox>("COMBO_Server").Items);
        }

        [Fact]
        public void ApplyRefusesAWrongPortAndAMissingDatabase()
        {
            Field<CheckBox>("CB_EnableDBConnect").Checked = true;
            // 99999 lies outside the TCP port range of 0 to 65535, and the apply is refused with
            // MESSAGE_WRONGPORT.
            Field<TextBox>("textBox_TCPPort").Text = "99999";
            m_Page.Dirty = true;
            Assert.False(m_Sheet.ApplyPages(false));
            Assert.Equal(LocalizedResources.GetString("MESSAGE_WRONGPORT"), m_Recorder.Messages.Last());

            // An empty port gets past the port check, so the empty database is what is refused
            // next.
            Field<TextBox>("textBox_TCPPort").Text = "";
            Field<ComboBox>("COMBO_Database").Text = "";
            Assert.False(m_Sheet.ApplyPages(false));
            Assert.Equal(LocalizedResources.GetString("MESSAGE_EnterDatabaseName"), m_Recorder.Messages.Last());

            Field<ComboBox>("COMBO_Database").Text = "Tracking";
            // With the port and database valid, changing the service State in wmi.xml from Running
            // to Stopped makes the apply fail and report MESSAGE_TrackingStatusNotSet.
            File.WriteAllText(m_Data.File("wmi.xml"), File.ReadAllText(m_Data.File("wmi.xml")).Replace("<property name=\"State\">Running</property>", "<property name=\"State\">Stopped</property>"));
            Assert.False(m_Sheet.ApplyPages(false));
            Assert.Contains(LocalizedResources.GetString("MESSAGE_TrackingStatusNotSet"), m_Recorder.Messages);
        }
    }
}
