using System.Collections.Generic;

namespace GarroTra.Core.Model
{
    /// <summary>
    /// Device kinds. The pairing header "Type" carries the number: "0" Android phone, "1" iPhone,
    /// "2" Windows PC, "3" TV.
    /// </summary>
    public enum ClientType
    {
        Android = 0,
        iOS = 1,
        PC = 2,
        AndroidTV = 3,
        MAC = 4,
        AppleTV = 5
    }

    /// <summary>What a mirror client says of itself in its begin frame (and this PC of itself).</summary>
    public class ClientInfo
    {
        public ClientType type { get; set; }
        public string version { get; set; }
        public bool is_paid { get; set; }
        public string unique_id { get; set; }
        public VideoCapabilities video_capabilities { get; set; }
    }

    public class VideoCapabilities
    {
        public double min_mirror_size { get; set; }
        public double max_mirror_size { get; set; } = 1;
        public List<double> except_mirror_size { get; set; }
    }

    /// <summary>The screen a mirror session shows.</summary>
    public class ScreenMirrrorBeginDataInfo
    {
        public int screen_width { get; set; }
        public int screen_height { get; set; }
        public bool is_portrait { get; set; }
        public double mirror_size_percent { get; set; } = 1;
        /// <summary>Present when the client sends encoded video instead of JPEG frames.</summary>
        public object codec_info { get; set; }
    }

    /// <summary>The payload of a mirror begin frame: who sends, then the screen.</summary>
    public class ScreenMirrorBeginRequest : ScreenMirrrorBeginDataInfo
    {
        public string client_id { get; set; }
        public ClientInfo client_info { get; set; }
    }

    /// <summary>The PCM format of a mirror audio stream.</summary>
    public class AudioInfoEntity
    {
        public ClientType type { get; set; }
        public int sampleRate { get; set; }
        public int bitsPerChannel { get; set; }
        public int channels { get; set; }
    }
}
