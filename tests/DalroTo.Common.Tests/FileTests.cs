/*
 * Exercises the file and folder helpers of SystemHelper, each test inside its own ScratchFolder
 * that is deleted on dispose. The asserts fix the return conventions: false or -1 where a helper
 * reports bad input by value, ArgumentNullException where it throws, and
 * PlatformNotSupportedException where ACL calls reach a runtime without Windows ACLs. The windir
 * test changes a process-wide environment variable and restores it in finally, so later tests see
 * the old value.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class FileTests
    {
        [Fact]
        public void CreateDirectoryCreatesNestedFoldersAndAcceptsExistingOnes()
        {
            using (var scratch = new ScratchFolder())
            {
                string dir = Path.Combine(scratch.Path, "a", "b");
                Assert.True(SystemHelper.CreateDirectory(dir));
                Assert.True(Directory.Exists(dir));
                // A second call on a folder that already exists must still return true. An empty
                // path returns false instead of throwing.
                Assert.True(SystemHelper.CreateDirectory(dir));
                Assert.False(SystemHelper.CreateDirectory(""));
            }
        }

        [Fact]
        public void FolderSizeCountsSubfoldersAndIsMinusOneForMissingFolder()
        {
            using (var scratch = new ScratchFolder())
            {
                Directory.CreateDirectory(Path.Combine(scratch.Path, "sub"));
                File.WriteAllBytes(scratch.File("one.bin"), new byte[100]);
                File.WriteAllBytes(Path.Combine(scratch.Path, "sub", "two.bin"), new byte[23]);
                // 100 bytes at the top plus 23 bytes in sub add up to 123, so the size includes
                // nested folders.
                Assert.Equal(123, SystemHelper.GetFolderSize(scratch.Path));
                Assert.Equal(-1, SystemHelper.GetFolderSize(scratch.File("missing")));
            }
        }

        [Fact]
        public void UnwrapFilesFromResourceWritesOnceAndKeepsExistingFile()
        {
            using (var scratch = new ScratchFolder())
            {
                string file = scratch.File("unwrapped.bin");
                // The second call returns true but must not overwrite, so the file keeps its first
                // three bytes. A null buffer gives false.
                Assert.True(SystemHelper.UnwrapFilesFromResource(new byte[] { 1, 2, 3 }, file));
                Assert.True(SystemHelper.UnwrapFilesFromResource(new byte[] { 9 }, file));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
                Assert.False(SystemHelper.UnwrapFilesFromResource(null, file));
            }
        }

        [Fact]
        public void WindowsTempFolderComesFromWindirOrTheTempPath()
        {
            string windir = Environment.GetEnvironmentVariable("windir");
            try
            {
                // With windir set, the result is windir joined with Temp. With windir unset, the
                // helper falls back to the system temp path.
                Environment.SetEnvironmentVariable("windir", "/win");
                Assert.Equal(Path.Combine("/win", "Temp"), SystemHelper.GetWindowsTempFolder());
                Environment.SetEnvironmentVariable("windir", null);
                Assert.Equal(Path.GetTempPath(), SystemHelper.GetWindowsTempFolder());
            }
            finally
            {
                Environment.SetEnvironmentVariable("windir", windir);
            }
        }

        [Fact]
        public void Sha1HashOfFileContent()
        {
            using (var scratch = new ScratchFolder())
            {
                File.WriteAllText(scratch.File("abc.txt"), "abc", Encoding.ASCII);
                // ASCII keeps the file at exactly three bytes. The expected digest is 40 uppercase
                // hex characters with no separators.
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", SystemHelper.GetSHA1HashFromFileContent(scratch.File("abc.txt")));
                Assert.Throws<ArgumentNullException>(() => SystemHelper.GetSHA1HashFromFileContent(""));
            }
        }

        [Fact]
        public void FolderAclsCheckTheirArgumentsThenReachThePlatform()
        {
            using (var scratch = new ScratchFolder())
            {
                var everyone = new List<System.Security.Principal.IdentityReference> { new System.Security.Principal.NTAccount("Everyone") };
                // Argument checks come before any ACL is read: a missing folder gives
                // DirectoryNotFoundException, and an empty identity list gives
                // ArgumentOutOfRangeException.
                Assert.Throws<DirectoryNotFoundException>(() => SystemHelper.SetAccessRuleProtection(scratch.File("missing"), true, false));
                Assert.Throws<ArgumentOutOfRangeException>(() => SystemHelper.SetAccessControls(scratch.Path, new List<System.Security.Principal.IdentityReference>(),
                    System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.InheritanceFlags.None, System.Security.AccessControl.AccessControlType.Allow));
                // Mono keeps no Windows ACLs: reading them is not supported on this platform.
                Assert.Throws<PlatformNotSupportedException>(() => SystemHelper.SetAccessRuleProtection(scratch.Path, true, false));
                Assert.Throws<PlatformNotSupportedException>(() => SystemHelper.SetAccessControls(scratch.Path, everyone,
                    System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.InheritanceFlags.None, System.Security.AccessControl.AccessControlType.Allow));
            }
        }
    }
}
