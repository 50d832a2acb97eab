/*
 * Starts the SqlServer program from the repository's stubs folder under mono for the length of a
 * using block. The constructor blocks until the program prints its first line. Dispose kills the
 * process, waits for it to exit and releases it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DalroTo.Common.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer) running on the stand-in data for one test.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly Process m_Process;

        public SqlServerStandIn()
        {
            string server = Path.Combine(StubData.FindRepositoryRoot(), "stubs", "SqlServer", "bin", "Debug", "net48", "SqlServer.exe");
            m_Process = Process.Start(new ProcessStartInfo("mono", "\"" + server + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            m_Process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            m_Process.Dispose();
        }
    }
}
