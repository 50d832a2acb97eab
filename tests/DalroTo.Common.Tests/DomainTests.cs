/*
 * Checks the domain helpers of SystemHelper against a directory store that StubData copies into a
 * scratch folder for each test. JoinThisComputer edits that copy so the local machine either
 * becomes a member of the stored domain or a controller of a second domain. The asserts then read
 * whether the computer is a controller and how an account name is qualified. One test only checks
 * the marshalled size of a native filter struct.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class DomainTests
    {
        /// <summary>
        /// Swaps the one member entry in the copied store for the given XML. It must run inside a
        /// StubData block, because it rewrites only that scratch copy. If the store lacks that
        /// exact entry, Replace leaves the text unchanged.
        /// </summary>
        private static void JoinThisComputer(StubData data, string element)
        {
            string store = File.ReadAllText(data.File("directory.xml"));
            File.WriteAllText(data.File("directory.xml"), store.Replace("<member>WKS042</member>", element));
        }

        [Fact]
        public void ObjectPickerFilterFlagsHaveTheNativeSize()
        {
            Assert.Equal(16, System.Runtime.InteropServices.Marshal.SizeOf(typeof(DalroTo.Common.DirectoryServices.DSOPFilterFlags)));
        }

        [Fact]
        public void ComputerOutsideTheDomainIsNoControllerAndUsesItsOwnName()
        {
            using (new StubData())
            {
                Assert.False(SystemHelper.IsLocalComputerAnDomainController());
                Assert.Equal(Environment.MachineName + @"\jdoe", SystemHelper.GetIdentityReferenceForNTAccount(null, "jdoe").Value);
            }
        }

        [Fact]
        public void MemberAndControllerOfTheStoredDomain()
        {
            using (StubData data = new StubData())
            {
                JoinThisComputer(data, "<member>" + Environment.MachineName + "</member>");
                Assert.False(SystemHelper.IsLocalComputerAnDomainController());
                Assert.Equal(@"dalroto.local\jdoe", SystemHelper.GetIdentityReferenceForNTAccount(null, "jdoe").Value);

            }
            using (StubData data = new StubData())
            {
                // The inserted text closes the first domain element and opens a second domain
                // whose controller is this machine's name qualified with that domain. It also
                // drops the original member entry, so the machine is a controller but not a
                // member.
                JoinThisComputer(data, "</domain><domain name=\"other.local\"><controller>" + Environment.MachineName + ".other.local</controller>");
                Assert.True(SystemHelper.IsLocalComputerAnDomainController());
            }
        }

        [Fact]
        public void NetBiosNameComesFromThePartitions()
        {
            using (new StubData())
            {
                Assert.Equal("DALROTO", SystemHelper.GetDomainNetBiosName("dalroto.local"));
                Assert.Throws<ArgumentNullException>(() => SystemHelper.GetDomainNetBiosName(""));
            }
        }
    }
}
