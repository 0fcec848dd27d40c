using System;
using System.Collections.Generic;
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

        private static void StartHttpServers()
        {
            throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
        }
    }
}
