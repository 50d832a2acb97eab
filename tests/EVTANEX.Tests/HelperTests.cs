/*
 * Tests the snap-in's helper calls, one behaviour per test: secret encryption, account-name
 * checks, directory escaping and SID parsing, spooler and card-reader listing, port-monitor
 * configuration, shares, adding and connecting printers, and policy refresh. Tests that touch
 * accounts, the spooler, shares or policy first open a StubData scope. Most of them read back or
 * rewrite its win32.ini, so each assertion sees what the earlier call in that same scope wrote.
 * The encryption and escaping tests need no such scope.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalroTo.Common;
using DalroTo.Common.NativeMethods;
using DalroTo.Common.Tests;
using DalroTo.VelmeBex.EVTANEX;
using Xunit;

namespace EVTANEX.Tests
{
    /// <summary>
    /// The snap-in's helpers and the library's spooler, share and policy calls, through the
    /// WMI and native stand-ins on scratch data.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void StoredSecretsRoundTripWithBlockPadding()
        {
            // A one-character and a three-character secret are both shorter than one 8-byte block,
            // so each must come out padded to a whole block.
            foreach (string secret in new[] { "a", "abc" })
            {
                string cipher = Encryption.Encrypt(secret);
                // The cipher is decoded from Base64 only to measure its raw length, which must
                // divide by 8 whatever the secret's length.
                Assert.Equal(0, System.Convert.FromBase64String(cipher).Length % 8);
                Assert.Equal(secret, Encryption.Decrypt(cipher));
            }
            // Null in, and a string that does not decrypt, both give an empty string rather than
            // an exception.
            Assert.Equal(string.Empty, Encryption.Encrypt(null));
            Assert.Equal(string.Empty, Encryption.Decrypt("AAAA"));
        }

        [Fact]
        public void UserNamesAreCheckedAgainstTheAccounts()
        {
            using (new StubData())
            {
                // A domain-qualified name passes with the PRINTSRV domain but fails for the same
                // account under another domain. A bare account name passes, and a name holding a
                // double quote fails.
                Assert.True(HelperClass.CheckUserName(@"PRINTSRV\ppweb"));
                Assert.True(HelperClass.CheckUserName("jdoe"));
                Assert.False(HelperClass.CheckUserName(@"OTHER\ppweb"));
                Assert.False(HelperClass.CheckUserName("nobody\"x"));
            }
        }

        [Fact]
        public void DirectoryValuesAreEscapedAndSidsDecoded()
        {
            // Each comma, parenthesis and backslash becomes a backslash plus two hex digits (comma
            // to \2C, '(' to \28, ')' to \29, '\' to \5C), while letters and spaces stay as they
            // are. Null gives an empty string.
            Assert.Equal(@"Printer\2C 1\28a\29\5C", HelperClass.EscapeString(@"Printer, 1(a)\"));
            Assert.Equal(string.Empty, HelperClass.EscapeString(null));
            Assert.Equal("S-1-5-32-544", HelperClass.GetObjectSidFromHex("01020000000000052000000020020000").Value);
            // A three-digit hex string yields null rather than an exception.
            Assert.Null(HelperClass.GetObjectSidFromHex("010"));
        }

        [Fact]
        public void SpoolerPrintersAndCardReadersAreListed()
        {
            using (new StubData())
            {
                // The names are compared in order, so printers[0] is Office Laser and printers[1]
                // is Plotter A0. The location containing a comma must come back whole.
                List<PRINTER_INFO_2> printers = HelperClass.GetPrinterList(string.Empty);
                Assert.Equal(new[] { "Office Laser", "Plotter A0", "Reception Color" }, printers.Select(p => p.pPrinterName));
                Assert.Equal("HP DesignJet T1200", printers[1].pDriverName);
                Assert.Equal("Floor 2, room 204", printers[0].pLocation);
                Assert.Equal(new[] { "OMNIKEY CardMan 5x21 0" }, HelperClass.GetCardReaderNames());
            }
        }

        [Fact]
        public void PortMonitorConfigurationIsCheckedAndSet()
        {
            using (StubData data = new StubData())
            {
                // Before any configuration the port check fails.
                Assert.False(HelperClass.CheckPortConfigurations(string.Empty));
                int lastError;
                // The lastError out value is only filled, never asserted. The call's success shows
                // as the new password written into win32.ini.
                Assert.True(HelperClass.SetPortMonitorConfig(string.Empty, @"PRINTSRV\ppweb", "new-secret", out lastError));
                Assert.Contains("password=new-secret", File.ReadAllText(data.File("win32.ini")));
                // Account and password alone do not satisfy the check.
                Assert.False(HelperClass.CheckPortConfigurations(string.Empty));

                // A directory line is inserted after mode=0, after which the check passes. The
                // Replace depends on the ini holding exactly "mode=0\n"; with other line endings
                // nothing changes and the next assertion fails.
                File.WriteAllText(data.File("win32.ini"), File.ReadAllText(data.File("win32.ini")).Replace("mode=0\n", "mode=0\ndirectory=C:\\Jobs\n"));
                Assert.True(HelperClass.CheckPortConfigurations(string.Empty));
            }
        }

        [Fact]
        public void NoPrintersAndNoReaders()
        {
            using (StubData data = new StubData())
            {
                // The ini is reduced to a single local port. No printers or readers are then
                // listed, and the port check returns true.
                File.WriteAllText(data.File("win32.ini"), "[port]\nname=LPT1:\nmonitor=Local Port\n");
                Assert.Empty(HelperClass.GetPrinterList(string.Empty));
                Assert.Empty(HelperClass.GetCardReaderNames());
                Assert.True(HelperClass.CheckPortConfigurations(string.Empty));
            }
        }

        [Fact]
        public void SharesAreCreatedAndRemoved()
        {
            using (StubData data = new StubData())
            {
                // Passing true stores the share with a trailing $ on its name. The second,
                // identical create must not throw.
                SystemHelper.CreateShare("PRINTSRV", @"C:\Scans", "Scans", "Scanned jobs", true);
                Assert.Contains("name=Scans$", File.ReadAllText(data.File("win32.ini")));
                SystemHelper.CreateShare("PRINTSRV", @"C:\Scans", "Scans", "Scanned jobs", true);
                // The first removal returns 0 and a repeat for the same name returns 2310, so
                // callers can tell a removed share from one already gone. The name must be given
                // with its $.
                Assert.Equal(0, SystemHelper.RemoveShare("PRINTSRV", "Scans$"));
                Assert.Equal(2310, SystemHelper.RemoveShare("PRINTSRV", "Scans$"));
                Assert.DoesNotContain("Scans$", File.ReadAllText(data.File("win32.ini")));
            }
        }

        [Fact]
        public void SpoolerAddsAndConnectsPrinters()
        {
            using (StubData data = new StubData())
            {
                Assert.True(Winspool.AddPrinter("Label Printer", "Zebra ZT410", "PPPORT2:", "winprint"));
                // A duplicate add and an add on an unknown port both return false instead of
                // throwing.
                Assert.False(Winspool.AddPrinter("Label Printer", "Zebra ZT410", "PPPORT2:", "winprint"));
                Assert.False(Winspool.AddPrinter("Other", "Zebra ZT410", "NOPORT:", "winprint"));

                var availability = new Dictionary<string, string>();
                // On success the dictionary is filled with the printer's fields under keys such as
                // name. An unknown printer returns false.
                Assert.True(Winspool.CheckPrinterAvailability("Label Printer", availability));
                Assert.Equal("Label Printer", availability["name"]);
                Assert.False(Winspool.CheckPrinterAvailability("Missing", new Dictionary<string, string>()));

                var connected = new Dictionary<string, string>();
                PRINTER_INFO_2 info = new PRINTER_INFO_2();
                // The connect call fills the dictionary with the chosen printer's share, here
                // OfficeLaser.
                Assert.True(Winspool.ConnectToPrinterDlg(new System.IntPtr(1), ref info, connected));
                Assert.Equal("OfficeLaser", connected["share"]);
                // true refreshes the machine policy and false the user policy. Each call writes
                // its own [refresh] section with count=1 into win32.ini.
                Assert.True(UserenvOperation.RefreshPolicy(true));
                Assert.True(UserenvOperation.RefreshPolicy(false));
                string ini = File.ReadAllText(data.File("win32.ini"));
                Assert.Contains("[refresh]\ntarget=machine\ncount=1\n", ini);
                Assert.Contains("[refresh]\ntarget=user\ncount=1\n", ini);

                // With the OfficeLaser and ReceptionColor share entries emptied, connecting
                // returns false.
                File.WriteAllText(data.File("win32.ini"), File.ReadAllText(data.File("win32.ini")).Replace("share=OfficeLaser", "share=").Replace("share=ReceptionColor", "share="));
                Assert.False(Winspool.ConnectToPrinterDlg(new System.IntPtr(1), ref info, new Dictionary<string, string>()));
            }
        }
    }
}
