using System;
using System.IO;
using DalroTo.Common.Tests;
using Microsoft.Win32;

namespace EVTANEX.Tests
{
    /// <summary>
    /// The product keys the tests start from, in the scratch registry of the test run.
    /// </summary>
    public static class TestRegistry
    {
        public static void CreateProductKeys(params string[] products)
        {
            foreach (string product in products)
            {
                Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\" + product).Close();
            }
        }

        /// <summary>
        /// The sample machine registry (stubs/data/registry) put into the test run's registry, as
        /// start.sh gives it to the console.
        /// </summary>
        public static void CopySample()
        {
            StubData.CopyFolder(Path.Combine(StubData.FindRepositoryRoot(), "stubs", "data", "registry"), Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
        }
    }
}
