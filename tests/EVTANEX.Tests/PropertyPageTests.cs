/*
 * Builds the console's property sheet from the scope node, edits its pages through their private
 * controls, applies them and reads back the registry and scratch files. Field initializers run
 * first, so the scratch data and the message recorder exist before the constructor body runs. The
 * constructor copies the sample registry, adds the product keys and points JobPath at the scratch
 * folder, and only then creates and shows the sheet, whose pages load those values. Saving goes
 * through ApplyPages(false) after a page is marked Dirty; a failed check returns false and leaves
 * a message text in the recorder. Dispose closes the sheet before the recorder, the registry tree
 * and the scratch data go.
 */
using System;
using System.IO;
using System.Linq;
using DalroTo.Common.Localization;
using DalroTo.Common.Tests;
using DalroTo.VelmeBex.EVTANEX;
using DalroTo.VelmeBex.EVTANEX.PropertyPages;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using System.Windows.Forms;
using Xunit;

namespace EVTANEX.Tests
{
    /// <summary>
    /// The property sheet as the console builds it from the node, and what its pages save.
    /// </summary>
    public class PropertyPageTests : IDisposable
    {
        private readonly StubData m_Data = new StubData();
        /// <summary>
        /// Created before the sheet, so message boxes raised while pages load or apply are closed
        /// and their texts kept.
        /// </summary>
        private readonly MessageRecorder m_Recorder = new MessageRecorder();
        private readonly SnapInConsole m_Console;
        private readonly PropertySheet m_Sheet;

        public PropertyPageTests()
        {
            TestRegistry.CopySample();
            // Each product key named here gets its own subkey. Pages write some settings to these
            // keys as well as to EVTANEX.
            TestRegistry.CreateProductKeys("TPFMExt", "TPFMSISAPIExtension", "TPFMSMon", "TPView");
            // Set before the sheet is built, so the General page loads it as its job path.
            Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\EVTANEX", true).SetValue("JobPath", m_Data.Folder);
            m_Console = new SnapInConsole(typeof(PPSnapIn).Assembly.Location);
            m_Sheet = m_Console.View.ScopeNode.CreatePropertySheet("Properties");
            m_Sheet.Window.Show();
        }

        public void Dispose()
        {
            m_Sheet.Window.Close();
            m_Recorder.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalroto", false);
            m_Data.Dispose();
        }

        private T Page<T>() where T : PropertyPage
        {
            // Each page type appears once on the sheet; Single throws otherwise.
            return m_Sheet.Pages.OfType<T>().Single();
        }

        private static void Type(System.Windows.Forms.Control control, string field, string text)
        {
            // Writes straight into the private text box named by field, reached through
            // reflection.
            MessageRecorder.Field<TextBox>(control, field).Text = text;
        }

        private static object Value(string key, string name)
        {
            // Reads from HKLM\Software\Dalroto. A missing subkey makes OpenSubKey return null and
            // the call throw, while a missing value gives null.
            return Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\" + key).GetValue(name);
        }

        [Fact]
        public void SheetHasTheFourPagesInOrder()
        {
            // The titles are compared in order, which also fixes the indexes used by
            // SetActivePage: 1 is the directory account page and 2 the authentication page.
            Assert.Equal(new[] { "General", "Directory account", "Authentication methods", "Tracking" }, m_Sheet.Pages.Select(p => p.Title));
        }

        [Fact]
        public void NodeChoosesTheFirstActivePageAndTheApplyState()
        {
            PPViewNode node = (PPViewNode)m_Console.View.ScopeNode;
            // These settings are made on the node before the sheet is created: index 2 picks the
            // authentication page, and Apply starts enabled.
            node.SetActivePage(2);
            node.EnableApplyButton(true);
            PropertySheet sheet = node.CreatePropertySheet("Properties");
            sheet.Window.Show();
            // Pumps pending messages so the new sheet has taken its active page and Apply state
            // before they are read.
            Application.DoEvents();
            Assert.IsType<PropPageAuthMethods>(sheet.ActivePage);
            Assert.True(sheet.ApplyEnabled);
            sheet.Window.Close();
        }

