using System;
using System.Collections.Generic;
using GarroTra.Core.Data;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>GET /pair: a phone or TV asks to pair; the main window's dialog answers.</summary>
    public class _1001TvsPairRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static bool PairDeviceSuccess { get; set; }
        public static event Action<string> PairDevicePopup;

        public static IEnumerable<Route> Routes => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
    }

    /// <summary>GET /qrcode/pair: the phone scanned the QR code; it is added without a dialog.</summary>
    public class QRCodeScanControlRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static event Action PairDevicePopup;

        public static IEnumerable<Route> Routes => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
    }

    /// <summary>GET /description.xml: this PC's description (name, id, ports).</summary>
    public class _1001TVsUPNPServer
    {
        public static _1001TVsUPNPServer Instance { get; } = new _1001TVsUPNPServer();

        public static IEnumerable<Route> Routes => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");

        public void Start() => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
        public void Stop() => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
    }
}
