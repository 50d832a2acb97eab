// Stand-in for the management console program (mmc.exe): loads the snap-in assembly named on the
// command line and shows it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace ConsoleHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ConsoleHost.exe <snap-in assembly>");
                return 2;
            }
            Application.EnableVisualStyles();
            RegisterComServers();
            new SnapInConsole(args[0]).Run();
            return 0;
        }

        /// <summary>
        /// Plays the COM runtime's class registry: each assembly of the ComServers setting
        /// registers the classes it makes through its ComRegistration.Register().
        /// </summary>
        private static void RegisterComServers()
        {
            string servers = System.Configuration.ConfigurationManager.AppSettings["ComServers"] ?? string.Empty;
            foreach (string server in servers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, server));
                Type registration = assembly.GetTypes().Single(t => t.Name == "ComRegistration");
                registration.GetMethod("Register").Invoke(null, null);
            }
        }
    }
}
