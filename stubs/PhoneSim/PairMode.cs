// Stands in for the phone app's pairing and PC search: asks the PC to pair (by dialog or as after
// a QR scan) and finds PCs by SSDP, reading each one's description.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GarroTra.Core.LocalServer;

namespace PhoneSim
{
    public static class PairMode
    {
        /// <summary>GET path with the phone's headers; prints the PC's answer. 0 when paired.</summary>
        public static async Task<int> Pair(Phone phone, string path)
        {
            using (var http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) })
            using (var response = await http.SendAsync(phone.Request(HttpMethod.Get, path)))
            {
                var body = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"{(int)response.StatusCode} {body}");
                return response.IsSuccessStatusCode && body.Contains("\"pair_result\":1") ? 0 : 1;
            }
        }

        /// <summary>
        /// Sends an M-SEARCH for PCs to the SSDP group, then for 3 seconds prints each LOCATION and
        /// the description it serves. 0 when a PC answered.
        /// </summary>
        public static async Task<int> Discover(Phone phone)
        {
            var seen = new HashSet<string>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
            {
                var search = SSDPHelper.BuildSearch(SSDPHelper.PCSearchTarget, SSDPHelper.MulticastAddress, SSDPHelper.DefaultPort);
                await udp.SendAsync(search, search.Length, new IPEndPoint(IPAddress.Parse(SSDPHelper.MulticastAddress), SSDPHelper.DefaultPort));
                var timeout = Task.Delay(TimeSpan.FromSeconds(3));
                while (true)
                {
                    var receive = udp.ReceiveAsync();
                    if (await Task.WhenAny(receive, timeout) == timeout)
                    {
                        break;
                    }
                    var headers = SSDPHelper.ParseHeaders(Encoding.UTF8.GetString(receive.Result.Buffer));
                    if (headers.TryGetValue("LOCATION", out var location) && seen.Add(location))
                    {
                        Console.WriteLine($"LOCATION: {location}");
                        try
                        {
                            Console.WriteLine(await http.GetStringAsync(location));
                        }
                        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                        {
                            Console.WriteLine($"description: {ex.Message}");
                        }
                    }
                }
            }
            Console.WriteLine($"{seen.Count} PC(s) found");
            return seen.Count > 0 ? 0 : 1;
        }
    }
}
