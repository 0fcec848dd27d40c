using System;
using GarroTra.Core.Data;

namespace GarroTra.Core.LocalServer
{
    /// <summary>GET /pair: a phone or TV asks to pair; the main window's dialog answers.</summary>
    public class _1001TvsPairRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static bool PairDeviceSuccess { get; set; }
        public static event Action<string> PairDevicePopup;
    }

    /// <summary>GET /qrcode/pair: the phone scanned the QR code; it is added without a dialog.</summary>
    public class QRCodeScanControlRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static event Action PairDevicePopup;
    }

    /// <summary>The /file/ routes: pair, upload, list and download for a paired phone.</summary>
    public class FileTransferControlRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static bool PairDeviceSuccess { get; set; }
        public static event Action<string> PairDevicePopup;
    }

    /// <summary>GET /description.xml: this PC's description (name, id, ports).</summary>
    public class _1001TVsUPNPServer
    {
        public static _1001TVsUPNPServer Instance { get; } = new _1001TVsUPNPServer();

        public void Start() => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
        public void Stop() => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
    }

    /// <summary>Starts and stops what the file routes need.</summary>
    public class FileTransferHelper
    {
        public static FileTransferHelper Instance { get; } = new FileTransferHelper();

        public void Start() => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
        public void Stop() => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
    }
}
