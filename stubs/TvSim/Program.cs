// Stand-in for the GarroTra TV receiver app.
//   dotnet run --project stubs/TvSim -- <http-port> <mirror-port> [--refuse]
// Answers SSDP on 1900, pairs (or refuses), prints what the PC mirrors and keeps the last frame
// in tvsim-last-frame.jpg. Ctrl+C stops it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GarroTra.Core.LocalServer;

namespace TvSim
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var httpPort) || !int.TryParse(args[1], out var mirrorPort))
            {
                Console.Error.WriteLine("usage: TvSim <http-port> <mirror-port> [--refuse]");
                return 2;
            }
            var tv = new TvReceiver(httpPort, mirrorPort, SSDPHelper.DefaultPort, args.Contains("--refuse"));
            tv.Paired += (device, accepted) => Console.WriteLine($"pair from {device.Name} ({device.Id}): {(accepted ? "accepted" : "refused")}");
            tv.Received += (type, payload) =>
            {
                Console.WriteLine(type == MirrorFrameType.Begin || type == MirrorFrameType.AudioBegin
                    ? $"{type}: {Encoding.UTF8.GetString(payload)}"
                    : $"{type} {payload.Length} bytes (frames {tv.Frames}, audio {tv.AudioBytes} bytes)");
                if (type == MirrorFrameType.Video)
                {
                    File.WriteAllBytes("tvsim-last-frame.jpg", payload);
                }
            };
            tv.Start();
            Console.WriteLine($"TvSim \"{tv.Name}\": http {tv.HttpPort}, mirror {tv.MirrorPort}, ssdp {tv.SsdpPort}. Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
