/*
 * Listens for SSDP discovery requests on a UDP socket and answers each matching M-SEARCH with a
 * unicast HTTP-style reply sent back to the asker. Start binds the socket to all interfaces, joins
 * the multicast group on each local IPv4 address and runs ReceiveLoop on the thread pool. Stop
 * clears _udp and closes the socket, which ends that loop. The loop reads the request's headers
 * with ParseHeaders and builds LOCATION from the address LocalAddressFor picks for the sender, so
 * a PC with several adapters advertises the one the asker can reach. BuildSearch makes the
 * matching request for the searching side.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GarroTra.Utilities;

namespace GarroTra.Core.LocalServer
{
    /// <summary>
    /// SSDP (UDP 1900, group 239.255.255.250): answers an M-SEARCH for its search target (or
    /// ssdp:all) with the LOCATION of its description, as reached from the asker. Instance answers
    /// for this PC; port, group and target are constructor values so others (and tests) can use
    /// their own.
    /// </summary>
    public class SSDPHelper
    {
        public const int DefaultPort = 1900;
        public const string MulticastAddress = "239.255.255.250";
        public const string PCSearchTarget = "urn:garrotra:device:PC:1";
        public const string TVSearchTarget = "urn:garrotra:device:TV:1";

        public static SSDPHelper Instance { get; } = new SSDPHelper(DefaultPort, IPAddress.Parse(MulticastAddress), PCSearchTarget,
            local => $"http://{local}:{ServerManager.HttpPort}/description.xml", () => ConfigManager.Instance.SelfClientInfo.unique_id);

        private readonly Log _log = new Log(nameof(SSDPHelper));
        private readonly IPAddress _group;
        private readonly string _searchTarget;
        private readonly Func<IPAddress, string> _location;
        private readonly Func<string> _uuid;
        /// <summary>
        /// Null while stopped; ReceiveLoop also compares its own socket against this field to know
        /// whether it should keep running.
        /// </summary>
        private UdpClient _udp;

        /// <summary>
        /// Start may overwrite this with the port actually bound, so a helper built with port 0
        /// reports the port the OS chose.
        /// </summary>
        public int Port { get; private set; }

        public SSDPHelper(int port, IPAddress group, string searchTarget, Func<IPAddress, string> location, Func<string> uuid)
        {
            Port = port;
            _group = group;
            _searchTarget = searchTarget;
            _location = location;
            _uuid = uuid;
        }

        public void Start()
        {
            // A second call while a socket is running does nothing.
            if (_udp != null)
            {
                return;
            }
            var udp = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                // ReuseAddress is set before Bind so that port 1900 can still be bound while other
                // programs on this machine listen on it.
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
            }
            catch (SocketException ex)
            {
                // The servers started after this one must still start.
                _log.E($"bind UDP {Port}: {ex.Message}");
                udp.Close();
                return;
            }
            // Read back the bound port; with 0 requested, this is where the real number appears.
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            // Joining on each interface separately lets searches arriving on any adapter reach the
            // socket; a failed join is logged and the other interfaces still join.
            foreach (var local in IPHelper.GetLocalIPv4Addresses())
            {
                try
                {
                    udp.JoinMulticastGroup(_group, local);
                }
                catch (SocketException ex)
                {
                    _log.W($"join {_group} on {local}: {ex.Message}");
                }
            }
            // Assigned before the loop starts, because the loop exits at once when _udp is not its
            // socket.
            _udp = udp;
            Task.Run(() => ReceiveLoop(udp));
        }

        public void Stop()
        {
            var udp = _udp;
            _udp = null;
            udp?.Close();
        }

        private async Task ReceiveLoop(UdpClient udp)
        {
            // After Stop, or Stop then Start, an old loop sees a different _udp and ends; closing
            // the socket also makes a pending ReceiveAsync throw, which leaves through the break.
            while (_udp == udp)
            {
                UdpReceiveResult received;
                try
                {
                    received = await udp.ReceiveAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    break;
                }
                try
                {
                    var message = Encoding.UTF8.GetString(received.Buffer);
                    // Only search requests are answered; NOTIFY announcements and replies from
                    // other devices are skipped.
                    if (!message.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var headers = ParseHeaders(message);
                    // Header names match regardless of case; with no ST header st stays null,
                    // matches neither value and the request is ignored.
                    headers.TryGetValue("ST", out var st);
                    if (st != _searchTarget && st != "ssdp:all")
                    {
                        continue;
                    }
                    // max-age=1800 lets the asker cache the entry for 30 minutes. USN joins the id
                    // and the target, e.g. uuid:abc::urn:garrotra:device:PC:1.
                    var reply = Encoding.UTF8.GetBytes(
                        "HTTP/1.1 200 OK\r\n" +
                        "CACHE-CONTROL: max-age=1800\r\n" +
                        "EXT:\r\n" +
                        $"LOCATION: {_location(LocalAddressFor(received.RemoteEndPoint))}\r\n" +
                        $"SERVER: {ConstantValues.ProductName}/1.0 UPnP/1.0\r\n" +
                        $"ST: {_searchTarget}\r\n" +
                        $"USN: uuid:{_uuid()}::{_searchTarget}\r\n\r\n");
                    await udp.SendAsync(reply, reply.Length, received.RemoteEndPoint).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failure to answer one request is logged and the loop goes on with the next
                    // datagram.
                    _log.W($"answer to {received.RemoteEndPoint}: {ex.Message}");
                }
            }
        }

        /// <summary>The local address the system would use to reach the peer.</summary>
        public static IPAddress LocalAddressFor(IPEndPoint peer)
        {
            // Connecting a UDP socket sends no packet; the OS only picks a route and a local
            // address, which LocalEndPoint then reports. A peer on the Wi-Fi subnet thus yields
            // the Wi-Fi adapter's address.
            using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(peer);
                return ((IPEndPoint)probe.LocalEndPoint).Address;
            }
        }

        /// <summary>An M-SEARCH for the target, to send to the group (or a host) and port.</summary>
        public static byte[] BuildSearch(string searchTarget, string host, int port, int mx = 2)
        {
            // MX is the most seconds a responder may wait before answering, which spreads out
            // replies from many devices.
            return Encoding.UTF8.GetBytes(
                "M-SEARCH * HTTP/1.1\r\n" +
                $"HOST: {host}:{port}\r\n" +
                "MAN: \"ssdp:discover\"\r\n" +
                $"MX: {mx}\r\n" +
                $"ST: {searchTarget}\r\n\r\n");
        }

        /// <summary>The header lines of an SSDP message, names in upper case.</summary>
        public static Dictionary<string, string> ParseHeaders(string message)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Splitting on both CRLF and LF accepts either line ending, and dropping empty entries
            // discards the blank line that ends the headers.
            foreach (var line in message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            return headers;
        }
    }
}
