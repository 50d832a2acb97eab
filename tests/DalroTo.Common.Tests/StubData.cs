/*
 * Gives each test a scratch copy of stubs/data and points the DALROTO_STUB_DATA environment
 * variable at it, so helpers and stub processes read and write that copy instead of the repository
 * files. Because the variable is process-wide, the assembly attribute turns off parallel test
 * runs.
 */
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
            CopyFolder(Path.Combine(FindRepositoryRoot(), "stubs", "data"), m_Scratch.Path);
            Environment.SetEnvironmentVariable("DALROTO_STUB_DATA", m_Scratch.Path);
        }

        /// <summary>Copies the files below source to the same places below target.</summary>
        public static void CopyFolder(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Strips the source prefix and its separator to get the relative path. For
                // example, source /r/data with file /r/data/a/b.xml gives a/b.xml below target.
                string copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                System.IO.File.Copy(file, copy, true);
            }
        }

        public string Folder { get { return m_Scratch.Path; } }

        public string File(string name)
        {
            return m_Scratch.File(name);
        }

        public static string FindRepositoryRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the folder of the test binaries until a parent contains stubs/data.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "data")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public void Dispose()
        {
            // Clears the variable before the folder is deleted, so nothing later is pointed at a
            // removed path.
            Environment.SetEnvironmentVariable("DALROTO_STUB_DATA", null);
            m_Scratch.Dispose();
        }
    }
}
