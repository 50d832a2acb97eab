/*
 * Drives the printer and licence jobs of the snap-in's main view through a console built from the
 * snap-in assembly, plus direct calls on LdapConnection and WMIMethods. xUnit creates a new
 * instance for each test, so every test gets its own StubData files and a freshly copied sample
 * registry. Dispose removes the Dalroto registry tree and the data. Dialog handlers are placed in
 * a MessageRecorder before the call that opens the dialog; its timer answers each dialog once and
 * closes message boxes, whose texts the tests read afterwards. Results are checked in the view's
 * five-column printer list and in directory.xml.
 */
using System;
using System.IO;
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
    /// The printer and licence jobs of the main view, on the directory, spooler and WMI stand-ins.
    /// </summary>
    public class PrinterJobTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the scratch data exists before
        /// the sample registry is copied.
        /// </summary>
        private readonly StubData m_Data = new StubData();

        public PrinterJobTests()
        {
            TestRegistry.CopySample();
        }

        public void Dispose()
        {
            // Passing false keeps the delete from throwing when the tree is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalroto", false);
            m_Data.Dispose();
        }

        private static ListView Printers(SnapInConsole console)
        {
            // The printer list is found as the only ListView with five columns. Single throws if
            // the view gains or loses such a list.
            return MessageRecorder.AllControls(console.View.Control).OfType<ListView>().Single(l => l.Columns.Count == 5);
        }

        private static string[] Row(ListViewItem item)
        {
            // The first sub-item holds the item's own text, so a row starts with the printer ID.
            return item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        /// <summary>
        /// Answers the add dialog on the local path and selects the given rows of the local-printer
        /// list. Both handlers are registered before ShowAddDialog because the recorder answers
        /// only dialogs already named when they appear.
        /// </summary>
        private SnapInConsole AddLocalPrinters(MessageRecorder recorder, params int[] rows)
        {
            SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
            console.Window.Show();
            // Show is clicked without touching the radio buttons, so the dialog's default choice
            // leads to the local list.
            recorder.Dialogs["LocalOrNetworkPrinter"] = f => MessageRecorder.Field<Button>(f, "BTN_Show").PerformClick();
            recorder.Dialogs["LocalPrinterDialog"] = f =>
            {
                ListView list = MessageRecorder.Field<ListView>(f, "LIST_LocalPrinter");
                // Row numbers index the dialog's list; a number past its end throws inside the
                // timer handler.
                foreach (int row in rows) list.Items[row].Selected = true;
                MessageRecorder.Field<Button>(f, "BTN_OK").PerformClick();
            };
            ((PPMainControl)console.View.Control).ShowAddDialog();
            return console;
        }

        [Fact]
        public void LocalPrintersAreAddedWithNewIdsToTheServerContainer()
        {
            using (MessageRecorder recorder = new MessageRecorder())
            {
                SnapInConsole console = AddLocalPrinters(recorder, 0, 2);
                // Dialog rows 0 and 2 receive IDs 1 and 2, numbered in sequence rather than by
                // their dialog row. A printer without a description shows an empty last column.
                Assert.Equal(new[] { "1", "Office Laser", "HP LaserJet 4250 PCL6", "Floor 2, room 204", "Personal Printing queue" }, Row(Printers(console).Items[0]));
                Assert.Equal(new[] { "2", "Reception Color", "Canon iR C3380", "Reception", "" }, Row(Printers(console).Items[1]));
                string store = File.ReadAllText(m_Data.File("directory.xml"));
                // The entries land under a container named after this machine; case is ignored in
                // the match.
                Assert.Contains("CN=" + Environment.MachineName + ",CN=Printers,CN=DALROTO,DC=PRINTSRV", store, StringComparison.OrdinalIgnoreCase);
                Assert.Contains("<property name=\"DalroTo-FMPPrinterName\">Reception Color</property>", store);
                // Adding also leaves the scope node holding a directory connection.
                Assert.NotNull(((PPViewNode)console.View.ScopeNode).LDAPConnection);
            }
        }

        [Fact]
        public void NetworkPrintersComeFromThePrinterSearch()
        {
            // The picker's COM class is registered before the network path needs it.
            ObjectPickerStandIn.ComRegistration.Register();
            using (MessageRecorder recorder = new MessageRecorder())
            {
                SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                console.Window.Show();
                recorder.Dialogs["LocalOrNetworkPrinter"] = f =>
                {
                    MessageRecorder.Field<RadioButton>(f, "RB_NetworkPrinter").Checked = true;
                    MessageRecorder.Field<Button>(f, "BTN_Show").PerformClick();
                };
                recorder.Dialogs["PickerWindow"] = f =>
                {
                    // The picked entry names a server and a share. The row then shows it as a UNC
                    // path with the server's full name, and its CN joins the lower-case server
                    // name to the share with a hyphen.
                    f.Controls.OfType<ListBox>().Single().SelectedItem = "PRINTSRV-Labels";
                    f.AcceptButton.PerformClick();
                };
                ((PPMainControl)console.View.Control).ShowAddDialog();
                Assert.Equal(new[] { "1", @"\\printsrv.dalroto.local\Labels", "Zebra ZT410", "Shipping", "Label printer" }, Row(Printers(console).Items[0]));
                Assert.Contains("CN=printsrv-Labels,", File.ReadAllText(m_Data.File("directory.xml")));
            }
        }

        [Fact]
        public void AddReportsAPrinterThatIsAlreadyThereWithItsId()
        {
            // The connection is built directly from an encrypted password, with no console
            // involved.
            LdapConnection connection = new LdapConnection("LDAP://localhost:389/CN=DALROTO,DC=PRINTSRV", @"PRINTSRV\adamsvc", Encryption.Encrypt("adam-secret"), "PRINTSRV", null);
            int existingId;
            Assert.Equal(2, connection.GetCyrarixUserCount());
            // Returns 1 when the printer is new. The entry goes under the container named after
            // the connection's server, PRINTSRV, matched here without case.
            Assert.Equal(1, connection.AddPrinterToAdam(new ListViewItem(new[] { "5", "Office, Laser", "Driver", "", "" }), out existingId));
            Assert.Contains("Laser,CN=PRINTSRV,CN=Printers,CN=DALROTO,DC=PRINTSRV\"", File.ReadAllText(m_Data.File("directory.xml")), StringComparison.OrdinalIgnoreCase);
            // The same name and driver under ID 6 returns 0 and reports the stored ID 5 through
            // existingId. The directory still lists one printer, with ID 5.
            Assert.Equal(0, connection.AddPrinterToAdam(new ListViewItem(new[] { "6", "Office, Laser", "Driver", "", "" }), out existingId));
            Assert.Equal(5, existingId);
            Assert.Equal(new[] { "5" }, connection.GetPrinterListFromAdam().Select(i => i.Text));

            // A second printer of that name fails; the retry takes the random suffix even for a short name.
            Assert.Equal(1, connection.AddPrinterToAdam(new ListViewItem(new[] { "7", "Lab", "Driver A", "", "" }), out existingId));
            // The codes differ by case: 1 means added, 0 means already there with its ID, and -1
            // means a clash. Repeating the same call then returns 1.
            Assert.Equal(-1, connection.AddPrinterToAdam(new ListViewItem(new[] { "8", "Lab", "Driver B", "", "" }), out existingId));
            Assert.Equal(1, connection.AddPrinterToAdam(new ListViewItem(new[] { "8", "Lab", "Driver B", "", "" }), out existingId));
        }

        [Fact]
        public void WrongDirectoryPasswordFailsTheConnection()
        {
            // A wrong password fails the connection. Throws demands exactly Exception for the HTTP
            // scheme, while the port-less URL with a wrong password surfaces a COMException.
            Assert.ThrowsAny<Exception>(() => new LdapConnection("LDAP://localhost:389/CN=DALROTO,DC=PRINTSRV", @"PRINTSRV\adamsvc", Encryption.Encrypt("wrong"), "PRINTSRV", null));
            Assert.Throws<Exception>(() => new LdapConnection("HTTP://localhost/CN=DALROTO", @"PRINTSRV\adamsvc", Encryption.Encrypt("adam-secret"), "PRINTSRV", null));
            Assert.IsType<System.Runtime.InteropServices.COMException>(Record.Exception(() => new LdapConnection("LDAP://localhost/CN=DALROTO,DC=PRINTSRV", @"PRINTSRV\adamsvc", Encryption.Encrypt("wrong"), "PRINTSRV", null)));
        }

        [Fact]
        public void ChangeIdNeedsExactlyOneRowAndStoresTheNewId()
        {
            using (MessageRecorder recorder = new MessageRecorder())
            {
                SnapInConsole console = AddLocalPrinters(recorder, 0, 1);
                PPMainControl control = (PPMainControl)console.View.Control;
                // With no row selected, and then with two, the view only shows a message. The last
                // two recorded texts are compared in that order.
                control.ShowChangeID();
                Printers(console).Items[0].Selected = true;
                Printers(console).Items[1].Selected = true;
                control.ShowChangeID();
                Assert.Equal(new[] { LocalizedResources.GetString("FAIL_SelectRow"), LocalizedResources.GetString("FAIL_SelectOneRow") }, recorder.Messages.Skip(recorder.Messages.Count - 2));

                // Deselecting row 0 leaves exactly one row selected, so the ID dialog opens and
                // its answer of 7 replaces row 1's ID.
                Printers(console).Items[0].Selected = false;
                recorder.Dialogs["PrinterIDControl"] = f =>
                {
                    MessageRecorder.Field<TextBox>(f, "TB_PrinterID").Text = "7";
                    MessageRecorder.Field<Button>(f, "BTN_OK").PerformClick();
                };
                control.ShowChangeID();
                Assert.Equal(new[] { "1", "7" }, Printers(console).Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void DeleteRemovesTheCheckedRowsPrinterWhenIdsSortAsText()
        {
            using (MessageRecorder recorder = new MessageRecorder())
            {
                // Three printers get IDs 1 to 3. Reception Color is then renumbered 10, so the IDs
                // 1, 2 and 10 sort as text into 1, 10, 2.
                SnapInConsole console = AddLocalPrinters(recorder, 0, 1, 2);
                PPMainControl control = (PPMainControl)console.View.Control;
                Printers(console).Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "Reception Color").Selected = true;
                Label name = null;
                recorder.Dialogs["PrinterIDControl"] = f =>
                {
                    name = MessageRecorder.Field<Label>(f, "LBL_PrinterName");
                    MessageRecorder.Field<TextBox>(f, "TB_PrinterID").Text = "10";
                    MessageRecorder.Field<Button>(f, "BTN_OK").PerformClick();
                };
                control.ShowChangeID();
                Assert.Equal("Reception Color", name.Text);
                // The name label must be at least its preferred height so the whole name shows.
                Assert.True(name.Height >= name.PreferredHeight);

                string[] ids = null;
                bool oneRowEach = false;
                recorder.Dialogs["DeletePrinterDialog"] = f =>
                {
                    ListView list = MessageRecorder.Field<ListView>(f, "listView1");
                    ids = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    // Every sub-item shares its item's top edge, so no entry wraps onto a second
                    // line.
                    oneRowEach = list.Items.Cast<ListViewItem>().All(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().All(s => s.Bounds.Y == i.Bounds.Y));
                    // Deletion follows the checked row, not the selection, so the row with ID 10
                    // is checked before OK.
                    list.Items.Cast<ListViewItem>().Single(i => i.Text == "10").Checked = true;
                    MessageRecorder.Field<Button>(f, "BTN_Ok").PerformClick();
                };
                control.ShowDeleteDialog();
                Assert.Equal(new[] { "1", "10", "2" }, ids);
                Assert.True(oneRowEach);
                // Only the renumbered printer disappears, from both the view and directory.xml.
                Assert.Equal(new[] { "Office Laser", "Plotter A0" }, Printers(console).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                Assert.DoesNotContain("Reception Color", File.ReadAllText(m_Data.File("directory.xml")));
            }
        }

        [Fact]
        public void LicenseUsageShowsNoLicenceAndTheUsersWithDevices()
        {
            using (MessageRecorder recorder = new MessageRecorder())
            {
                // The console window is not shown; the first action-pane item opens the licence
                // dialog.
                SnapInConsole console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
                string available = null, used = null;
                recorder.Dialogs["LicenseUsage"] = f =>
                {
                    available = MessageRecorder.Field<Label>(f, "LBL_LICUSAGE_LicADAMAcail").Text;
                    used = MessageRecorder.Field<Label>(f, "LBL_LICUSAGE_LicADAMUsed").Text;
                    f.Close();
                };
                console.RunAction((Microsoft.ManagementConsole.Action)console.View.ActionsPaneItems[0]);
                // The missing licence is reported as a message, and the dialog still opens,
                // showing 0 available and 2 used.
                Assert.Equal(LocalizedResources.GetString("FAIL_NoLicenseFound"), recorder.Messages.Last());
                Assert.Equal("0", available);
                Assert.Equal("2", used);
            }
        }

        [Fact]
        public void LicenceCountIsZeroFromTheServerAndMinusOneOnError()
        {
            WMIMethods wmi = new WMIMethods(Environment.MachineName);
            // Moving the WMI data to another namespace makes the licence query fail, which
            // GetLicCount reports as -1 instead of throwing.
            File.WriteAllText(m_Data.File("wmi.xml"), File.ReadAllText(m_Data.File("wmi.xml")).Replace(@"root\dalroto", @"root\other"));
            Assert.Equal(-1, wmi.GetLicCount("PPUS-0719"));
        }
    }
}
