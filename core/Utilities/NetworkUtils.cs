using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;

namespace GarroTra.Utilities
{
    public static class NetworkUtils
    {
        /// <summary>The Wi-Fi network's name (from netsh on Windows), or an empty string.</summary>
        public static string GetWiFiName()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return string.Empty;
            }
            try
            {
                var psi = new ProcessStartInfo("netsh", "wlan show interfaces")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(psi))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(3000);
                    var line = output.Split('\n').Select(l => l.Trim())
                        .FirstOrDefault(l => l.StartsWith("SSID", StringComparison.OrdinalIgnoreCase) && l.Contains(":"));
                    return line == null ? string.Empty : line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>The name of the interface that holds the local address, or an empty string.</summary>
        public static string GetNetworkName()
        {
            var ip = IPHelper.GetLocalIPStr();
            var nic = IPHelper.GetInterfaces().FirstOrDefault(n => n.GetIPProperties().UnicastAddresses
                .Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.Address.ToString() == ip));
            return nic?.Name ?? string.Empty;
        }
    }
}
