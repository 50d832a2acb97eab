/*
 * Checks machine-level helpers of SystemHelper: writing assembly versions to the log file, the
 * instance handle of a module, whether a port is in use, and whether a name means the local host.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class MachineTests
    {
        [Fact]
        public void AssemblyVersionsAreLogged()
        {
            SystemHelper.LogAssemblyVersions();
            string log = File.ReadAllText(BaseLogger.LogFileName);
            Assert.Contains("DalroTo.Common | ", log);
        }

        [Fact]
        public void InstanceHandleOfNoModuleIsZero()
        {
            // A null module yields a zero handle instead of throwing, while the library's own
            // module yields a non-zero one.
            Assert.Equal(IntPtr.Zero, SystemHelper.GetInstanceHandle(null));
            Assert.NotEqual(IntPtr.Zero, SystemHelper.GetInstanceHandle(typeof(SystemHelper).Module));
        }

        [Fact]
        public void PortInUseIsFound()
        {
            // IPAddress.Any with port 0 takes a free port on all interfaces. The listener stays
            // open while PortUsage checks it and is stopped in finally.
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.True(SystemHelper.PortUsage(port, ProtocolType.Tcp));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PlainMachineFacts()
        {
            Assert.True(SystemHelper.IsLocalHost("127.0.0.1"));
            Assert.True(SystemHelper.IsLocalHost(Environment.MachineName));
            Assert.Throws<ArgumentNullException>(() => SystemHelper.IsLocalHost(""));
        }
    }
}
