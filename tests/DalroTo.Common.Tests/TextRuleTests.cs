/*
 * Fixes the string rules of SystemHelper through examples: random strings, port, e-mail and URL
 * checks, UNC and URI parsing, digit extraction, exception message chaining, e-mail bracketing,
 * SQL escaping, and reading the common name from a certificate subject. Each assert shows an
 * accepted input, a rejected one, or the fallback returned for text that does not parse.
 */
using System;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class TextRuleTests
    {
        [Fact]
        public void RandomStringHasTheAskedLengthUpToAGuid()
        {
            Assert.Equal(12, SystemHelper.CreateRandomString(12).Length);
            Assert.NotEqual(SystemHelper.CreateRandomString(12), SystemHelper.CreateRandomString(12));
            // A length above 36, the length of a hyphenated GUID string, gives an empty string
            // instead of a shorter one.
            Assert.Equal(string.Empty, SystemHelper.CreateRandomString(37));
        }

        [Theory]
        [InlineData("65535", true)]
        [InlineData("65536", false)]
        public void PortRange(string port, bool valid)
        {
            // 65535 is the highest TCP and UDP port number, so 65536 must be rejected.
            Assert.Equal(valid, SystemHelper.ValidatePort(port));
        }

        [Fact]
        public void EmailAndUrlRules()
        {
            Assert.True(SystemHelper.ValidateEmailAdr("john.doe@mail.example.com"));
            Assert.False(SystemHelper.ValidateEmailAdr("john.doe"));
            Assert.False(SystemHelper.ValidateEmailAdr(""));
            // The scheme check ignores case, other schemes are rejected, and a URL with a path is
            // rejected too.
            Assert.True(SystemHelper.ValidateUrl("HTTPS://print.example.com"));
            Assert.False(SystemHelper.ValidateUrl("ftp://print.example.com"));
            Assert.False(SystemHelper.ValidateUrl("http://print.example.com/path"));
        }

        [Fact]
        public void UncAndUriParts()
        {
            Assert.Equal("srv", SystemHelper.GetServernameFromUncPath(@"\\srv\share\folder"));
            Assert.Equal(@"share\folder", SystemHelper.GetShareFromUncPath(@"\\srv\share\folder"));
            Assert.Equal(string.Empty, SystemHelper.GetServernameFromUncPath(@"\\srv"));
            Assert.Equal("host.example.com", SystemHelper.GetHostNameFromUri("https://host.example.com:8443/x"));
            // Text that does not parse comes back unchanged as the host, and its port falls back
            // to the given default. Without an explicit port, https gives 443.
            Assert.Equal("no uri", SystemHelper.GetHostNameFromUri("no uri"));
            Assert.Equal(8443, SystemHelper.GetPortFromUri("https://host.example.com:8443/x", 1));
            Assert.Equal(443, SystemHelper.GetPortFromUri("https://host.example.com/x", 1));
            Assert.Equal(7, SystemHelper.GetPortFromUri("no uri", 7));
        }

        [Fact]
        public void NumbersAndExceptionMessages()
        {
            // Only digits are kept, so separators inside a number are dropped. Null gives an empty
            // string.
            Assert.Equal("4711", SystemHelper.GetNumbersFromString("ID 47-11"));
            Assert.Equal(string.Empty, SystemHelper.GetNumbersFromString(null));
            var exception = new Exception("outer.", new InvalidOperationException("inner."));
            // The messages of the exception and its inner exception are joined with spaces after
            // the prefix. A null prefix or a null exception leaves that part out.
            Assert.Equal("Failed: outer. inner.", SystemHelper.AddExceptionMessage("Failed:", exception));
            Assert.Equal("outer. inner.", SystemHelper.AddExceptionMessage(null, exception));
            Assert.Equal("base", SystemHelper.AddExceptionMessage("base", null));
        }

        [Theory]
        [InlineData("a@b.com", "<a@b.com>")]
        [InlineData("<a@b.com", "<a@b.com>")]
        [InlineData("a@b.com>", "<a@b.com>")]
        [InlineData("<a@b.com>", "<a@b.com>")]
        [InlineData("", "")]
        public void EmailAddressIsBracketedForSending(string address, string expected)
        {
            Assert.Equal(expected, SystemHelper.PrepareEmailAddressForSending(address));
        }

        [Fact]
        public void SqlEscapes()
        {
            Assert.Equal("O''Brien", SystemHelper.EscapeValueForSqlWhere("O'Brien"));
            // Percent, both brackets and asterisk are each wrapped in brackets so they match
            // literally, and single quotes are doubled as in the plain escape.
            Assert.Equal("50[%] [[]x[]] [*] ''", SystemHelper.EscapeLikeValueForSqlWhere("50% [x] * '"));
            Assert.Equal(string.Empty, SystemHelper.EscapeLikeValueForSqlWhere(null));
        }

        [Fact]
        public void CertNameIsTheCommonNameOfTheSubject()
        {
            Assert.Equal("print.example.com", SystemHelper.GetCertNameFromCertSubject("CN=print.example.com, O=Example, C=CH"));
            // CN is found at any position. A subject without CN throws FormatException.
            Assert.Equal("single", SystemHelper.GetCertNameFromCertSubject("O=Example, CN=single"));
            Assert.Throws<FormatException>(() => SystemHelper.GetCertNameFromCertSubject("O=Example"));
            Assert.Throws<ArgumentNullException>(() => SystemHelper.GetCertNameFromCertSubject(null));
        }
    }
}
