/*
 * Runs the LicenseServer program from the repository's stubs folder under mono on a free loopback
 * port and expects IsLicenseValid to return false from it. A port with no listener throws
 * SocketException, and an empty host throws ArgumentNullException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class LicenseTests
    {
        private static int FreePort()
        {
            // Binding to port 0 lets the operating system choose an unused port, which is read
            // back and released for the caller.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void LicenceServerStandInRefusesTheLicence()
        {
            int port = FreePort();
            string server = Path.Combine(StubData.FindRepositoryRoot(), "stubs", "LicenseServer", "bin", "Debug", "net48", "LicenseServer.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    // Blocks until the server writes its first line, which is taken as the sign
                    // that it is ready before the check connects.
                    process.StandardOutput.ReadLine();
                    Assert.False(SystemHelper.IsLicenseValid("127.0.0.1", port));
                }
                finally
                {
                    process.Kill();
                }
            }
        }

        [Fact]
        public void RefusedConnectionThrows()
        {
            Assert.ThrowsAny<SocketException>(() => SystemHelper.IsLicenseValid("127.0.0.1", FreePort()));
            Assert.Throws<ArgumentNullException>(() => SystemHelper.IsLicenseValid("", 80));
        }
    }
}
