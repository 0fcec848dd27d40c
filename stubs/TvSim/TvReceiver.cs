// Stand-in for the GarroTra TV receiver app: answers SSDP for TVs, serves its description, answers
// /pair, and receives the PC's mirror stream (frames and sound).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using SimpleHttpServer;

namespace TvSim
{
    /// <summary>One simulated TV; ports 0 pick free ones (read back after Start).</summary>
    public class TvReceiver
    {
        private readonly HttpServer _http;
        private readonly SSDPHelper _ssdp;
        private readonly bool _refuse;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _mirror;

        public TvReceiver(int httpPort, int mirrorPort, int ssdpPort, bool refuse)
        {
            _refuse = refuse;
            MirrorPort = mirrorPort;
            _http = new HttpServer(IPAddress.Any, httpPort, new[]
            {
                new Route { Method = "GET", UrlRegex = "^/description.xml$", Callable = Describe },
                new Route { Method = "GET", UrlRegex = "^/pair$", Callable = Pair }
            });
            _ssdp = new SSDPHelper(ssdpPort, IPAddress.Parse(SSDPHelper.MulticastAddress), SSDPHelper.TVSearchTarget,
                local => $"http://{local}:{HttpPort}/description.xml", () => Id);
        }

        public string Name { get; set; } = "TvSim";
        public string Id { get; } = Guid.NewGuid().ToString();
        public string Version { get; set; } = "1.2.1";
        public int HttpPort => _http.Port;
        public int MirrorPort { get; private set; }
        public int SsdpPort => _ssdp.Port;
        public int Frames { get; private set; }
        public long AudioBytes { get; private set; }

        /// <summary>Each mirror frame received, in order.</summary>
        public event Action<MirrorFrameType, byte[]> Received;
        /// <summary>Each pairing request, with the asker and the answer given.</summary>
        public event Action<HistoryDeviceInfo, bool> Paired;

        public void Start()
        {
            _http.Start();
            _mirror = new TcpListener(IPAddress.Any, MirrorPort);
            _mirror.Start();
            MirrorPort = ((IPEndPoint)_mirror.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
            _ssdp.Start();
        }

        /// <summary>Stops answering and drops every mirror connection.</summary>
        public void Stop()
        {
            _ssdp.Stop();
            _http.Stop();
            _mirror?.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }
        }

        private HttpResponse Describe(HttpRequest request)
        {
            var device = new XElement("device",
                new XElement("friendlyName", Name),
                new XElement("deviceType", ClientType.AndroidTV),
                new XElement("UDN", Id),
                new XElement("version", Version),
                new XElement("ssid", NetworkUtils.GetNetworkName()),
                new XElement("httpPort", HttpPort),
                new XElement("mirrorPort", MirrorPort));
            return new HttpResponse { ContentType = "text/xml; charset=utf-8", Content = Encoding.UTF8.GetBytes(new XElement("root", device).ToString()) };
        }

        private HttpResponse Pair(HttpRequest request)
        {
            var device = PairingHelper.ReadDevice(request);
            if (device == null)
            {
                return HttpResponse.BadRequest("Device-Id missing");
            }
            Paired?.Invoke(device, !_refuse);
            return HttpResponse.Json(JsonHelper.Serialize(new
            {
                result = new Dictionary<string, object> { ["pair_result"] = _refuse ? 0 : 1, ["Device-Name"] = Name, ["Device-Id"] = Id }
            }));
        }

        private async Task AcceptLoop()
        {
            var listener = _mirror;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                _ = Task.Run(() => Receive(client));
            }
        }

        private void Receive(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    while (MirrorFrame.TryRead(stream, out var type, out var payload))
                    {
                        if (type == MirrorFrameType.Video)
                        {
                            Frames++;
                        }
                        if (type == MirrorFrameType.Audio)
                        {
                            AudioBytes += payload.Length;
                        }
                        Received?.Invoke(type, payload);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (_clients)
            {
                _clients.Remove(client);
            }
        }
    }
}
