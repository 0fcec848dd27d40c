using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using GarroTra.Utilities;

namespace GarroTra.Service
{
    public static class UIHelper
    {
        private static readonly Log _log = new Log(nameof(UIHelper));

        /// <summary>
        /// Ends this instance and starts the program again through the updater, which waits for this
        /// process to exit first (a second instance would shut itself down).
        /// </summary>
        public static void RestartNow()
        {
            var assembly = Assembly.GetExecutingAssembly();
            string releaseTemp = Path.Combine(ConstantValues.AppDataTemp, "Embedded");
            try
            {
                AssemblyHelper.ReleaseFiles(assembly, releaseTemp, "GarroTra.Resources.Embedded.");
                var psi = new ProcessStartInfo(Path.Combine(releaseTemp, "GarroTra.Updater.exe"), $"-l \"{assembly.Location}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                Process.Start(psi);
            }
            catch (System.Exception ex)
            {
                _log.E(ex);
            }
            Application.Current.Shutdown();
        }
    }
}
