using System;
using System.Collections.Generic;
using GarroTra.Core.Data;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>The /file/ routes: pair, upload, list and download for a paired phone.</summary>
    public class FileTransferControlRouteHandler
    {
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static bool PairDeviceSuccess { get; set; }
        public static event Action<string> PairDevicePopup;

        public static IEnumerable<Route> Routes => new List<Route>();
    }

    /// <summary>Starts and stops what the file routes need.</summary>
    public class FileTransferHelper
    {
        public static FileTransferHelper Instance { get; } = new FileTransferHelper();

        public void Start() => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
        public void Stop() => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
    }
}
