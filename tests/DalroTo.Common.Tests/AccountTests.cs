/*
 * Checks that SystemHelper prefixes a bare account name with the domain but keeps a name that
 * already holds a backslash or @, and that empty, null or unmapped names throw.
 */
using System;
using System.Security.Principal;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class AccountTests
    {
        [Fact]
        public void NtAccountIsQualifiedWithTheDomainUnlessTheNameHasOne()
        {
            Assert.Equal(@"PRINTDOM\jdoe", SystemHelper.GetIdentityReferenceForNTAccount("PRINTDOM", "jdoe").Value);
            Assert.Equal(@"OTHER\jdoe", SystemHelper.GetIdentityReferenceForNTAccount("PRINTDOM", @"OTHER\jdoe").Value);
            Assert.Equal("jdoe@example.com", SystemHelper.GetIdentityReferenceForNTAccount("PRINTDOM", "jdoe@example.com").Value);
            // An empty name, not only null, is expected to give ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => SystemHelper.GetIdentityReferenceForNTAccount("PRINTDOM", ""));
        }

        [Fact]
        public void UnknownAccountHasNoSid()
        {
            Assert.Throws<IdentityNotMappedException>(() => SystemHelper.GetAccountSidAsString(@"NOWHERE\nobody"));
            Assert.Throws<ArgumentNullException>(() => SystemHelper.GetAccountSid(null));
        }
    }
}