        [Fact]
        public void GeneralPageSavesJobFolderAccountAndAgeAndConfiguresThePorts()
        {
            PropPageGeneral page = Page<PropPageGeneral>();
            PropPageGeneralControl control = (PropPageGeneralControl)page.Control;
            // The job path shown is the JobPath value the constructor stored.
            Assert.Equal(m_Data.Folder, control.JobPath);
            string jobs = Path.Combine(m_Data.Folder, "jobs", "new");
            // A folder two levels below the scratch folder that does not exist yet; applying
            // creates it.
            control.JobPath = jobs;
            Type(control, "TB_Name", "webuser");
            Type(control, "TB_Password", "web-secret");
            Type(control, "EDIT_MaxPrintJobAge", "48");
            // Marked dirty as an edit in the dialog would do. ApplyPages(false) then returns true
            // when the save succeeds.
            page.Dirty = true;

            Assert.True(m_Sheet.ApplyPages(false));
            Assert.True(Directory.Exists(jobs));
            Assert.Equal(jobs, Value("EVTANEX", "JobPath"));
            Assert.Equal(jobs, Value("TPFMExt", "JobPath"));
            // The bare name webuser is saved qualified with the machine name.
            Assert.Equal(Environment.MachineName + @"\webuser", Value("TPFMSISAPIExtension", "IISAuthUser"));
            // The age is stored as the number 48 and the password encrypted. The new password also
            // reaches the port-monitor settings in win32.ini.
            Assert.Equal(48, Value("EVTANEX", "MaxPrintJobAge"));
            Assert.Equal("web-secret", Encryption.Decrypt((string)Value("EVTANEX", "IISAuthPwd")));
            Assert.Contains("password=web-secret", File.ReadAllText(m_Data.File("win32.ini")));
        }

