using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CalraRio.Core.Capture.Model;

namespace CalraRio.Core.Capture.Core
{
    public enum MirrorStatus
    {
        Stopped,
        Connecting,
        Mirroring,
        Disconnected
    }

    public enum MirrorError
    {
        Ok,
        ConnectFailed,
        ConnectionLost
    }

    public enum MirrorQuality
    {
        Normal,
        High,
        Ultra
    }

    public static class MirrorQualityExtensions
    {
        /// <summary>The JPEG quality level of each choice.</summary>
        public static int Value(this MirrorQuality quality)
        {
            switch (quality)
            {
                case MirrorQuality.Normal: return 50;
                case MirrorQuality.High: return 70;
                default: return 90;
            }
        }
    }

    /// <summary>Sends this PC's screen to a TV.</summary>
    public class MirrorService
    {
        public event Action<MirrorStatus, MirrorError> OnMirrorStatusChangedEvent;

        public TargetInfo targetInfo { get; private set; }

        public void SetTargetInfo(TargetInfo info) => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void StartMirror() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void StopMirror(MirrorError error, bool isStopByClick = false) => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void SendEndRequest() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void SetMirrorQuality(MirrorQuality quality) => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
    }

    /// <summary>Sends this PC's sound to a TV while IsPlaySound is on.</summary>
    public class AudioService
    {
        public bool IsPlaySound { get; set; }
        public bool isAudioOn { get; private set; }

        public void SetTargetInfo(TargetInfo info) => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void StartAudio() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void StopAudio() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void Clear() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
    }

    public class MirrorManager
    {
        public static MirrorManager Instance { get; } = new MirrorManager();

        public MirrorService Service { get; } = new MirrorService();
        public AudioService AudioService { get; } = new AudioService();
    }

    /// <summary>Finds TV receivers with SSDP and reads their descriptions.</summary>
    public class UPNPSearchHelper
    {
        public static UPNPSearchHelper Instance { get; } = new UPNPSearchHelper();

        /// <summary>Host → receiver, for every receiver found since the last clear.</summary>
        public ConcurrentDictionary<string, TargetInfo> FoundDevices { get; } = new ConcurrentDictionary<string, TargetInfo>();

        public event Action<string, TargetInfo> OnDeviceFoundEvent;
        public event Action OnSearchCompletedEvent;

        public void BeginSearch() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public void Stop() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
        public List<TargetInfo> GetAvailableDevice() => throw new NotImplementedException("PC-to-TV mirroring: find a TV, add one by address, pair, mirror the screen and sound, change quality, stop");
    }
}
