// Stand-in for the GarroTra phone app: it pairs with the PC, mirrors generated frames and a tone
// to it, and sends and fetches files, using the same wire formats as the phone.
//   dotnet run --project stubs/PhoneSim -- <pc-host> <mode> [arg]
//   modes: pair | qrpair | discover | mirror | mirror-drop | upload <file> | download <folder>
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PhoneSim
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PhoneSim <pc-host> pair|qrpair|discover|mirror|mirror-drop|upload <file>|download <folder>");
                return 2;
            }
            var phone = new Phone(args[0]);
            switch (args[1])
            {
                case "pair": return await PairMode.Pair(phone, "/pair");
                case "qrpair": return await PairMode.Pair(phone, "/qrcode/pair");
                case "discover": return await PairMode.Discover(phone);
                case "mirror": return await MirrorMode.Run(phone, drop: false);
                case "mirror-drop": return await MirrorMode.Run(phone, drop: true);
                case "upload" when args.Length > 2: return await FileMode.Upload(phone, args[2]);
                case "download" when args.Length > 2: return await FileMode.Download(phone, args[2]);
                default:
                    Console.Error.WriteLine($"unknown mode {args[1]}");
                    return 2;
            }
        }
    }

    /// <summary>Who this phone is and how it reaches the PC (HTTP on 6001, mirror socket on 6002).</summary>
    public class Phone
    {
        public Phone(string host, int httpPort = 6001, int mirrorPort = 6002)
        {
            Host = host;
            HttpPort = httpPort;
            MirrorPort = mirrorPort;
        }

        public string Host { get; }
        public int HttpPort { get; }
        public int MirrorPort { get; }
        public string DeviceId { get; set; } = "phonesim-" + Environment.MachineName.ToLowerInvariant();
        public string Name { get; set; } = "PhoneSim 手机";
        /// <summary>"0" Android phone.</summary>
        public string Type { get; set; } = "0";

        /// <summary>A request to the PC with the phone's headers (the name URL-encoded as UTF-8).</summary>
        public HttpRequestMessage Request(HttpMethod method, string pathAndQuery)
        {
            var request = new HttpRequestMessage(method, $"http://{Host}:{HttpPort}{pathAndQuery}");
            request.Headers.Add("Device-Id", DeviceId);
            request.Headers.Add("Name", Uri.EscapeDataString(Name));
            request.Headers.Add("Type", Type);
            return request;
        }
    }
}
