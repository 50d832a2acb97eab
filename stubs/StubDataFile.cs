// Shared by the stand-ins (compiled into each of them): the files of the stand-ins' data folder,
// named by DALROTO_STUB_DATA (default stubs/data).
using System;
using System.IO;
using System.Xml.Linq;

namespace DalroTo.StandIns
{
    internal static class StubDataFile
    {
        private static readonly object m_Lock = new object();

        public static string PathOf(string name)
        {
            string folder = Environment.GetEnvironmentVariable("DALROTO_STUB_DATA");
            return Path.Combine(string.IsNullOrEmpty(folder) ? Path.Combine("stubs", "data") : folder, name);
        }

        /// <summary>Runs an action on the loaded file; writes the file back when the action asks to.</summary>
        public static T Use<T>(string name, Func<XDocument, T> action, bool save)
        {
            lock (m_Lock)
            {
                XDocument document = XDocument.Load(PathOf(name));
                T result = action(document);
                if (save)
                {
                    document.Save(PathOf(name));
                }
                return result;
            }
        }
    }
}
