// Stand-in for the phone app's screen mirroring: after pairing it sends its "screen" to the PC's
// mirror socket (6002): a begin frame, generated JPEG frames (a bar that moves with the frame
// number, in a colour taken from the device id, at the size the PC last asked for with a resize
// frame) with a PCM tone, then an end frame. mirror-drop closes halfway without an end frame and
// reconnects with the same client id.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using StbImageWriteSharp;

namespace PhoneSim
{
    public static class MirrorMode
    {
        private const int ScreenWidth = 360, ScreenHeight = 640, FramesPerSecond = 10, Frames = 40;
        private const int SampleRate = 44100, ToneHz = 440;

        public static async Task<int> Run(Phone phone, bool drop)
        {
            int paired = await PairMode.Pair(phone, "/pair");
            if (paired != 0)
            {
                return paired;
            }
            if (!drop)
            {
                return Send(phone, 0, Frames, true);
            }
            Send(phone, 0, Frames / 2, false);
            Console.WriteLine("dropped without an end frame; reconnecting");
            await Task.Delay(2000);
            return Send(phone, Frames / 2, Frames, true);
        }

        /// <summary>One connection: begin, frames first..last-1 with their sound, then an end frame if asked.</summary>
        private static int Send(Phone phone, int first, int last, bool end)
        {
            using var tcp = new TcpClient(phone.Host, phone.MirrorPort);
            var stream = tcp.GetStream();
            double percent = 1;
            bool stopped = false;
            Task.Run(() =>
            {
                try
                {
                    while (MirrorFrame.TryRead(stream, out var type, out var payload))
                    {
                        if (type == MirrorFrameType.Resize)
                        {
                            percent = JsonHelper.Deserialize<ScreenMirrrorBeginDataInfo>(Encoding.UTF8.GetString(payload)).mirror_size_percent;
                            Console.WriteLine($"resize to {percent}");
                        }
                        stopped |= type == MirrorFrameType.End;
                    }
                }
                catch (IOException)
                {
                }
                stopped = true;
            });

            var kind = (ClientType)int.Parse(phone.Type);
            Write(stream, MirrorFrameType.Begin, new ScreenMirrorBeginRequest
            {
                client_id = phone.DeviceId,
                client_info = new ClientInfo { type = kind, version = "1.0", is_paid = false, unique_id = phone.DeviceId, video_capabilities = new VideoCapabilities() },
                screen_width = ScreenWidth,
                screen_height = ScreenHeight,
                is_portrait = true
            });
            Write(stream, MirrorFrameType.AudioBegin, new AudioInfoEntity { type = kind, sampleRate = SampleRate, bitsPerChannel = 16, channels = 1 });
            int colour = 0;
            foreach (char c in phone.DeviceId)
            {
                colour = colour * 31 + c;
            }
            int sent = 0;
            for (int i = first; i < last && !stopped; i++, sent++)
            {
                MirrorFrame.Write(stream, MirrorFrameType.Video, Jpeg(i, percent, colour));
                MirrorFrame.Write(stream, MirrorFrameType.Audio, Tone(i));
                Thread.Sleep(1000 / FramesPerSecond);
            }
            if (end && !stopped)
            {
                MirrorFrame.Write(stream, MirrorFrameType.End, null);
            }
            Console.WriteLine($"sent frames {first}..{first + sent - 1}{(stopped ? "; the PC ended the session" : "")}");
            return 0;
        }

        private static void Write(Stream stream, MirrorFrameType type, object json) =>
            MirrorFrame.Write(stream, type, Encoding.UTF8.GetBytes(JsonHelper.Serialize(json)));

        /// <summary>Frame n: a grey screen with a bar in the device's colour that moves down with n.</summary>
        private static byte[] Jpeg(int n, double percent, int colour)
        {
            int width = (int)(ScreenWidth * percent), height = (int)(ScreenHeight * percent);
            var pixels = new byte[width * height * 3];
            int barTop = n * height / Frames, barHeight = Math.Max(1, height / 10);
            for (int y = 0; y < height; y++)
            {
                bool bar = y >= barTop && y < barTop + barHeight;
                for (int x = 0; x < width; x++)
                {
                    int p = (y * width + x) * 3;
                    pixels[p] = bar ? (byte)(colour >> 16) : (byte)64;
                    pixels[p + 1] = bar ? (byte)(colour >> 8) : (byte)64;
                    pixels[p + 2] = bar ? (byte)colour : (byte)64;
                }
            }
            using var jpeg = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, ColorComponents.RedGreenBlue, jpeg, 80);
            return jpeg.ToArray();
        }

        /// <summary>The sound of frame n: 1/FramesPerSecond s of a 16-bit mono sine, continuous across frames.</summary>
        private static byte[] Tone(int n)
        {
            int samples = SampleRate / FramesPerSecond;
            var pcm = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                short v = (short)(8000 * Math.Sin(2 * Math.PI * ToneHz * (n * samples + i) / SampleRate));
                pcm[2 * i] = (byte)v;
                pcm[2 * i + 1] = (byte)(v >> 8);
            }
            return pcm;
        }
    }
}
