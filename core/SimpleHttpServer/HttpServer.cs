using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GarroTra.Utilities;

namespace SimpleHttpServer
{
    /// <summary>One route: a method and a path pattern (matched against the path without its query).</summary>
    public class Route
    {
        public string Method { get; set; }
        public string UrlRegex { get; set; }
        public Func<HttpRequest, HttpResponse> Callable { get; set; }
    }

    public class HttpRequest
    {
        public string Method { get; set; }
        /// <summary>The request target as sent, e.g. "/file/download?path=a".</summary>
        public string Url { get; set; }
        public string Path { get; set; }
        public Dictionary<string, string> Query { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The body, exactly Content-Length bytes, read from the connection as it is consumed.</summary>
        public Stream Body { get; set; } = Stream.Null;

        public string GetHeader(string name) => Headers.TryGetValue(name, out var value) ? value : null;

        public string ReadBodyAsString()
        {
            using (var reader = new StreamReader(Body, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public class HttpResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; } = "OK";
        public string ContentType { get; set; } = "text/plain; charset=utf-8";
        public byte[] Content { get; set; } = new byte[0];
        /// <summary>When set, sent instead of Content and disposed afterwards.</summary>
        public Stream ContentStream { get; set; }

        public static HttpResponse Text(int statusCode, string reason, string text) => new HttpResponse
        {
            StatusCode = statusCode,
            ReasonPhrase = reason,
            Content = Encoding.UTF8.GetBytes(text ?? string.Empty)
        };

        public static HttpResponse Json(string json) => new HttpResponse
        {
            ContentType = "application/json; charset=utf-8",
            Content = Encoding.UTF8.GetBytes(json)
        };

        public static HttpResponse BadRequest(string text = "Bad Request") => Text(400, "Bad Request", text);
        public static HttpResponse Forbidden() => Text(403, "Forbidden", "Forbidden");
        public static HttpResponse NotFound() => Text(404, "Not Found", "Not Found");
    }

    /// <summary>
    /// A small HTTP/1.1 server on a TcpListener: request line, headers, a Content-Length body, one
    /// request per connection. Each request runs on its own task, so a handler may block.
    /// </summary>
    public class HttpServer
    {
        private const int MaxHeaderBytes = 64 * 1024;
        private readonly Log _log = new Log(nameof(HttpServer));
        private readonly List<Route> _routes;
        private TcpListener _listener;

        public IPAddress Address { get; }
        /// <summary>The port asked for; after Start, the one bound (so 0 picks a free port).</summary>
        public int Port { get; private set; }

        public HttpServer(IPAddress address, int port, IEnumerable<Route> routes)
        {
            Address = address;
            Port = port;
            _routes = routes.ToList();
        }

        public void Start()
        {
            var listener = new TcpListener(Address, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _listener = listener;
            _log.I($"listening on {Address}:{Port}");
            Task.Run(() => AcceptLoop(listener));
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            listener?.Stop();
        }

        private async Task AcceptLoop(TcpListener listener)
        {
            while (_listener == listener)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    break;
                }
                _ = Task.Run(() => HandleClient(client));
            }
        }

        private void HandleClient(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                HttpResponse response;
                try
                {
                    var request = ReadRequest(stream);
                    if (request == null)
                    {
                        return;
                    }
                    response = Dispatch(request);
                }
                catch (InvalidDataException ex)
                {
                    response = HttpResponse.BadRequest(ex.Message);
                }
                catch (IOException)
                {
                    return;
                }
                try
                {
                    WriteResponse(stream, response);
                }
                catch (IOException)
                {
                }
                finally
                {
                    response.ContentStream?.Dispose();
                }
            }
        }

        private HttpResponse Dispatch(HttpRequest request)
        {
            var route = _routes.FirstOrDefault(r =>
                string.Equals(r.Method, request.Method, StringComparison.OrdinalIgnoreCase) &&
                Regex.IsMatch(request.Path, r.UrlRegex));
            if (route == null)
            {
                return HttpResponse.NotFound();
            }
            try
            {
                return route.Callable(request) ?? HttpResponse.NotFound();
            }
            catch (Exception ex)
            {
                _log.E($"{request.Method} {request.Path}: {ex}");
                return HttpResponse.Text(500, "Internal Server Error", "Internal Server Error");
            }
        }

        /// <summary>Reads the request line and headers; null when the peer closed before sending any.</summary>
        internal static HttpRequest ReadRequest(Stream stream)
        {
            var head = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    if (head.Count == 0) return null;
                    throw new InvalidDataException("Incomplete request head");
                }
                head.Add((byte)b);
                int n = head.Count;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                {
                    break;
                }
                if (n > MaxHeaderBytes)
                {
                    throw new InvalidDataException("Request head too large");
                }
            }
            var lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var parts = lines[0].Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/"))
            {
                throw new InvalidDataException("Bad request line");
            }
            var request = new HttpRequest { Method = parts[0], Url = parts[1] };
            int q = request.Url.IndexOf('?');
            request.Path = q < 0 ? request.Url : request.Url.Substring(0, q);
            if (q >= 0)
            {
                foreach (var pair in request.Url.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    request.Query[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    throw new InvalidDataException("Bad header line");
                }
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            var length = request.GetHeader("Content-Length");
            if (length != null)
            {
                if (!long.TryParse(length, out long contentLength) || contentLength < 0)
                {
                    throw new InvalidDataException("Bad Content-Length");
                }
                request.Body = new LimitedStream(stream, contentLength);
            }
            return request;
        }

        private static void WriteResponse(Stream stream, HttpResponse response)
        {
            long length = response.ContentStream?.Length ?? response.Content.Length;
            var head = new StringBuilder();
            head.Append($"HTTP/1.1 {response.StatusCode} {response.ReasonPhrase}\r\n");
            head.Append($"Content-Type: {response.ContentType}\r\n");
            head.Append($"Content-Length: {length}\r\n");
            head.Append("Connection: close\r\n\r\n");
            var headBytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            if (response.ContentStream != null)
            {
                response.ContentStream.CopyTo(stream);
            }
            else
            {
                stream.Write(response.Content, 0, response.Content.Length);
            }
            stream.Flush();
        }

        /// <summary>Reads at most a given number of bytes from the connection.</summary>
        private class LimitedStream : Stream
        {
            private readonly Stream _inner;
            private long _remaining;

            public LimitedStream(Stream inner, long length)
            {
                _inner = inner;
                _remaining = length;
                Length = length;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_remaining <= 0)
                {
                    return 0;
                }
                int read = _inner.Read(buffer, offset, (int)Math.Min(count, _remaining));
                if (read == 0)
                {
                    throw new IOException("Connection closed inside the body");
                }
                _remaining -= read;
                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length { get; }
            public override long Position { get => Length - _remaining; set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
