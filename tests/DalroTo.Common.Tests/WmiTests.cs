/*
 * Checks the WMI-backed helpers, WmiRegistry and Service against data that StubData copies for
 * each test. Printer, disk, OS and product lookups read that data. The registry tests write real
 * keys under a GUID-named subkey of the local machine hive and delete the tree at the end. The
 * service tests start, stop, restart and configure entries, then read the changed state back.
 * Unknown names give false, empty strings or zero, but a missing profiles path throws.
 */
using System;
using System.IO;
using System.Management;
using System.ServiceProcess;
using Microsoft.Win32;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class WmiTests
    {
        /// <summary>
        /// A default-constructed credentials object shared by every test in the class.
        /// </summary>
        private static readonly WmiCredentials Local = new WmiCredentials();

        [Fact]
        public void PrintersAndTheirPorts()
        {
            using (new StubData())
            {
                Assert.True(SystemHelper.PrinterExits(Local, "Plotter A0"));
                Assert.False(SystemHelper.PrinterExits(Local, "No Such Printer"));
                Assert.Equal("PPPORT2:", SystemHelper.GetPrinterPort(Local, "Plotter A0"));
                // A name containing single quotes still gives an empty string and no exception.
                Assert.Equal(string.Empty, SystemHelper.GetPrinterPort(Local, "No 'Such' Printer"));
            }
        }

        [Fact]
        public void MachineFactsFromWmi()
        {
            using (new StubData())
            {
                Assert.Equal(53687091200L, SystemHelper.GetFreeDiskSpace(Local, "C:"));
                // An unknown drive gives 0 instead of an exception.
                Assert.Equal(0L, SystemHelper.GetFreeDiskSpace(Local, "Q:"));

                OperatingSystem os;
                string systemDrive;
                // The out values carry the platform and version from the data, and the system
                // drive uses the same drive-letter form that GetFreeDiskSpace takes.
                Assert.True(SystemHelper.GetOSVersion(Local, out os, out systemDrive));
                Assert.Equal(PlatformID.Win32NT, os.Platform);
                Assert.Equal(new Version(10, 0, 17763), os.Version);
                Assert.Equal("C:", systemDrive);

                Assert.True(SystemHelper.IsProductInstalled(Local, "DalroTo Personal Printing"));
                Assert.False(SystemHelper.IsProductInstalled(Local, "Other Product"));
            }
        }

        [Fact]
        public void RegistryThroughWmiGetsSetsCreatesAndEnumerates()
        {
            using (new StubData())
            using (WmiRegistry registry = new WmiRegistry())
            {
                // A fresh GUID-named key keeps runs apart, and Connect is called before any read
                // or write.
                string key = @"SOFTWARE\DalroToTests\" + Guid.NewGuid().ToString("N");
                registry.Connect(Local);
                registry.CreateKey(RegistryHive.LocalMachine, key + @"\Sub");
                registry.SetValue(RegistryHive.LocalMachine, key, "Name", "value 1", RegistryValueKind.String);
                // 7u with DWord matches the unsigned value that GetDWordValue is compared with. A
                // missing value returns the supplied default.
                registry.SetValue(RegistryHive.LocalMachine, key, "Count", 7u, RegistryValueKind.DWord);

                Assert.Equal("value 1", registry.GetStringValue(RegistryHive.LocalMachine, key, "Name", "default"));
                Assert.Equal(7u, registry.GetDWordValue(RegistryHive.LocalMachine, key, "Count", 0));
                Assert.Equal("default", registry.GetStringValue(RegistryHive.LocalMachine, key, "Missing", "default"));
                // The subkey name is compared case-insensitively. The direct Registry read
                // confirms that the WMI write reached the real registry.
                Assert.Equal("sub", Assert.Single(registry.EnumKey(RegistryHive.LocalMachine, key)), StringComparer.OrdinalIgnoreCase);
                Assert.Equal("value 1", (string)Registry.LocalMachine.OpenSubKey(key).GetValue("Name"));
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void XmlObjectRoundTripsThroughTheRegistry()
        {
            using (new StubData())
            {
                string key = @"SOFTWARE\DalroToTests\" + Guid.NewGuid().ToString("N");
                Registry.LocalMachine.CreateSubKey(key).Close();
                // The object is stored as XML text in one value and read back with equal
                // properties. A missing value gives null.
                SystemHelper.SerializeXmlObjectToReg(Local, RegistryHive.LocalMachine, key, "Settings", new SampleSettings { Server = "srv", Port = 42 }, typeof(SampleSettings));
                var loaded = (SampleSettings)SystemHelper.DeserializeXmlObjectFromReg(Local, RegistryHive.LocalMachine, key, "Settings", typeof(SampleSettings));
                Assert.Equal("srv", loaded.Server);
                Assert.Equal(42, loaded.Port);
                Assert.Null(SystemHelper.DeserializeXmlObjectFromReg(Local, RegistryHive.LocalMachine, key, "Missing", typeof(SampleSettings)));
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void ProfilesPathComesFromTheRegistry()
        {
            using (new StubData())
            {
                const string key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
                // The value is written directly to the registry and read back through WMI. Once it
                // is removed, the helper throws instead of returning a default.
                Registry.LocalMachine.CreateSubKey(key).SetValue("ProfilesDirectory", @"C:\Users");
                Assert.Equal(@"C:\Users", SystemHelper.GetWindowsProfilesPath(Local));
                Registry.LocalMachine.OpenSubKey(key, true).DeleteValue("ProfilesDirectory");
                Assert.ThrowsAny<Exception>(() => SystemHelper.GetWindowsProfilesPath(Local));
            }
        }

        [Fact]
        public void ServicesStartStopAndReportStatus()
        {
            using (new StubData())
            {
                Assert.True(Service.CheckExist("TPFMSvc"));
                // The copied data has the service stopped. Start and Stop then change what
                // CheckRunning reports, and the image path comes back with its quotes and
                // argument.
                Assert.Equal(ServiceControllerStatus.Stopped, Service.GetControllerStatus("TPFMSvc"));
                Assert.True(Service.Start(Local, "TPFMSvc"));
                Assert.True(Service.CheckRunning(Local, "TPFMSvc"));
                Assert.True(Service.Stop(Local, "TPFMSvc"));
                Assert.False(Service.CheckRunning(Local, "TPFMSvc"));
                Assert.Equal(@"""C:\Program Files\DalroTo\TPFMSvc.exe"" -service", Service.GetImagePath(Local, "TPFMSvc"));
            }
        }

        [Fact]
        public void RestartRestartsRunningDependents()
        {
            using (new StubData())
            {
                Assert.True(Service.Start(Local, "TPFMSvc"));
                // Restarting Spooler must leave the already started TPFMSvc running as well.
                Assert.True(Service.Restart(Local, "Spooler"));
                Assert.True(Service.CheckRunning(Local, "Spooler"));
                Assert.True(Service.CheckRunning(Local, "TPFMSvc"));
            }
        }

        [Fact]
        public void ConfigureChangesTheServiceInstance()
        {
            using (var data = new StubData())
            {
                // The named method runs with one named argument, and the change shows up in the
                // copied wmi.xml. A call that fails, such as StartService on TPTrackSvc, or an
                // unknown method name gives false.
                Assert.True(Service.Configure(Local, "TPFMSvc", "ChangeStartMode", "StartMode", "Automatic"));
                Assert.Contains("<property name=\"StartMode\">Automatic</property>", File.ReadAllText(data.File("wmi.xml")));
                Assert.False(Service.Configure(Local, "TPTrackSvc", "StartService", "StartMode", "Automatic"));
                Assert.False(Service.Configure(Local, "TPFMSvc", "NoSuchMethod", "StartMode", "Automatic"));
            }
        }

        [Fact]
        public void AddDependencyKeepsTheExistingDependencies()
        {
            using (new StubData())
            {
                const string key = @"SYSTEM\CurrentControlSet\Services\TPFMSvc";
                // Spooler is already a dependency, so adding it again keeps a single entry, and
                // adding TPTrackSvc keeps Spooler. Afterwards both services list TPFMSvc as their
                // only dependent.
                Registry.LocalMachine.CreateSubKey(key).SetValue("DependOnService", new[] { "Spooler" }, RegistryValueKind.MultiString);
                Assert.True(Service.AddDependencyWMI("TPFMSvc", "Spooler"));
                Assert.Equal(new[] { "Spooler" }, new ManagementObject("Win32_Service.Name='TPFMSvc'")["ServiceDependencies"]);
                Assert.True(Service.AddDependencyWMI("TPFMSvc", "TPTrackSvc"));
                Registry.LocalMachine.DeleteSubKeyTree(key);
                foreach (string dependency in new[] { "Spooler", "TPTrackSvc" })
                {
                    Assert.Equal("TPFMSvc", Assert.Single(new ServiceController(dependency).DependentServices).ServiceName);
                }
            }
        }

        [Fact]
        public void MissingServiceFails()
        {
            using (new StubData())
            {
                // Every call on an unknown service reports failure by its return value, not by an
                // exception.
                Assert.False(Service.CheckExist("NoSuchService"));
                Assert.False(Service.Start(Local, "NoSuchService"));
                Assert.False(Service.Stop(Local, "NoSuchService"));
                Assert.Equal(string.Empty, Service.GetImagePath(Local, "NoSuchService"));
            }
        }
    }
}
