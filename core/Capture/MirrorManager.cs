using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalraRio.Core.Capture.Model;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using NAudio.Wave;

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

    /// <summary>
    /// Sends this PC's screen to a TV: one connection to the TV's mirror port carrying the begin
    /// frame, a JPEG per tick at the saved frame rate, the sound (from AudioService) and the end.
    /// </summary>
    public class MirrorService
    {
        private const int ConnectTimeoutMs = 5000;
        private readonly Log _log = new Log(nameof(MirrorService));
        private readonly Func<(int Width, int Height)> _screenSize;
        private readonly Func<MirrorQuality, byte[]> _frames;
        private volatile MirrorQuality _quality = MirrorQuality.Ultra;
        private Session _session;

        /// <summary>Raised with Connecting, Mirroring, Stopped, or Disconnected and its cause.</summary>
        public event Action<MirrorStatus, MirrorError> OnMirrorStatusChangedEvent;

        public TargetInfo targetInfo { get; private set; }

        /// <summary>Mirrors the primary screen.</summary>
        public MirrorService() : this(ScreenCapture.Size, ScreenCapture.Jpeg)
        {
        }

        /// <summary>Mirrors what the frame source gives (a JPEG at the quality, or null for none this tick).</summary>
        public MirrorService(Func<(int Width, int Height)> screenSize, Func<MirrorQuality, byte[]> frames)
        {
            _screenSize = screenSize;
            _frames = frames;
        }

        public void SetTargetInfo(TargetInfo info) => targetInfo = info;

        /// <summary>Raises Connecting, then connects in the background (Mirroring, or Disconnected with ConnectFailed).</summary>
        public void StartMirror()
        {
            var session = new Session();
            Interlocked.Exchange(ref _session, session)?.Close();
            Raise(MirrorStatus.Connecting, MirrorError.Ok);
            var target = targetInfo;
            Task.Factory.StartNew(() => Run(session, target), TaskCreationOptions.LongRunning);
        }

        /// <summary>Closes the connection; raises Stopped (Ok) or Disconnected (an error) if one was open or opening.</summary>
        public void StopMirror(MirrorError error, bool isStopByClick = false)
        {
            if (isStopByClick && targetInfo != null)
            {
                targetInfo.IsStopByClick = true;
            }
            var session = Interlocked.Exchange(ref _session, null);
            if (session != null)
            {
                session.Close();
                Raise(error == MirrorError.Ok ? MirrorStatus.Stopped : MirrorStatus.Disconnected, error);
            }
        }

        /// <summary>Tells the TV the session ends (the end frame).</summary>
        public void SendEndRequest() => Send(MirrorFrameType.End, null);

        public void SetMirrorQuality(MirrorQuality quality) => _quality = quality;

        /// <summary>Sends the audio begin once per connection, then the PCM.</summary>
        internal void SendAudio(AudioInfoEntity format, byte[] pcm)
        {
            var session = Volatile.Read(ref _session);
            if (session?.Stream == null)
            {
                return;
            }
            if (!session.AudioBegun)
            {
                session.AudioBegun = true;
                Send(MirrorFrameType.AudioBegin, Encoding.UTF8.GetBytes(JsonHelper.Serialize(format)));
            }
            Send(MirrorFrameType.Audio, pcm);
        }

        private void Send(MirrorFrameType type, byte[] payload)
        {
            var session = Volatile.Read(ref _session);
            try
            {
                if (session?.Stream != null)
                {
                    MirrorFrame.Write(session.Stream, type, payload);
                }
            }
            catch (Exception ex)
            {
                Lost(session, ex);
            }
        }

        private void Run(Session session, TargetInfo target)
        {
            try
            {
                if (target.MirrorPort == 0)
                {
                    // Added by address: the mirror port and the rest come from the TV's description.
                    var found = UPNPSearchHelper.ReadDescriptionAsync($"http://{target.Host}:{target.Port}/description.xml").Result;
                    target.MirrorPort = found.MirrorPort;
                    target.ClientInfo = found.ClientInfo;
                    target.SSID = found.SSID;
                    target.SelfVersion = found.SelfVersion;
                }
                var client = new TcpClient();
                session.Client = client;
                if (!client.ConnectAsync(target.Host, target.MirrorPort).Wait(ConnectTimeoutMs))
                {
                    throw new TimeoutException($"connect to {target.Host}:{target.MirrorPort}");
                }
                var (width, height) = _screenSize();
                var self = ConfigManager.Instance.SelfClientInfo;
                var begin = new ScreenMirrorBeginRequest
                {
                    client_id = self.unique_id,
                    client_info = self,
                    screen_width = width,
                    screen_height = height,
                    is_portrait = height > width
                };
                var stream = client.GetStream();
                MirrorFrame.Write(stream, MirrorFrameType.Begin, Encoding.UTF8.GetBytes(JsonHelper.Serialize(begin)));
                session.Stream = stream;
            }
            catch (Exception ex)
            {
                if (Interlocked.CompareExchange(ref _session, null, session) == session)
                {
                    _log.W($"connect to {target.Host}: {ex.Message}");
                    session.Close();
                    Raise(MirrorStatus.Disconnected, MirrorError.ConnectFailed);
                }
                return;
            }
            if (Volatile.Read(ref _session) != session)
            {
                session.Close();
                return;
            }
            Raise(MirrorStatus.Mirroring, MirrorError.Ok);
            Task.Run(() => ReadUntilClosed(session));
            try
            {
                while (Volatile.Read(ref _session) == session)
                {
                    var watch = Stopwatch.StartNew();
                    var frame = _frames(_quality);
                    if (frame != null)
                    {
                        MirrorFrame.Write(session.Stream, MirrorFrameType.Video, frame);
                    }
                    int fps = Math.Max(1, SettingManager.Instance.Data.SelectedFrameRate);
                    Thread.Sleep(Math.Max(0, 1000 / fps - (int)watch.ElapsedMilliseconds));
                }
            }
            catch (Exception ex)
            {
                Lost(session, ex);
            }
        }

        /// <summary>Reads what the TV sends until it closes, so a TV that goes away is noticed.</summary>
        private void ReadUntilClosed(Session session)
        {
            try
            {
                while (MirrorFrame.TryRead(session.Stream, out _, out _))
                {
                }
                Lost(session, null);
            }
            catch (Exception ex)
            {
                Lost(session, ex);
            }
        }

        private void Lost(Session session, Exception ex)
        {
            if (session != null && Interlocked.CompareExchange(ref _session, null, session) == session)
            {
                _log.W($"connection lost: {ex?.Message ?? "closed by the TV"}");
                session.Close();
                Raise(MirrorStatus.Disconnected, MirrorError.ConnectionLost);
            }
        }

        private void Raise(MirrorStatus status, MirrorError error)
        {
            _log.I($"{status} {error}");
            OnMirrorStatusChangedEvent?.Invoke(status, error);
        }

        private class Session
        {
            public TcpClient Client;
            public volatile NetworkStream Stream;
            public bool AudioBegun;

            public void Close() => Client?.Close();
        }
    }

    /// <summary>Sends this PC's sound (WASAPI loopback) to the mirrored TV while IsPlaySound is on.</summary>
    public class AudioService
    {
        private readonly Log _log = new Log(nameof(AudioService));
        private readonly MirrorService _mirror;
        private TargetInfo _target;
        private WasapiLoopbackCapture _capture;

        public AudioService(MirrorService mirror)
        {
            _mirror = mirror;
        }

        public bool IsPlaySound { get; set; }
        /// <summary>True while the PC's sound is being captured.</summary>
        public bool isAudioOn { get; private set; }

        /// <summary>The TV the sound is for; it goes only while the mirror service mirrors to it.</summary>
        public void SetTargetInfo(TargetInfo info) => _target = info;

        public void StartAudio()
        {
            if (_capture != null)
            {
                return;
            }
            try
            {
                var capture = new WasapiLoopbackCapture();
                capture.DataAvailable += (s, e) => Send(capture.WaveFormat, e.Buffer, e.BytesRecorded);
                capture.StartRecording();
                _capture = capture;
                isAudioOn = true;
            }
            catch (Exception ex)
            {
                _log.W($"sound capture: {ex.Message}");
            }
        }

        public void StopAudio()
        {
            var capture = _capture;
            _capture = null;
            isAudioOn = false;
            capture?.StopRecording();
            capture?.Dispose();
        }

        /// <summary>Forgets the target, so nothing more is sent until SetTargetInfo.</summary>
        public void Clear() => _target = null;

        /// <summary>
        /// One captured buffer, sent as it is: a PC's sound is IEEE float, as a receiver reads the
        /// type PC (see MainMirrorViewModel.StartAudio).
        /// </summary>
        internal void Send(WaveFormat format, byte[] buffer, int count)
        {
            if (!IsPlaySound || _target == null || _target != _mirror.targetInfo)
            {
                return;
            }
            var pcm = new byte[count];
            Buffer.BlockCopy(buffer, 0, pcm, 0, count);
            _mirror.SendAudio(new AudioInfoEntity
            {
                type = ClientType.PC,
                sampleRate = format.SampleRate,
                bitsPerChannel = format.BitsPerSample,
                channels = format.Channels
            }, pcm);
        }
    }

    public class MirrorManager
    {
        public static MirrorManager Instance { get; } = new MirrorManager();

        public MirrorService Service { get; }
        public AudioService AudioService { get; }

        public MirrorManager()
        {
            Service = new MirrorService();
            AudioService = new AudioService(Service);
        }
    }
}