        [Fact]
        public void GeneralPageRejectsBadAgeAndNames()
        {
            PropPageGeneral page = Page<PropPageGeneral>();
            PropPageGeneralControl control = (PropPageGeneralControl)page.Control;
            Type(control, "EDIT_MaxPrintJobAge", "x1");
            // The age must be numeric: x1 fails and 12 passes.
            Assert.False(control.CheckMaxPrintJobAge());
            Type(control, "EDIT_MaxPrintJobAge", "12");
            Assert.True(control.CheckMaxPrintJobAge());
            Type(control, "TB_Name", @"DOMAIN\");
            // A name fails when the part before or after the backslash or @ is empty, or when the
            // whole name is empty. A full user@domain passes.
            Assert.False(control.CheckNameFormat());
            Type(control, "TB_Name", "user@");
            Assert.False(control.CheckNameFormat());
            Type(control, "TB_Name", "user@dalroto.local");
            Assert.True(control.CheckNameFormat());
            Type(control, "TB_Name", "");
            Assert.False(control.CheckNameFormat());

            Type(control, "TB_Name", @"DOMAIN\");
            page.Dirty = true;
            // A bad name stops the apply with a message and leaves the stored IIS user as it was.
            Assert.False(m_Sheet.ApplyPages(false));
            Assert.Equal(LocalizedResources.GetString("FAIL_IncorrectUserNameFormat"), m_Recorder.Messages.Last());
            Assert.Equal(@"PRINTSRV\ppweb", Value("EVTANEX", "IISAuthUser"));
        }

        [Fact]
        public void BrowseFillsTheNameFromTheObjectPicker()
        {
            ObjectPickerStandIn.ComRegistration.Register();
            PropPageGeneralControl control = (PropPageGeneralControl)Page<PropPageGeneral>().Control;
            // The handler picks a user in the picker window. Browse then fills TB_Name with that
            // user's user@domain name.
            m_Recorder.Dialogs["PickerWindow"] = f =>
            {
                ListBox list = f.Controls.OfType<ListBox>().Single();
                list.SelectedItem = "John Doe";
                f.AcceptButton.PerformClick();
            };
            MessageRecorder.Field<Button>(control, "BTN_Browse").PerformClick();
            Assert.Equal("jdoe@dalroto.local", MessageRecorder.Field<TextBox>(control, "TB_Name").Text);
        }

        [Fact]
        public void BrowseForAUserWithoutUpnTakesTheSidPath()
        {
            ObjectPickerStandIn.ComRegistration.Register();
            PropPageADAMAccountControl control = (PropPageADAMAccountControl)Page<PropPageADAMAccount>().Control;
            // Index 1 is the directory account page; it is activated before Browse is clicked.
            m_Sheet.SetActivePage(1);
            m_Recorder.Dialogs["PickerWindow"] = f =>
            {
                f.Controls.OfType<ListBox>().Single().SelectedItem = "Kim Akers";
                f.AcceptButton.PerformClick();
            };
            // The picked user has no user@domain name, so the page works from the account's SID
            // instead.
            MessageRecorder.Field<Button>(control, "BTN_Browse").PerformClick();
            // Mono cannot map the SID to an account, so the page falls back to the name on this server.
            Assert.Equal(Environment.MachineName + @"\Kim Akers", MessageRecorder.Field<TextBox>(control, "TB_Name").Text);
        }

        [Fact]
        public void DirectoryAccountPageWritesTheUrlToFourKeysAndTheAccountToThree()
        {
            PropPageADAMAccount page = Page<PropPageADAMAccount>();
            PropPageADAMAccountControl control = (PropPageADAMAccountControl)page.Control;
            // The URL must reach four product keys, while the account and password are checked in
            // only three of them.
            Type(control, "TB_URL", "LDAP://localhost:389/CN=DALROTO,DC=PRINTSRV");
            Type(control, "TB_Name", @"PRINTSRV\adamsvc");
            Type(control, "TB_Password", "new-secret");
            page.Dirty = true;
            Assert.True(m_Sheet.ApplyPages(false));
            foreach (string key in new[] { "TPFMSISAPIExtension", "TPFMSMon", "EVTANEX", "TPFMExt" })
            {
                Assert.Equal("LDAP://localhost:389/CN=DALROTO,DC=PRINTSRV", Value(key, "LdapUrl"));
            }
            foreach (string key in new[] { "TPFMSISAPIExtension", "TPFMSMon", "EVTANEX" })
            {
                Assert.Equal(@"PRINTSRV\adamsvc", Value(key, "LdapUser"));
                Assert.Equal("new-secret", Encryption.Decrypt((string)Value(key, "LdapPwd")));
            }
        }

        [Fact]
        public void LoadedPasswordAndPinAreNotRewritten()
        {
            // A stored PIN exists, yet neither secret is loaded into its page, and both controls
            // report null.
            Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\EVTANEX", true).SetValue("DefaultUserPIN", Encryption.Encrypt("0000"));
            PropPageADAMAccountControl account = (PropPageADAMAccountControl)Page<PropPageADAMAccount>().Control;
            PropPageAuthMethodsControl auth = (PropPageAuthMethodsControl)Page<PropPageAuthMethods>().Control;
            Assert.Null(account.LdapPwd);
            Assert.Null(auth.DefaultUserPIN);

            Page<PropPageADAMAccount>().Dirty = true;
            Page<PropPageAuthMethods>().Dirty = true;
            // Applying with null secrets writes neither value, so keys that lacked them still lack
            // them.
            Assert.True(m_Sheet.ApplyPages(false));
            Assert.Null(Value("TPFMSMon", "LdapPwd"));
            Assert.Null(Value("TPFMExt", "DefaultUserPIN"));
        }

        [Fact]
        public void DirectoryAccountPageMarksAStoredEmptyNameAndRefusesToSaveIt()
        {
            // The empty user is stored before a new sheet is built, so the page loads it and marks
            // TB_Name with an error at once.
            Registry.LocalMachine.OpenSubKey(@"Software\Dalroto\EVTANEX", true).SetValue("LdapUser", "");
            PropertySheet sheet = m_Console.View.ScopeNode.CreatePropertySheet("Properties");
            sheet.Window.Show();
            PropPageADAMAccount page = sheet.Pages.OfType<PropPageADAMAccount>().Single();
            PropPageADAMAccountControl control = (PropPageADAMAccountControl)page.Control;
            ErrorProvider mark = MessageRecorder.Field<ErrorProvider>(control, "errorProvider1");
            Assert.Equal(LocalizedResources.GetString("FAIL_InvalidNameFormat"), mark.GetError(MessageRecorder.Field<TextBox>(control, "TB_Name")));
            page.Dirty = true;
            // The marked name also blocks the apply, with the same message as a badly formed name.
            Assert.False(sheet.ApplyPages(false));
            Assert.Equal(LocalizedResources.GetString("FAIL_IncorrectUserNameFormat"), m_Recorder.Messages.Last());
            // This second sheet is closed here; Dispose closes only the sheet made in the
            // constructor.
            sheet.Window.Close();
        }

        [Fact]
        public void DirectoryAccountPageReportsAMissingKey()
        {
            // Without the monitor's key the account page cannot save. The message contains the
            // read-failure text rather than equalling it.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalroto\TPFMSMon");
            PropPageADAMAccount page = Page<PropPageADAMAccount>();
            page.Dirty = true;
            Assert.False(m_Sheet.ApplyPages(false));
            Assert.Contains(LocalizedResources.GetString("FAIL_ReadMonitorSettings"), m_Recorder.Messages.Last());
        }

        [Fact]
        public void AuthenticationPageStoresPinBarcodeSeccOsAndServerUrl()
        {
            PropPageAuthMethods page = Page<PropPageAuthMethods>();
            PropPageAuthMethodsControl control = (PropPageAuthMethodsControl)page.Control;
            MessageRecorder.Field<CheckBox>(control, "CB_Barcode").Checked = true;
            page.Dirty = true;
            // Turning on barcode with no server URL fails the apply with a message.
            Assert.False(m_Sheet.ApplyPages(false));
            Assert.Equal(LocalizedResources.GetString("FAIL_PPServerURLEmpty"), m_Recorder.Messages.Last());

            // The page is not marked dirty again before the second apply.
            MessageRecorder.Field<TextBox>(control, "EDIT_DefaultUserPIN").Text = "1234";
            control.PPServerURL = "https://pp.dalroto.local";
            MessageRecorder.Field<TextBox>(control, "EDIT_EMailServerName").Text = "mail.dalroto.local";
            MessageRecorder.Field<CheckBox>(control, "CB_ForcePinEntry_asDefault").Checked = true;
            MessageRecorder.Field<CheckBox>(control, "CB_SecOS").Checked = true;
            Assert.True(m_Sheet.ApplyPages(false));
            // The PIN is stored encrypted in two keys. Barcode, forced PIN, mail server and SeccOS
            // go to subkeys, with a ticked box saved as 1.
            Assert.Equal("1234", Encryption.Decrypt((string)Value("EVTANEX", "DefaultUserPIN")));
            Assert.Equal("1234", Encryption.Decrypt((string)Value("TPFMExt", "DefaultUserPIN")));
            Assert.Equal(1, Value(@"EVTANEX\BarCodeScan", "Activate"));
            Assert.Equal(1, Value(@"TPFMExt\BarCodeScan", "ForcePinEntry"));
            Assert.Equal("mail.dalroto.local", Value(@"TPFMExt\BarCodeScan", "Mailserver"));
            Assert.Equal(1, Value(@"TPFMExt\SeccOS", "Activate"));
            ListView settings = MessageRecorder.Field<ListView>(m_Console.View.Control, "m_ListSettings");
            // After applying, the main view's settings list shows the new values in the three rows
            // from the ninth on.
            Assert.Equal(new[] { "Activated", "mail.dalroto.local", "Activated" }, settings.Items.Cast<ListViewItem>().Skip(8).Take(3).Select(i => i.SubItems[1].Text));
            // The server URL is written into the printer directory data as a property.
            Assert.Contains("<property name=\"DalroTo-fmpPPServerURL\">https://pp.dalroto.local</property>", File.ReadAllText(m_Data.File("directory.xml")));
        }
    }
}
