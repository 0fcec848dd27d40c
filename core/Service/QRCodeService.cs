using System;
using System.IO;
using System.Net;
using GarroTra.Core.LocalServer;
using GarroTra.Utilities;
using QRCoder;

namespace GarroTra.Service
{
    /// <summary>The pairing QR code: http://&lt;local ip&gt;:6001/qrcode/pair plus the network name, as a PNG.</summary>
    public class QRCodeService
    {
        public static QRCodeService Instance { get; } = new QRCodeService(IPHelper.GetLocalIPStr);

        private readonly object _lock = new object();
        private readonly Func<string> _localIP;

        /// <summary>(isValid, png path, network name, ip)</summary>
        public event Action<bool, string, string, string> QRCodeChanged;

        public bool IsValid { get; private set; }
        public string QRCodeSavePath { get; private set; }
        public string SSID { get; private set; }

        /// <summary>Reads the local address from the given source; re-creates the code when the network changes.</summary>
        public QRCodeService(Func<string> localIP)
        {
            _localIP = localIP;
            IPHelper.NetworkAddressChanged += (ip, isAvailable) => Create();
        }

        /// <summary>
        /// Writes the code for the current address and network name under AppDataTemp (one file per
        /// content, since a shown image keeps its file), then raises QRCodeChanged. With no local
        /// address it is invalid and has no path.
        /// </summary>
        public void Create()
        {
            var ip = _localIP();
            var ssid = NetworkUtils.GetWiFiName();
            ssid = string.IsNullOrEmpty(ssid) ? NetworkUtils.GetNetworkName() : ssid;
            string path = null;
            if (!string.IsNullOrEmpty(ip))
            {
                var text = $"http://{ip}:{ServerManager.HttpPort}/qrcode/pair?ssid={WebUtility.UrlEncode(ssid)}";
                path = Path.Combine(ConstantValues.AppDataTemp, $"qrcode_{(uint)text.GetHashCode():x8}.png");
                lock (_lock)
                {
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(ConstantValues.AppDataTemp);
                        File.WriteAllBytes(path, PngByteQRCodeHelper.GetQRCode(text, QRCodeGenerator.ECCLevel.M, 10));
                    }
                }
            }
            IsValid = path != null;
            QRCodeSavePath = path;
            SSID = ssid;
            QRCodeChanged?.Invoke(IsValid, path, ssid, ip);
        }
    }
}
