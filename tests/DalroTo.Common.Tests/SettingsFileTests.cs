/*
 * Checks the XML settings helpers using SampleSettings, a public class with settable properties,
 * so both values can be written and read back. The cases are a save-then-load round trip, a
 * missing file that loads as null yet returns true, and malformed XML or a null object that return
 * false. ValidateSettingsFile is expected to write defaults only when no file exists.
 */
using System.IO;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class SampleSettings
    {
        public string Server { get; set; }
        public int Port { get; set; }
    }

    public class SettingsFileTests
    {
        [Fact]
        public void SavedSettingsLoadBack()
        {
            using (var scratch = new ScratchFolder())
            {
                string file = scratch.File("settings.xml");
                Assert.True(SystemHelper.SaveSettings(file, new SampleSettings { Server = "srv1", Port = 8080 }, typeof(SampleSettings)));

                object loaded;
                Assert.True(SystemHelper.LoadSettings(file, typeof(SampleSettings), out loaded));
                var settings = Assert.IsType<SampleSettings>(loaded);
                Assert.Equal("srv1", settings.Server);
                Assert.Equal(8080, settings.Port);
            }
        }

        [Fact]
        public void MissingFileLoadsNothingButSucceeds_BrokenFileFails()
        {
            using (var scratch = new ScratchFolder())
            {
                object loaded;
                // A missing file is not an error: the call returns true with loaded set to null,
                // so callers have to check for null.
                Assert.True(SystemHelper.LoadSettings(scratch.File("none.xml"), typeof(SampleSettings), out loaded));
                Assert.Null(loaded);

                File.WriteAllText(scratch.File("broken.xml"), "<SampleSettings><Port>x");
                Assert.False(SystemHelper.LoadSettings(scratch.File("broken.xml"), typeof(SampleSettings), out loaded));
                Assert.False(SystemHelper.SaveSettings(scratch.File("null.xml"), null, typeof(SampleSettings)));
            }
        }

        [Fact]
        public void ValidateSettingsFileCreatesMissingFileAndKeepsExistingOne()
        {
            using (var scratch = new ScratchFolder())
            {
                string file = Path.Combine(scratch.Path, "sub", "settings.xml");
                // The sub folder does not exist yet, so the first call must create it as well. The
                // second call finds the file and keeps the first defaults, as the load below
                // shows.
                Assert.True(SystemHelper.ValidateSettingsFile(file, new SampleSettings { Server = "first" }, typeof(SampleSettings)));
                Assert.True(SystemHelper.ValidateSettingsFile(file, new SampleSettings { Server = "second" }, typeof(SampleSettings)));

                object loaded;
                Assert.True(SystemHelper.LoadSettings(file, typeof(SampleSettings), out loaded));
                Assert.Equal("first", ((SampleSettings)loaded).Server);
            }
        }
    }
}
