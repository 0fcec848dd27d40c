// Stand-in for the phone app's file transfer: pairs through /file/pair, then uploads a file, or
// reads the PC's send list and downloads every file on it.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GarroTra.Core.Data;
using GarroTra.Utilities;

namespace PhoneSim
{
    public static class FileMode
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        /// <summary>Pairs, then sends the file as the body of POST /file/upload.</summary>
        public static async Task<int> Upload(Phone phone, string file)
        {
            if (await PairMode.Pair(phone, "/file/pair") != 0)
            {
                return 1;
            }
            var request = phone.Request(HttpMethod.Post, "/file/upload");
            request.Headers.Add("File-Name", Uri.EscapeDataString(Path.GetFileName(file)));
            using (var body = File.OpenRead(file))
            {
                request.Content = new StreamContent(body);
                var response = await _client.SendAsync(request);
                Console.WriteLine($"upload {file}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
                return response.IsSuccessStatusCode ? 0 : 1;
            }
        }

        /// <summary>Pairs, reads GET /file/list and saves every listed file into the folder.</summary>
        public static async Task<int> Download(Phone phone, string folder)
        {
            if (await PairMode.Pair(phone, "/file/pair") != 0)
            {
                return 1;
            }
            var list = await _client.SendAsync(phone.Request(HttpMethod.Get, "/file/list"));
            if (!list.IsSuccessStatusCode)
            {
                Console.Error.WriteLine($"list: {(int)list.StatusCode}");
                return 1;
            }
            Directory.CreateDirectory(folder);
            int failed = 0;
            foreach (var entry in JsonHelper.Deserialize<FileStructure[]>(await list.Content.ReadAsStringAsync()))
            {
                if (entry.is_folder)
                {
                    continue;
                }
                var response = await _client.SendAsync(phone.Request(HttpMethod.Get, "/file/download?path=" + Uri.EscapeDataString(entry.path)));
                if (!response.IsSuccessStatusCode)
                {
                    Console.Error.WriteLine($"download {entry.path}: {(int)response.StatusCode}");
                    failed++;
                    continue;
                }
                var target = FileFolderHelper.GenerateNewFileName(folder, entry.name);
                File.WriteAllBytes(target, await response.Content.ReadAsByteArrayAsync());
                Console.WriteLine($"downloaded {entry.path} -> {target}");
            }
            return failed == 0 ? 0 : 1;
        }
    }
}
