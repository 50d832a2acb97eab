using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalroTo.Common.Tests
{
    /// <summary>
    /// A scratch copy of the stand-ins' data folder (stubs/data) that the stand-ins read while the
    /// test runs.
    /// </summary>
    public sealed class StubData : IDisposable
    {
        private readonly ScratchFolder m_Scratch = new ScratchFolder();

        public StubData()
        {
            string source = Path.Combine(FindRepositoryRoot(), "stubs", "data");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(m_Scratch.Path, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                System.IO.File.Copy(file, target);
            }
            Environment.SetEnvironmentVariable("DALROTO_STUB_DATA", m_Scratch.Path);
        }

        public string Folder { get { return m_Scratch.Path; } }

        public string File(string name)
        {
            return m_Scratch.File(name);
        }

        public static string FindRepositoryRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "data")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DALROTO_STUB_DATA", null);
            m_Scratch.Dispose();
        }
    }
}
