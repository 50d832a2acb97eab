/*
 * Runs /bin/sh and /bin/echo through SystemHelper.StartProcess to check the exit-code and
 * standard-output overloads. It also checks that StartProcessWithExceptions throws in cases where
 * StartProcess returns false.
 */
using System;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class ProcessTests
    {
        [Fact]
        public void StartProcessWaitsAndReturnsExitCode()
        {
            int exitCode;
            // The shell's exit 3 comes back through the out parameter. An empty program name gives
            // false instead of an exception.
            Assert.True(SystemHelper.StartProcess("/bin/sh", "-c \"exit 3\"", true, true, out exitCode));
            Assert.Equal(3, exitCode);
            Assert.False(SystemHelper.StartProcess("", "", true, true, out exitCode));
        }

        [Fact]
        public void StartProcessReadsStandardOutput()
        {
            string output;
            Assert.True(SystemHelper.StartProcess("/bin/echo", "hello", true, true, out output));
            // Trim removes the newline that echo appends.
            Assert.Equal("hello", output.Trim());
        }

        [Fact]
        public void StartProcessWithExceptionsThrowsForMissingProgram()
        {
            int exitCode;
            SystemHelper.StartProcessWithExceptions("/bin/sh", "-c \"exit 5\"", true, true, out exitCode);
            Assert.Equal(5, exitCode);
            Assert.ThrowsAny<Exception>(() => SystemHelper.StartProcessWithExceptions("/no/such/program", "", true, true, out exitCode));
            Assert.Throws<ArgumentNullException>(() => SystemHelper.StartProcessWithExceptions("", "", true, true, out exitCode));
        }
    }
}
