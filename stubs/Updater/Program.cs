// Stand-in for the maker's GarroTra.Updater.exe, which the program embeds as
// GarroTra.Resources.Embedded.GarroTra.Updater.exe and starts:
//   -l "<app>"                 wait for the app to exit, then start it again
//   -i "<installer>" "<app>"   wait for the app to exit, run the installer to its end, then start the app
using System;
using System.Diagnostics;
using System.IO;

namespace GarroTra.Updater
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string app, installer = null;
            if (args.Length == 2 && args[0] == "-l")
            {
                app = args[1];
            }
            else if (args.Length == 3 && args[0] == "-i")
            {
                installer = args[1];
                app = args[2];
            }
            else
            {
                Console.Error.WriteLine("usage: GarroTra.Updater -l <app> | -i <installer> <app>");
                return 2;
            }

            WaitForExit(app);
            if (installer != null && File.Exists(installer))
            {
                using (var setup = Process.Start(installer))
                {
                    setup.WaitForExit();
                }
                File.Delete(installer);
            }
            Process.Start(new ProcessStartInfo(app) { UseShellExecute = true });
            return 0;
        }

        /// <summary>Waits up to a minute for every running copy of the app to end.</summary>
        private static void WaitForExit(string app)
        {
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(app)))
            {
                using (process)
                {
                    process.WaitForExit(60000);
                }
            }
        }
    }
}
