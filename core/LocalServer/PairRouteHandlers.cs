using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using GarroTra.Core.Data;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>GET /pair: a phone or TV asks to pair; the main window's dialog answers.</summary>
    public class _1001TvsPairRouteHandler
    {
        private static int _requestCount;

        public static HistoryDeviceInfo PairDevice { get; set; }
        public static bool PairDeviceSuccess { get; set; }
        public static event Action<string> PairDevicePopup;

        public static IEnumerable<Route> Routes => new List<Route>
        {
            new Route { Method = "GET", UrlRegex = "^/pair$", Callable = Pair }
        };

        /// <summary>
        /// Fills PairDevice and raises PairDevicePopup, whose handler decides by setting
        /// PairDeviceSuccess before it returns; with no handler the answer is 0. 400 without Device-Id.
        /// PairDevice is cleared afterwards, since the main window takes it before the file route's.
        /// </summary>
        private static HttpResponse Pair(HttpRequest request)
        {
            var device = PairingHelper.ReadDevice(request);
            if (device == null)
            {
                return HttpResponse.BadRequest("Device-Id missing");
            }
            PairDevice = device;
            PairDeviceSuccess = false;
            PairDevicePopup?.Invoke(Interlocked.Increment(ref _requestCount).ToString());
            PairDevice = null;
            return PairingHelper.Answer(PairDeviceSuccess);
        }
    }

    /// <summary>GET /qrcode/pair: the phone scanned the QR code; it is added without a dialog.</summary>
    public class QRCodeScanControlRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static event Action PairDevicePopup;

        public static IEnumerable<Route> Routes => new List<Route>
        {
            new Route { Method = "GET", UrlRegex = "^/qrcode/pair$", Callable = Pair }
        };

        /// <summary>Fills PairDevice, raises PairDevicePopup and answers accepted; 400 without Device-Id.</summary>
        private static HttpResponse Pair(HttpRequest request)
        {
            var device = PairingHelper.ReadDevice(request);
            if (device == null)
            {
                return HttpResponse.BadRequest("Device-Id missing");
            }
            PairDevice = device;
            PairDevicePopup?.Invoke();
            return PairingHelper.Answer(true);
        }
    }

    /// <summary>GET /description.xml: this PC's description (name, id, ports).</summary>
    public class _1001TVsUPNPServer
    {
        public static _1001TVsUPNPServer Instance { get; } = new _1001TVsUPNPServer();

        private volatile bool _isStarted;

        /// <summary>The description route; it answers 404 while the server is stopped.</summary>
        public static IEnumerable<Route> Routes => new List<Route>
        {
            new Route { Method = "GET", UrlRegex = "^/description\\.xml$", Callable = request => Instance._isStarted ? Description() : null }
        };

        public void Start() => _isStarted = true;
        public void Stop() => _isStarted = false;

        /// <summary>A UPnP-like device description: type, name, UDN and the HTTP and mirror ports.</summary>
        private static HttpResponse Description()
        {
            XNamespace ns = "urn:schemas-upnp-org:device-1-0";
            var xml = new XElement(ns + "root",
                new XElement(ns + "device",
                    new XElement(ns + "deviceType", SSDPHelper.PCSearchTarget),
                    new XElement(ns + "friendlyName", ConstantValues.MachineName),
                    new XElement(ns + "UDN", "uuid:" + ConfigManager.Instance.SelfClientInfo.unique_id),
                    new XElement(ns + "httpPort", ServerManager.HttpPort),
                    new XElement(ns + "mirrorPort", MirrorSocketServer.DefaultPort)));
            var response = HttpResponse.Text(200, "OK", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + xml);
            response.ContentType = "text/xml; charset=utf-8";
            return response;
        }
    }
}
