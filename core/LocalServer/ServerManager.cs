using System;
using System.Collections.Generic;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>Runs this PC's HTTP servers on port 6001 with the route handlers registered.</summary>
    public static class ServerManager
    {
        public const int HttpPort = 6001;

        public static List<HttpServer> HttpServerList { get; } = new List<HttpServer>();

        /// <summary>Raised when the list of running servers changed.</summary>
        public static event Action OnHttpServerListUpdated;

        public static void Start()
        {
            throw new NotImplementedException("Pairing, discovery and the QR code: a phone finds the PC, asks to pair, and is kept in the history");
        }
    }
}
