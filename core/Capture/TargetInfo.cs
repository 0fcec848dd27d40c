using GarroTra.Core.Model;

namespace CalraRio.Core.Capture.Model
{
    /// <summary>A TV (or other receiver) to mirror this PC to, from its description or typed in.</summary>
    public class TargetInfo
    {
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>The receiver's mirror socket port.</summary>
        public int MirrorPort { get; set; }
        public string DeviceName { get; set; }
        public ClientType DeviceType { get; set; }
        public string SSID { get; set; }
        public string SelfVersion { get; set; }
        public ClientInfo ClientInfo { get; set; }
        public bool IsAddManually { get; set; }
        public bool IsStopByClick { get; set; }
    }

    /// <summary>The PC-to-TV page's states, one XAML page each.</summary>
    public enum MirrorUIStatus
    {
        Searching,
        NoDevice,
        ReadyForMirror,
        Mirroring,
        FailToConnect,
        Connecting
    }
}
