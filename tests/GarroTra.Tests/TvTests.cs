/*
 * Tests the PC-to-TV side against TvSim's TvReceiver on loopback. They cover discovery through
 * UPNPSearchHelper, reading a /pair answer, MirrorService and AudioService sending a session, and
 * the statuses raised when the TV drops or never answers. Every frame the receiver takes in is
 * appended to _received through its Received event under a lock, so the tests can check frame
 * types and payloads in arrival order after polling with WaitUntil.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Remote;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using NAudio.Wave;
using TvSim;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>PC-to-TV mirroring against TvSim over loopback.</summary>
    public class TvTests : IDisposable
    {
        /// <summary>
        /// The last argument is the refuse flag the pair test varies; this shared receiver accepts.
        /// </summary>
        private readonly TvReceiver _tv = new TvReceiver(0, 0, 0, false);
        private readonly List<(MirrorFrameType Type, byte[] Payload)> _received = new List<(MirrorFrameType, byte[])>();

        public TvTests()
        {
            // Received is raised off the test thread, so appends take the list's lock.
            _tv.Received += (type, payload) => { lock (_received) _received.Add((type, payload)); };
            _tv.Start();
        }

        public void Dispose() => _tv.Stop();

        private static void WaitUntil(Func<bool> condition)
        {
            // SpinUntil polls for up to 5000 ms and returns false on timeout, which fails the test
            // with "timed out".
            Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
        }

        [Fact]
        public void A_search_finds_the_tv_once_and_completes_each_time()
        {
            // Each search on this helper listens for 700 ms for answers from the receiver's SSDP
            // port.
            var search = new UPNPSearchHelper(IPAddress.Loopback, _tv.SsdpPort, TimeSpan.FromMilliseconds(700));
            var found = new ConcurrentQueue<(string Host, TargetInfo Info)>();
            int completed = 0;
            search.OnDeviceFoundEvent += (host, info) => found.Enqueue((host, info));
            search.OnSearchCompletedEvent += () => Interlocked.Increment(ref completed);

            search.BeginSearch();
            // Waiting for completion between searches keeps the two runs from overlapping.
            WaitUntil(() => completed == 1);
            search.BeginSearch();
            WaitUntil(() => completed == 2);

            // Two searches still report the TV only once.
            var (host, info) = Assert.Single(found);
            Assert.Equal(("127.0.0.1", "TvSim", _tv.HttpPort, _tv.MirrorPort, "1.2.1", ClientType.AndroidTV),
                (host, info.DeviceName, info.Port, info.MirrorPort, info.SelfVersion, info.ClientInfo.type));
            // GetAvailableDevice returns the same TargetInfo instance the found event carried.
            Assert.Same(info, Assert.Single(search.GetAvailableDevice()));
        }

        [Fact]
        public void A_search_with_no_tv_completes_with_nothing_found()
        {
            // A bound UDP socket that never replies gives a port where the search gets no answer.
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var search = new UPNPSearchHelper(IPAddress.Loopback, ((IPEndPoint)silent.Client.LocalEndPoint).Port, TimeSpan.FromMilliseconds(300));
                bool completed = false, found = false;
                search.OnDeviceFoundEvent += (host, info) => found = true;
                search.OnSearchCompletedEvent += () => completed = true;

                search.BeginSearch();

                WaitUntil(() => completed);
                Assert.False(found);
                // A search with no answers still completes, raises no found event and leaves
                // FoundDevices empty.
                Assert.Empty(search.FoundDevices);
            }
        }

        /// <summary>Asks /pair as PCToTVPageViewModel.GetPairResult does and reads the answer the same way.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task The_pair_answer_reads_as_accepted_or_refused(bool refuse)
        {
            var tv = new TvReceiver(0, 0, 0, refuse);
            tv.Start();
            try
            {
                using (var http = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{tv.HttpPort}/pair");
                    request.Headers.Add("Device-Id", UserDataCollection.Instance.MachineGUID);
                    request.Headers.Add("Name", WebUtility.UrlEncode("我的 PC"));
                    request.Headers.Add("Type", "2");
                    var body = await (await http.SendAsync(request)).Content.ReadAsStringAsync();

                    // The hyphenated JSON keys are renamed so they bind to the Device_Name and
                    // Device_Id members.
                    var result = JsonHelper.Deserialize<FileSendResultInfo<_1001TVsPairResult>>(
                        body.Replace("\"Device-Name\"", "\"Device_Name\"").Replace("\"Device-Id\"", "\"Device_Id\"")).result;

                    // pair_result above zero means accepted; the answer names the TV and gives its
                    // id.
                    Assert.Equal((!refuse, "TvSim", tv.Id), (result.pair_result > 0, result.Device_Name, result.Device_Id));
                }
            }
            finally
            {
                tv.Stop();
            }
        }

        /// <summary>A found TV has its mirror port; one added by address gets it from its description.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void The_sender_delivers_begin_frames_sound_and_end_in_order(bool addedByAddress)
        {
            // The third byte numbers the frames 1 to 3 so the order of Video payloads can be
            // checked.
            var frames = new ConcurrentQueue<byte[]>(Enumerable.Range(1, 3).Select(i => new byte[] { 0xFF, 0xD8, (byte)i }));
            var qualities = new ConcurrentQueue<MirrorQuality>();
            // Each capture call records the quality asked for and returns the next frame, or null
            // once all three are taken.
            var service = new MirrorService(() => (1920, 1080), quality =>
            {
                qualities.Enqueue(quality);
                return frames.TryDequeue(out var frame) ? frame : null;
            });
            var statuses = new ConcurrentQueue<(MirrorStatus, MirrorError)>();
            service.OnMirrorStatusChangedEvent += (status, error) => statuses.Enqueue((status, error));
            // Only the found TV is given a MirrorPort; the manual one has only its HTTP port.
            var target = addedByAddress
                ? new TargetInfo { Host = "127.0.0.1", Port = _tv.HttpPort, IsAddManually = true }
                : new TargetInfo { Host = "127.0.0.1", Port = _tv.HttpPort, MirrorPort = _tv.MirrorPort };
            var audio = new AudioService(service);
            audio.SetTargetInfo(target);

            service.SetMirrorQuality(MirrorQuality.Normal);
            service.SetTargetInfo(target);
            service.StartMirror();
            WaitUntil(() => _tv.Frames == 3);
            // Two 32-bit floats: one stereo sample frame of 8 bytes in the IEEE float format
            // below.
            var pcm = BitConverter.GetBytes(0.5f).Concat(BitConverter.GetBytes(-1f)).ToArray();
            // Sent while IsPlaySound is still off, so it is expected to reach the TV not at all;
            // only the second Send yields AudioBegin and one Audio frame.
            audio.Send(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2), pcm, pcm.Length);
            audio.IsPlaySound = true;
            audio.Send(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2), pcm, pcm.Length);
            service.SendEndRequest();
            // Waiting for End before StopMirror makes the order check see End as the last frame.
            WaitUntil(() => { lock (_received) return _received.Any(r => r.Type == MirrorFrameType.End); });
            service.StopMirror(MirrorError.Ok, true);

            // Begin, the three video frames, then the audio format and one sound chunk, then End.
            var types = new[] { MirrorFrameType.Begin, MirrorFrameType.Video, MirrorFrameType.Video, MirrorFrameType.Video,
                MirrorFrameType.AudioBegin, MirrorFrameType.Audio, MirrorFrameType.End };
            Assert.Equal(types, _received.Select(r => r.Type));
            var begin = JsonHelper.Deserialize<ScreenMirrorBeginRequest>(System.Text.Encoding.UTF8.GetString(_received[0].Payload));
            Assert.Equal((1920, 1080, ClientType.PC, false), (begin.screen_width, begin.screen_height, begin.client_info.type, begin.client_info.is_paid));
            Assert.Equal(new byte[] { 1, 2, 3 }, _received.Where(r => r.Type == MirrorFrameType.Video).Select(r => r.Payload[2]));
            // Index 4 is the AudioBegin frame; 32-bit float shows up as 32 bits per channel.
            var format = JsonHelper.Deserialize<AudioInfoEntity>(System.Text.Encoding.UTF8.GetString(_received[4].Payload));
            Assert.Equal((ClientType.PC, 48000, 32, 2), (format.type, format.sampleRate, format.bitsPerChannel, format.channels));
            Assert.Equal(pcm, _received[5].Payload);
            Assert.All(qualities, q => Assert.Equal(MirrorQuality.Normal, q));
            Assert.Equal(new[] { (MirrorStatus.Connecting, MirrorError.Ok), (MirrorStatus.Mirroring, MirrorError.Ok), (MirrorStatus.Stopped, MirrorError.Ok) }, statuses);
            // StopMirror with true as its second argument marks the target as stopped by click.
            Assert.True(target.IsStopByClick);
        }

        [Fact]
        public void The_tv_going_away_or_never_answering_gives_Disconnected()
        {
            // A capture that always gives null means only the Begin frame reaches the TV.
            var service = new MirrorService(() => (800, 600), quality => null);
            var statuses = new ConcurrentQueue<(MirrorStatus Status, MirrorError Error)>();
            service.OnMirrorStatusChangedEvent += (status, error) => statuses.Enqueue((status, error));

            service.SetTargetInfo(new TargetInfo { Host = "127.0.0.1", MirrorPort = _tv.MirrorPort });
            service.StartMirror();
            // Two statuses (Connecting, Mirroring) and one received frame mean the session is
            // fully up before the TV is stopped.
            WaitUntil(() => statuses.Count == 2 && _received.Count == 1);
            // Stopping the receiver drops the live session, giving Disconnected with
            // ConnectionLost.
            _tv.Stop();
            WaitUntil(() => statuses.Count == 3);
            // A restart against the stopped TV gives Connecting, then Disconnected with
            // ConnectFailed.
            service.StartMirror();
            WaitUntil(() => statuses.Count == 5);

            Assert.Equal(new[] { MirrorStatus.Connecting, MirrorStatus.Mirroring, MirrorStatus.Disconnected, MirrorStatus.Connecting, MirrorStatus.Disconnected },
                statuses.Select(s => s.Status));
            Assert.Equal((MirrorError.ConnectionLost, MirrorError.ConnectFailed), (statuses.ElementAt(2).Error, statuses.ElementAt(4).Error));
        }
    }
}
