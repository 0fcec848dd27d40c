/*
 * Finds TV receivers on the local network: BeginSearch sends one SSDP M-SEARCH from a new UDP
 * socket, and Search collects answers until the wait runs out. For each answer with the TV search
 * target, Search starts reading the description at its LOCATION. Each read that finds a new host
 * adds it to FoundDevices and raises the found event. The _udp field marks a running search and
 * lets Stop close it; at the end, Search checks whether the field still holds its own socket to
 * tell a normal finish from a stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CalraRio.Core.Capture.Model;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Core
{
    /// <summary>
    /// Finds TV receivers with SSDP and reads their descriptions. A TV's description
    /// (its LOCATION) is plain XML:
    /// &lt;root&gt;&lt;device&gt; friendlyName, deviceType (a ClientType), UDN, version, ssid,
    /// httpPort, mirrorPort &lt;/device&gt;&lt;/root&gt;.
    /// </summary>
    public class UPNPSearchHelper
    {
        /// <summary>
        /// The shared instance searches the SSDP multicast group and waits three seconds for
        /// answers.
        /// </summary>
        public static UPNPSearchHelper Instance { get; } = new UPNPSearchHelper(
            IPAddress.Parse(SSDPHelper.MulticastAddress), SSDPHelper.DefaultPort, TimeSpan.FromSeconds(3));

        /// <summary>
        /// One client serves every description read; its three-second timeout makes a silent
        /// receiver fail its read instead of holding up the search's completion.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        private readonly Log _log = new Log(nameof(UPNPSearchHelper));
        private readonly IPEndPoint _searchTo;
        private readonly TimeSpan _wait;
        private readonly object _lock = new object();
        private UdpClient _udp;

        /// <summary>Searches by sending M-SEARCH to the address and port, and waits for answers that long.</summary>
        public UPNPSearchHelper(IPAddress address, int port, TimeSpan wait)
        {
            _searchTo = new IPEndPoint(address, port);
            _wait = wait;
        }

        /// <summary>Host → receiver, for every receiver found since the last clear.</summary>
        public ConcurrentDictionary<string, TargetInfo> FoundDevices { get; } = new ConcurrentDictionary<string, TargetInfo>();

        /// <summary>Raised once per host not found before.</summary>
        public event Action<string, TargetInfo> OnDeviceFoundEvent;
        /// <summary>Raised when a search's wait is over and its descriptions are read (not after Stop).</summary>
        public event Action OnSearchCompletedEvent;

        /// <summary>Starts a search in the background, unless one is running.</summary>
        public void BeginSearch()
        {
            UdpClient udp;
            lock (_lock)
            {
                // A socket in the field means a search is running, so a second call is ignored
                // instead of sending another M-SEARCH.
                if (_udp != null)
                {
                    return;
                }
                // The socket is stored under the lock before the task starts, so Stop can close it
                // even before Search has sent anything.
                udp = _udp = new UdpClient(AddressFamily.InterNetwork);
            }
            Task.Run(() => Search(udp));
        }

        /// <summary>Ends the running search without its completed event.</summary>
        public void Stop()
        {
            lock (_lock)
            {
                // Closing the socket makes the pending receive fail, which ends the loop in
                // Search; the cleared field tells Search it was stopped.
                _udp?.Close();
                _udp = null;
            }
        }

        public List<TargetInfo> GetAvailableDevice() => FoundDevices.Values.ToList();

        private async Task Search(UdpClient udp)
        {
            var reads = new List<Task>();
            try
            {
                var search = SSDPHelper.BuildSearch(SSDPHelper.TVSearchTarget, _searchTo.Address.ToString(), _searchTo.Port);
                await udp.SendAsync(search, search.Length, _searchTo).ConfigureAwait(false);
                // One deadline covers the whole search, so a steady stream of answers cannot
                // extend it.
                var timeout = Task.Delay(_wait);
                while (true)
                {
                    // Each turn starts a new receive; when the deadline wins, that receive is left
                    // pending until the socket is closed below.
                    var receive = udp.ReceiveAsync();
                    if (await Task.WhenAny(receive, timeout).ConfigureAwait(false) == timeout)
                    {
                        break;
                    }
                    var headers = SSDPHelper.ParseHeaders(Encoding.UTF8.GetString((await receive.ConfigureAwait(false)).Buffer));
                    // Only answers to the TV search target that carry a LOCATION start a read;
                    // other SSDP traffic is skipped.
                    if (headers.TryGetValue("ST", out var st) && st == SSDPHelper.TVSearchTarget && headers.TryGetValue("LOCATION", out var location))
                    {
                        // Reads run while receiving goes on; each one catches its own errors, so
                        // the WhenAll below does not throw.
                        reads.Add(Add(location));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.W($"search: {ex.Message}");
            }
            bool stopped;
            lock (_lock)
            {
                // If the field no longer holds this socket, Stop ran and no completed event is
                // raised; otherwise the field is cleared so BeginSearch can start again.
                stopped = _udp != udp;
                if (!stopped)
                {
                    _udp = null;
                }
            }
            udp.Close();
            // Waits for every description read, so FoundDevices is complete when listeners handle
            // the completed event.
            await Task.WhenAll(reads).ConfigureAwait(false);
            if (!stopped)
            {
                OnSearchCompletedEvent?.Invoke();
            }
        }

        private async Task Add(string location)
        {
            try
            {
                var info = await ReadDescriptionAsync(location).ConfigureAwait(false);
                // Keyed by host, the first description of a host is kept; later ones, even from
                // another search, raise nothing until FoundDevices is cleared.
                if (FoundDevices.TryAdd(info.Host, info))
                {
                    OnDeviceFoundEvent?.Invoke(info.Host, info);
                }
            }
            catch (Exception ex)
            {
                _log.W($"description {location}: {ex.Message}");
            }
        }

        /// <summary>The receiver described at the URL (its host is the URL's).</summary>
        internal static async Task<TargetInfo> ReadDescriptionAsync(string location)
        {
            // Takes the device element under the root; a body that is not XML, or a missing
            // element, throws, and Add logs it.
            var device = XDocument.Parse(await _http.GetStringAsync(location).ConfigureAwait(false)).Root.Element("device");
            string Get(string name) => device.Element(name)?.Value;
            var url = new Uri(location);
            // Enum.Parse throws on a missing or unknown deviceType, and int.Parse throws on a
            // missing mirrorPort; either fails the whole read.
            var type = (ClientType)Enum.Parse(typeof(ClientType), Get("deviceType"));
            // The host comes from the URL, not the XML; the port falls back to the URL's when
            // httpPort is absent or not a number, e.g. a LOCATION on port 8080 with no httpPort
            // gives Port 8080.
            return new TargetInfo
            {
                Host = url.Host,
                Port = int.TryParse(Get("httpPort"), out var port) ? port : url.Port,
                MirrorPort = int.Parse(Get("mirrorPort")),
                DeviceName = Get("friendlyName"),
                DeviceType = type,
                SSID = Get("ssid"),
                SelfVersion = Get("version"),
                ClientInfo = new ClientInfo { type = type, version = Get("version"), unique_id = Get("UDN") }
            };
        }
    }
}
