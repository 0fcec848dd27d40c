/*
 * Drives phone-to-PC mirroring end to end. Each test opens real TCP connections on loopback to a
 * MirrorSocketServer bound to a free port and writes MirrorFrame frames as a phone would. It then
 * checks what the PC side makes of them. Results come back two ways: events from
 * ScreenMirrorManager.Instance and the server are collected into _events by Add and taken out by
 * Next, while video and sound are pulled from the ScreenMirrorDataManager and AudioDataManager
 * singletons. Because those singletons are shared, every test uses a fresh client id and ends its
 * sessions, and Dispose undoes the constructor's subscriptions and Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Core.Utility;
using GarroTra.Utilities;
using NAudio.Wave;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>Phone-to-PC mirroring: a phone over loopback against a MirrorSocketServer on a free port.</summary>
    [Collection("Statics")]
    public class MirrorTests : IDisposable
    {
        /// <summary>
        /// One deadline for Next, NextFrame and each socket's ReceiveTimeout, so a missing event or
        /// frame fails the test after five seconds instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Port 0 lets the OS pick a free port; tests read the chosen one from _server.Port after
        /// Start.
        /// </summary>
        private readonly MirrorSocketServer _server = new MirrorSocketServer(IPAddress.Loopback, 0);
        /// <summary>
        /// Written from server callback threads and read by the test thread, so every access locks
        /// the list itself, and Add pulses that same lock to wake Next.
        /// </summary>
        private readonly List<(string kind, string id, object data)> _events = new List<(string, string, object)>();

        public MirrorTests()
        {
            _server.Start();
            ScreenMirrorManager.Instance.OnAction += OnAction;
            _server.DelayOffStateChanged += OnDelayOff;
            _server.LocalSocketStatusChanged += OnStatus;
        }

        public void Dispose()
        {
            ScreenMirrorManager.Instance.OnAction -= OnAction;
            _server.DelayOffStateChanged -= OnDelayOff;
            _server.LocalSocketStatusChanged -= OnStatus;
            _server.Stop();
        }

        /// <summary>
        /// Begin info and audio info never both matter for one action, so data holds the begin info
        /// when there is one and the audio info otherwise; the object cast gives the two sides of
        /// ?? a common type.
        /// </summary>
        private void OnAction(string id, ActionTypes type, ScreenMirrrorBeginDataInfo info, AudioInfoEntity audio) => Add(type.ToString(), id, (object)info ?? audio);
        private void OnDelayOff(string id, bool isAdd) => Add("DelayOff", id, isAdd);
        private void OnStatus(bool isReady, string id) => Add("Status", id, isReady);

        private void Add(string kind, string id, object data)
        {
            lock (_events)
            {
                _events.Add((kind, id, data));
                // Wakes any Next blocked in Monitor.Wait so it rescans for its event.
                Monitor.PulseAll(_events);
            }
        }

        /// <summary>Takes the first event of this kind for this client, waiting up to the timeout.</summary>
        private object Next(string kind, string id)
        {
            // The deadline is fixed once, so wake-ups caused by unrelated events do not stretch
            // the total wait past Timeout.
            var end = DateTime.UtcNow + Timeout;
            lock (_events)
            {
                int i;
                // FindIndex returns the oldest matching event; events of other kinds or clients
                // stay queued for their own Next calls.
                while ((i = _events.FindIndex(e => e.kind == kind && e.id == id)) < 0)
                {
                    // The deadline check runs first so Wait only gets the time still left; Wait
                    // returns false when that time runs out without a pulse.
                    if (DateTime.UtcNow > end || !Monitor.Wait(_events, end - DateTime.UtcNow))
                    {
                        throw new TimeoutException($"no {kind} for {id}");
                    }
                }
                var data = _events[i].data;
                // Removing the event consumes it, so a second Next for the same kind and id waits
                // for a new one, and AssertNone sees only events nobody took.
                _events.RemoveAt(i);
                return data;
            }
        }

        private void AssertNone(string kind, string id)
        {
            lock (_events)
            {
                // Checks only events raised so far, without waiting, so it proves nothing about
                // events that may still arrive later.
                Assert.DoesNotContain(_events, e => e.kind == kind && e.id == id);
            }
        }

        private NetworkStream Connect()
        {
            var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, _server.Port);
            // Makes the tests' direct Read calls on the stream throw after the timeout rather than
            // block forever when the server keeps the connection open.
            tcp.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
            return tcp.GetStream();
        }

        /// <summary>
        /// A string is sent as its UTF-8 bytes unchanged, which lets a test send hand-written JSON;
        /// anything else goes through JsonHelper.Serialize first.
        /// </summary>
        private static void Send(Stream stream, MirrorFrameType type, object json) =>
            MirrorFrame.Write(stream, type, Encoding.UTF8.GetBytes(json is string s ? s : JsonHelper.Serialize(json)));

        private static void Begin(Stream stream, string id, int width = 1080, int height = 2340, bool portrait = true) =>
            Send(stream, MirrorFrameType.Begin, new ScreenMirrorBeginRequest
            {
                client_id = id,
                client_info = new ClientInfo { type = ClientType.Android, version = "2.1", is_paid = false, video_capabilities = new VideoCapabilities() },
                screen_width = width,
                screen_height = height,
                is_portrait = portrait
            });

        /// <summary>The next frame of the client, waiting up to the timeout.</summary>
        private static byte[] NextFrame(string id)
        {
            // Busy-polls without sleeping; the ?. yields null while no data process exists yet for
            // the id, which counts the same as no frame.
            var end = DateTime.UtcNow + Timeout;
            while (DateTime.UtcNow < end)
            {
                var frame = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(id)?.Get();
                if (frame != null)
                {
                    return frame;
                }
            }
            throw new TimeoutException("no frame");
        }

        [Fact]
        public void A_session_shows_its_frames_in_order_and_plays_its_sound()
        {
            string id = "phone-" + Guid.NewGuid();
            // A new id per test keeps this session apart from any other in the shared singletons.
            using var phone = Connect();

            Begin(phone, id, 1080, 2340, true);
            // The Begin event carries the begin info the server built from the request, so its
            // size and orientation must match what was sent.
            var info = Assert.IsAssignableFrom<ScreenMirrrorBeginDataInfo>(Next("Begin", id));
            Assert.Equal((1080, 2340, true), (info.screen_width, info.screen_height, info.is_portrait));
            var target = MultiWindowSettingManager.Instance.GetWindowSettingInfo(id);
            // The window settings for the id record the client described in the Begin request,
            // with type, version and paid flag kept as sent.
            Assert.Equal((ClientType.Android, "2.1", false), (target.TargetClient.type, target.TargetClient.version, target.IsTargetClientPaid));

            // Three frames of 1000, 2000 and 3000 bytes, filled with 1, 2 and 3, so a lost, merged
            // or reordered frame changes what NextFrame returns.
            var frames = Enumerable.Range(1, 3).Select(i => Enumerable.Repeat((byte)i, 1000 * i).ToArray()).ToList();
            frames.ForEach(f => MirrorFrame.Write(phone, MirrorFrameType.Video, f));
            foreach (var frame in frames)
            {
                Assert.Equal(frame, NextFrame(id));
            }

            // Starting sound is expected to raise AudioPlay with the announced format and to
            // switch AudioDataManager's isAudioOn on.
            Send(phone, MirrorFrameType.AudioBegin, new AudioInfoEntity { type = ClientType.Android, sampleRate = 44100, bitsPerChannel = 16, channels = 2 });
            var audio = Assert.IsType<AudioInfoEntity>(Next("AudioPlay", id));
            Assert.Equal((44100, 16, 2), (audio.sampleRate, audio.bitsPerChannel, audio.channels));
            Assert.True(AudioDataManager.Instance.isAudioOn);
            // (byte)i wraps every 256 bytes, so the 4000 bytes vary and any shift or reordering of
            // the two chunks shows in the comparison.
            var pcm = Enumerable.Range(0, 4000).Select(i => (byte)i).ToArray();
            MirrorFrame.Write(phone, MirrorFrameType.Audio, pcm.Take(1500).ToArray());
            MirrorFrame.Write(phone, MirrorFrameType.Audio, pcm.Skip(1500).ToArray());
            // Frames of one connection are handled in order, so once this marker frame shows up,
            // both audio chunks written before it have been queued.
            MirrorFrame.Write(phone, MirrorFrameType.Video, new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, NextFrame(id)); // the sound before it has been queued too

            // Reads the queued sound as 44.1 kHz 16-bit stereo, the same format announced in
            // AudioBegin.
            var stream = new RawWaveStream(AudioDataManager.Instance.GetAudioDataProcess(id), new WaveFormat(44100, 16, 2));
            var buffer = new byte[8000];
            // The 1500- and 2500-byte chunks come back joined as all 4000 bytes in one Read of up
            // to 8000.
            Assert.Equal(pcm.Length, stream.Read(buffer, 0, buffer.Length));
            Assert.Equal(pcm, buffer.Take(pcm.Length));
            // With the queue empty, Read still fills the whole buffer, with zeros, instead of
            // returning 0.
            Assert.Equal(buffer.Length, stream.Read(buffer, 0, buffer.Length)); // silence keeps playback going
            Assert.All(buffer, b => Assert.Equal(0, b));

            ScreenMirrorManager.Instance.Stop(id, false);
            // After Stop, Read returns 0 and isAudioOn is off.
            Assert.Equal(0, stream.Read(buffer, 0, buffer.Length));
            Assert.False(AudioDataManager.Instance.isAudioOn);
            // Stop(id, false) must not raise another Begin for this client.
            AssertNone("Begin", id);
        }

        [Fact]
        public void A_lost_phone_goes_to_delay_off_and_comes_back_until_its_end_frame()
        {
            string id = "phone-" + Guid.NewGuid();
            // Not in a using, because the test closes it itself to simulate a phone that vanishes
            // without an End frame.
            var first = Connect();
            Begin(first, id);
            Next("Begin", id);

            first.Close();
            // A connection lost without End puts the client into delay-off, reported as DelayOff
            // with true.
            Assert.Equal(true, Next("DelayOff", id));

            using var second = Connect();
            // Reconnecting with the same id in landscape takes the client out of delay-off
            // (DelayOff false) and raises a fresh Begin with the new orientation.
            Begin(second, id, 2340, 1080, false);
            Assert.Equal(false, Next("DelayOff", id));
            Assert.False(((ScreenMirrrorBeginDataInfo)Next("Begin", id)).is_portrait);

            // An End frame has no payload.
            MirrorFrame.Write(second, MirrorFrameType.End, null);
            Next("End", id);
            // After End the client is reported not ready, its data process is gone and the server
            // closes the socket, so Read returns 0.
            Assert.Equal(false, Next("Status", id));
            Assert.Null(ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(id));
            Assert.Equal(0, second.Read(new byte[1], 0, 1));
            // Ending by End frame must not start delay-off again.
            AssertNone("DelayOff", id);
        }

        [Fact]
        public void Resize_reaches_the_phone_and_a_stop_by_click_ends_it()
        {
            string id = "phone-" + Guid.NewGuid();
            using var phone = Connect();
            Begin(phone, id);
            Next("Begin", id);

            // Resizing to 0.8 is expected to send the phone a Resize frame whose JSON carries
            // mirror_size_percent 0.8.
            ScreenMirrorManager.Instance.Resize(0.8, id);
            Assert.True(MirrorFrame.TryRead(phone, out var type, out var payload));
            Assert.Equal(MirrorFrameType.Resize, type);
            Assert.Equal(0.8, JsonHelper.Deserialize<ScreenMirrrorBeginDataInfo>(Encoding.UTF8.GetString(payload)).mirror_size_percent);

            // Stop with true sends End to the phone before closing, so one End frame can be read
            // and then TryRead finds the stream ended.
            ScreenMirrorManager.Instance.Stop(id, true);
            Assert.True(MirrorFrame.TryRead(phone, out type, out _));
            Assert.Equal(MirrorFrameType.End, type);
            Assert.False(MirrorFrame.TryRead(phone, out _, out _));
            Assert.Null(ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(id));
        }

        [Theory]
        [InlineData(new byte[] { 9, 0, 0, 0, 0 })]
        [InlineData(new byte[] { 2, 0x7F, 0xFF, 0xFF, 0xFF })]
        public void A_bad_frame_ends_only_its_own_connection(byte[] head)
        {
            string bad = "phone-" + Guid.NewGuid(), good = "phone-" + Guid.NewGuid();
            using var badPhone = Connect();
            using var goodPhone = Connect();
            Begin(badPhone, bad);
            Begin(goodPhone, good);
            Next("Begin", bad);
            Next("Begin", good);

            badPhone.Write(head, 0, head.Length);
            // The bad frame drops only that connection: its client goes into delay-off and its
            // socket is closed.
            Assert.Equal(true, Next("DelayOff", bad));
            Assert.Equal(0, badPhone.Read(new byte[1], 0, 1));

            // The other connection on the same server keeps delivering video.
            MirrorFrame.Write(goodPhone, MirrorFrameType.Video, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, NextFrame(good));
            // Both ids are stopped so neither session stays in the shared singletons.
            ScreenMirrorManager.Instance.Stop(bad, false);
            ScreenMirrorManager.Instance.Stop(good, false);
        }

        [Theory]
        [InlineData("NeedPermission", ActionTypes.NeedPermission, true)]
        [InlineData("BlackList", ActionTypes.BlackList, false)]
        public void A_begin_answer_raises_its_action_instead_of_a_session(string answer, ActionTypes action, bool keepsConnection)
        {
            string id = "phone-" + Guid.NewGuid();
            using var phone = Connect();

            // The Begin request is written by hand so it carries only client_id and an answer
            // instead of a full request.
            Send(phone, MirrorFrameType.Begin, $"{{\"client_id\":\"{id}\",\"answer\":\"{answer}\"}}");
            // An answer raises the matching action and creates no data process for the id.
            Next(action.ToString(), id);
            Assert.Null(ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(id));

            // Only after NeedPermission does the connection stay open for a proper Begin; after
            // BlackList the server closes it, so Read returns 0 at once.
            if (keepsConnection)
            {
                Begin(phone, id);
                Next("Begin", id);
                ScreenMirrorManager.Instance.Stop(id, false);
            }
            Assert.Equal(0, phone.Read(new byte[1], 0, 1));
        }

        [Fact]
        public void A_taken_port_is_logged_and_the_start_goes_on()
        {
            // Binds a second server to the port the first already holds; Start is expected to log
            // the failure and return without throwing.
            var second = new MirrorSocketServer(IPAddress.Loopback, _server.Port);
            Assert.Null(Record.Exception(() => second.Start()));
            second.Stop();
        }
    }
}
