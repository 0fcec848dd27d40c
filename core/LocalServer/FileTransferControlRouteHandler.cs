/*
 * Serves the phone file routes. Every route is wrapped by Enabled, which answers 503 unless
 * FileTransferHelper.Instance.IsRunning. Upload, list and download are also wrapped by Paired,
 * which looks up the Device-Id header in the saved history list and answers 403 for an unknown id.
 * Pairing hands the device to a UI handler through PairDevice, PairDeviceSuccess and the
 * PairDevicePopup event, then answers with whatever the handler left in PairDeviceSuccess. Uploads
 * are stored under the receive folder and recorded in ReceiveFileManager; list and download read
 * the device's queue in SettingManager.DeviceSendFileList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using GarroTra.Core.Data;
using GarroTra.Utilities;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>The /file/ routes: pair, upload, list and download for a paired phone.</summary>
    public class FileTransferControlRouteHandler
    {
        /// <summary>
        /// _pairLock lets only one pairing request at a time use the shared static PairDevice and
        /// PairDeviceSuccess while the popup handler runs.
        /// </summary>
        private static readonly object _pairLock = new object();
        /// <summary>
        /// Picking a name and creating the file with CreateNew happen under one lock, so two
        /// concurrent uploads cannot be given the same path.
        /// </summary>
        private static readonly object _nameLock = new object();

        /// <summary>
        /// The popup handler reads PairDevice and sets PairDeviceSuccess; both are static, so their
        /// values only belong to one request while _pairLock is held.
        /// </summary>
        public static HistoryDeviceInfo PairDevice { get; set; }
        public static bool PairDeviceSuccess { get; set; }
        public static event Action<string> PairDevicePopup;

        /// <summary>
        /// GET /file/pair, POST /file/upload, GET /file/list, GET /file/download?path=...; all answer
        /// 503 while FileTransferHelper is stopped, and all but pair 403 for a Device-Id not in the history.
        /// </summary>
        public static IEnumerable<Route> Routes => new List<Route>
        {
            Enabled("GET", "^/file/pair$", Pair),
            Enabled("POST", "^/file/upload$", Paired(Upload)),
            Enabled("GET", "^/file/list$", Paired((request, device) => HttpResponse.Json(JsonHelper.Serialize(SendList(device.Id))))),
            Enabled("GET", "^/file/download$", Paired(Download))
        };

        /// <summary>
        /// IsRunning is checked on every call rather than when Routes is built, so Start and Stop
        /// take effect for requests already routed.
        /// </summary>
        private static Route Enabled(string method, string urlRegex, Func<HttpRequest, HttpResponse> handler) => new Route
        {
            Method = method,
            UrlRegex = urlRegex,
            Callable = request => FileTransferHelper.Instance.IsRunning
                ? handler(request)
                : HttpResponse.Text(503, "Service Unavailable", "Service Unavailable")
        };

        private static Func<HttpRequest, HttpResponse> Paired(Func<HttpRequest, HistoryDeviceInfo, HttpResponse> handler) => request =>
        {
            var id = request.GetHeader("Device-Id");
            // ToList takes a snapshot of HistoryDeviceList before searching it.
            var device = SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == id);
            return device == null ? HttpResponse.Forbidden() : handler(request, device);
        };

        /// <summary>Asks the main window's dialog (through PairDevicePopup) and answers with its result.</summary>
        private static HttpResponse Pair(HttpRequest request)
        {
            var device = PairingHelper.ReadDevice(request);
            if (device == null)
            {
                return HttpResponse.BadRequest();
            }
            lock (_pairLock)
            {
                PairDevice = device;
                PairDeviceSuccess = false;
                // Each request gets a new token: a Guid in "N" format, which is 32 hex digits with
                // no hyphens. The handler must set PairDeviceSuccess before returning; with no
                // subscriber the answer stays 0.
                PairDevicePopup?.Invoke(Guid.NewGuid().ToString("N"));
                return PairingHelper.Answer(PairDeviceSuccess);
            }
        }

        /// <summary>Saves the body under AppDataReceive/&lt;device name&gt; and records it.</summary>
        private static HttpResponse Upload(HttpRequest request, HistoryDeviceInfo device)
        {
            var name = WebUtility.UrlDecode(request.GetHeader("File-Name") ?? string.Empty);
            // A missing or empty File-Name header gives 400 before any folder or file is created.
            if (name.Length == 0)
            {
                return HttpResponse.BadRequest();
            }
            var folder = FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, device.Name);
            Directory.CreateDirectory(folder);
            string path;
            FileStream file;
            lock (_nameLock)
            {
                path = FileFolderHelper.GenerateNewFileName(folder, name);
                file = new FileStream(path, FileMode.CreateNew);
            }
            try
            {
                using (file)
                {
                    request.Body.CopyTo(file);
                }
            }
            catch (IOException)
            {
                // The using block has already closed the file, so the partial upload can be
                // deleted before the error is rethrown.
                File.Delete(path);
                throw;
            }
            ReceiveFileManager.AddInfo(device.Id, path);
            // The reply holds the file name actually used, which may differ from the File-Name
            // header.
            return HttpResponse.Text(200, "OK", Path.GetFileName(path));
        }

        /// <summary>The bytes of a file on the device's send list; 404 for anything else.</summary>
        private static HttpResponse Download(HttpRequest request, HistoryDeviceInfo device)
        {
            request.Query.TryGetValue("path", out var path);
            // Only an exact path match against a non-folder entry on this device's own list is
            // served, and the file must still exist.
            var entry = SendList(device.Id).FirstOrDefault(o => !o.is_folder && o.path == path);
            if (entry == null || !File.Exists(path))
            {
                return HttpResponse.NotFound();
            }
            return new HttpResponse { ContentType = "application/octet-stream", ContentStream = File.OpenRead(path) };
        }

        /// <summary>
        /// A device with no queue gets an empty array, so /file/list then returns an empty JSON
        /// list.
        /// </summary>
        private static FileStructure[] SendList(string deviceId) =>
            SettingManager.Instance.DeviceSendFileList.TryGetValue(deviceId, out var list) ? list.ToArray() : new FileStructure[0];
    }

    /// <summary>Starts and stops what the file routes need: while stopped, the /file/ routes refuse every call.</summary>
    public class FileTransferHelper
    {
        public static FileTransferHelper Instance { get; } = new FileTransferHelper();

        /// <summary>
        /// This flag is all that Start and Stop change.
        /// </summary>
        public bool IsRunning { get; private set; }

        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}
