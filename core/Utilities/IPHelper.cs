using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GarroTra.Utilities
{
    /// <summary>This PC's IPv4 addresses, and a notice when they change.</summary>
    public static class IPHelper
    {
        /// <summary>Raised with the current address and whether there is one at all.</summary>
        public static event Action<string, bool> NetworkAddressChanged;

        private static bool _isInit;

        public static void Init()
        {
            if (_isInit)
            {
                return;
            }
            _isInit = true;
            NetworkChange.NetworkAddressChanged += (s, e) => RaiseChanged();
            NetworkChange.NetworkAvailabilityChanged += (s, e) => RaiseChanged();
        }

        private static void RaiseChanged()
        {
            var ip = GetLocalIPStr();
            NetworkAddressChanged?.Invoke(ip, !string.IsNullOrEmpty(ip));
        }

        /// <summary>
        /// The IPv4 addresses of the interfaces that are up, not loopback or tunnels; those with a
        /// gateway come first.
        /// </summary>
        public static List<IPAddress> GetLocalIPv4Addresses()
        {
            return GetInterfaces()
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork))
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address))
                .Select(a => a.Address)
                .ToList();
        }

        /// <summary>The first local address, or an empty string when there is none.</summary>
        public static string GetLocalIPStr()
        {
            return GetLocalIPv4Addresses().FirstOrDefault()?.ToString() ?? string.Empty;
        }

        internal static IEnumerable<NetworkInterface> GetInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }
    }
}
