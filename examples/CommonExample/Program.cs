/*
 * Writes a sample set of print-server settings to settings.xml in a CommonExample folder under the
 * temp directory, reads them back through SystemHelper.LoadSettings, and prints them. It then
 * shows a TEA cipher round trip and what the port, mail and URL checks give for the loaded values.
 * Main returns 1 when SaveSettings returns false and 0 otherwise.
 */
using System;
using System.IO;
using DalroTo.Common;

namespace CommonExample
{
    /// <summary>
    /// The printer server settings this example keeps in a settings file.
    /// </summary>
    public class PrintServerSettings
    {
        public string Server { get; set; }
        public string Port { get; set; }
        public string AdminMail { get; set; }
    }

    /// <summary>
    /// A short caller of DalroTo.Common: saves and loads a settings file, round-trips a cipher
    /// and checks the settings with the address rules.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "CommonExample", "settings.xml");
            // The folder is created first so the settings file has a parent directory to go into.
            SystemHelper.CreateDirectory(Path.GetDirectoryName(fileName));

            var settings = new PrintServerSettings { Server = "printserver", Port = "631", AdminMail = "admin@example.com" };
            if (!SystemHelper.SaveSettings(fileName, settings, typeof(PrintServerSettings)))
            {
                Console.WriteLine("Could not save the settings to '{0}'.", fileName);
                return 1;
            }
            Console.WriteLine("Saved settings to '{0}'.", fileName);

            object loaded;
            // The loaded object comes back through the out parameter as object, with the type
            // argument saying what to read; the cast below expects a PrintServerSettings.
            SystemHelper.LoadSettings(fileName, typeof(PrintServerSettings), out loaded);
            settings = (PrintServerSettings)loaded;
            Console.WriteLine("Loaded settings: server '{0}', port '{1}', mail '{2}'.", settings.Server, settings.Port, settings.AdminMail);

            // Both calls use the same key string, so the deciphered text can be compared with the
            // original password.
            string cipher = SystemHelper.TeaEncypher("s3cret password", "0123456789abcdef");
            Console.WriteLine("TEA cipher of the password: {0}", cipher);
            Console.WriteLine("Deciphered again: {0}", SystemHelper.TeaDecypher(cipher, "0123456789abcdef"));

            Console.WriteLine("Port '{0}' valid: {1}", settings.Port, SystemHelper.ValidatePort(settings.Port));
            // 70000 lies above 65535, the largest port number, so this line shows what the check
            // gives for an out-of-range value.
            Console.WriteLine("Port '70000' valid: {0}", SystemHelper.ValidatePort("70000"));
            Console.WriteLine("Mail '{0}' valid: {1}, sent as {2}", settings.AdminMail,
                SystemHelper.ValidateEmailAdr(settings.AdminMail), SystemHelper.PrepareEmailAddressForSending(settings.AdminMail));
            // The scheme is added here because the settings keep only a host name.
            Console.WriteLine("URL 'https://{0}' valid: {1}", settings.Server, SystemHelper.ValidateUrl("https://" + settings.Server));
            return 0;
        }
    }
}
