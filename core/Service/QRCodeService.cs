using System;

namespace GarroTra.Service
{
    /// <summary>The pairing QR code: http://&lt;local ip&gt;:6001/qrcode/pair plus the network name, as a PNG.</summary>
    public class QRCodeService
    {
        public static QRCodeService Instance { get; } = new QRCodeService();

        /// <summary>(isValid, png path, network name, ip)</summary>
        public event Action<bool, string, string, string> QRCodeChanged;

        public bool IsValid { get; private set; }
        public string QRCodeSavePath { get; private set; }
        public string SSID { get; private set; }

        public void Create() => throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
    }
}
