// Stand-in for the maker's update, feedback, user-data and analytics servers, on loopback over a folder:
//   GET  /version.json     <folder>/version.json
//   GET  /files/<name>     <folder>/files/<name> (the installer version.json's Url names)
//   POST /feedback         multipart; stored as <folder>/feedback/<case id>/<field>.txt and
//                          <folder>/feedback/<case id>/<part name>/<file name>; answers {"case_id":"<n>"}
//   POST /userdata         each body appended as a line to <folder>/userdata.jsonl
//   POST /analytics        each body appended as a line to <folder>/analytics.jsonl
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using GarroTra.Utilities;
using SimpleHttpServer;

namespace VendorServer
{
    public class Server
    {
        private readonly object _lock = new object();
        private readonly HttpServer _http;

        public string Folder { get; }
        public string BaseUrl => $"http://127.0.0.1:{_http.Port}";

        public Server(string folder, int port = 0)
        {
            Folder = folder;
            _http = new HttpServer(IPAddress.Loopback, port, new[]
            {
                new Route { Method = "GET", UrlRegex = "^/version\\.json$", Callable = r => Serve("version.json", "application/json") },
                new Route { Method = "GET", UrlRegex = "^/files/[^/]+$", Callable = r => Serve(Path.Combine("files", Path.GetFileName(WebUtility.UrlDecode(r.Path))), "application/octet-stream") },
                new Route { Method = "POST", UrlRegex = "^/feedback$", Callable = Feedback },
                new Route { Method = "POST", UrlRegex = "^/(userdata|analytics)$", Callable = r => Append(r.Path.Substring(1) + ".jsonl", r.ReadBodyAsString()) },
            });
        }

        public void Start() => _http.Start();
        public void Stop() => _http.Stop();

        private HttpResponse Serve(string name, string contentType)
        {
            var path = Path.Combine(Folder, name);
            return File.Exists(path) ? new HttpResponse { ContentType = contentType, ContentStream = File.OpenRead(path) } : HttpResponse.NotFound();
        }

        private HttpResponse Append(string name, string body)
        {
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(Folder, name), body.Replace("\r", "").Replace("\n", " ") + "\n");
            }
            return HttpResponse.Json("{}");
        }

        private HttpResponse Feedback(HttpRequest request)
        {
            var boundary = Regex.Match(request.GetHeader("Content-Type") ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary.Length == 0)
            {
                return HttpResponse.BadRequest("multipart/form-data expected");
            }
            var body = new MemoryStream();
            body.Write(new byte[] { 13, 10 });
            request.Body.CopyTo(body);
            string caseFolder;
            lock (_lock)
            {
                var root = Directory.CreateDirectory(Path.Combine(Folder, "feedback"));
                caseFolder = Directory.CreateDirectory(Path.Combine(root.FullName, (root.GetDirectories().Length + 1).ToString())).FullName;
            }
            // Parts lie between "\r\n--boundary" delimiters (a CRLF was put before the first); "--" after one ends the body.
            byte[] data = body.ToArray(), delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            int at = data.AsSpan().IndexOf(delimiter);
            while (at >= 0)
            {
                int from = at + delimiter.Length;
                int next = data.AsSpan(from).IndexOf(delimiter);
                if (data[from] == '-' || next < 0)
                {
                    break;
                }
                next += from;
                int headEnd = data.AsSpan(from, next - from).IndexOf("\r\n\r\n"u8) + from;
                var head = Encoding.UTF8.GetString(data, from, headEnd - from);
                var content = data.AsSpan(headEnd + 4, next - headEnd - 4).ToArray();
                var name = Path.GetFileName(Regex.Match(head, "\\bname=\"?([^\";\r\n]+)").Groups[1].Value);
                var star = Regex.Match(head, "filename\\*=utf-8''([^;\r\n]+)", RegexOptions.IgnoreCase);
                var fileName = star.Success ? Uri.UnescapeDataString(star.Groups[1].Value) : Regex.Match(head, "filename=\"?([^\";\r\n]+)").Groups[1].Value;
                if (fileName.Length == 0)
                {
                    File.WriteAllBytes(Path.Combine(caseFolder, name + ".txt"), content);
                }
                else
                {
                    var partFolder = Directory.CreateDirectory(Path.Combine(caseFolder, name)).FullName;
                    File.WriteAllBytes(Path.Combine(partFolder, Path.GetFileName(fileName)), content);
                }
                at = next;
            }
            return HttpResponse.Json(JsonHelper.Serialize(new { case_id = Path.GetFileName(caseFolder) }));
        }
    }
}
