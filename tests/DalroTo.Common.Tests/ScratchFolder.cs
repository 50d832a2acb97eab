using System;
using System.IO;

namespace DalroTo.Common.Tests
{
    /// <summary>
    /// A fresh folder below the temp path, removed again when the test ends.
    /// </summary>
    public sealed class ScratchFolder : IDisposable
    {
        public string Path { get; private set; }

        public ScratchFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DalroToTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
