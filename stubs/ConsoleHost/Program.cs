// Stand-in for the management console program (mmc.exe): loads the snap-in assembly named on the
// command line and shows it.
using System;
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
            new SnapInConsole(args[0]).Run();
            return 0;
        }
    }
}
