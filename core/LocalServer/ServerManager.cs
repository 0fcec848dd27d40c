using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GarroTra.Utilities;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>
    /// Runs this PC's local servers: HTTP on port 6001 with every route handler's routes, and the
    /// mirror socket on 6002.
    /// </summary>
    public static class ServerManager
    {
        public const int HttpPort = 6001;

        public static List<HttpServer> HttpServerList { get; } = new List<HttpServer>();

        /// <summary>Raised when the list of running servers changed.</summary>
        public static event Action OnHttpServerListUpdated;

        public static void Start()
        {
            StartHttpServers();
            MirrorSocketServer.Instance.Start();
        }

        private static readonly Log _log = new Log(nameof(ServerManager));

        /// <summary>One server on all interfaces at port 6001; if the port is taken the list stays empty.</summary>
        private static void StartHttpServers()
        {
            try
            {
                HttpServerList.Add(StartHttpServer(IPAddress.Any, HttpPort));
                OnHttpServerListUpdated?.Invoke();
            }
            catch (SocketException ex)
            {
                _log.E($"HTTP server on {HttpPort}: {ex.Message}");
            }
        }

        /// <summary>Starts an HTTP server with every route handler's routes (port 0 picks a free port).</summary>
        public static HttpServer StartHttpServer(IPAddress address, int port)
        {
            var server = new HttpServer(address, port, _1001TvsPairRouteHandler.Routes
                .Concat(QRCodeScanControlRouteHandler.Routes)
                .Concat(FileTransferControlRouteHandler.Routes)
                .Concat(_1001TVsUPNPServer.Routes));
            server.Start();
            return server;
        }
    }
}
