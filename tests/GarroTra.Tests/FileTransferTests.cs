/*
 * Tests the phone-facing file-transfer routes (pair, upload, list, download) and the
 * ReceiveFileManager records. Each test runs FileTransferControlRouteHandler.Routes on a loopback
 * HttpServer and calls it with HttpClient. The constructor registers a fresh device in the shared
 * settings, starts FileTransferHelper.Instance and then the server. Dispose stops both and removes
 * the device and its send queue, so the next test starts from the shared state it found.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Utilities;
using Newtonsoft.Json.Linq;
using SimpleHttpServer;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. These tests change
    /// SettingManager.Instance, FileTransferHelper.Instance and the handler's static members, so
    /// any other test placed in "Statics" never runs alongside them.
    /// </summary>
    [Collection("Statics")]
    public class FileTransferTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server take a free port, which Send reads back from _server.Port.
        /// </summary>
        private readonly HttpServer _server = new HttpServer(IPAddress.Loopback, 0, FileTransferControlRouteHandler.Routes);
        private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        /// <summary>
        /// The random id and name keep each test's device, its receive folder (named after Name)
        /// and its records apart from those of earlier runs.
        /// </summary>
        private readonly HistoryDeviceInfo _device = new HistoryDeviceInfo { Id = "ft-" + Guid.NewGuid().ToString("N"), Name = "Phone " + Guid.NewGuid().ToString("N"), Type = "0" };

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test and
        /// Dispose after it.
        /// </summary>
        public FileTransferTests()
        {
            SettingManager.Instance.Data.HistoryDeviceList.Add(_device);
            FileTransferHelper.Instance.Start();
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            FileTransferHelper.Instance.Stop();
            SettingManager.Instance.Data.HistoryDeviceList.Remove(_device);
            // This removes whatever send queue a test set for this device, such as the one in
            // List_and_download_serve_only_what_is_queued_for_that_device.
            SettingManager.Instance.DeviceSendFileList.Remove(_device.Id);
            _client.Dispose();
        }

        /// <summary>
        /// A null deviceId sends neither Device-Id nor Name, which is how the tests build a request
        /// from a phone that did not identify itself. Name and File-Name are URL-escaped so that
        /// non-ASCII text travels as ASCII. The pair test expects "新 phone" to come back decoded.
        /// </summary>
        private HttpResponseMessage Send(HttpMethod method, string url, string deviceId, byte[] body = null, string fileName = null)
        {
            var request = new HttpRequestMessage(method, $"http://127.0.0.1:{_server.Port}{url}");
            if (deviceId != null)
            {
                request.Headers.Add("Device-Id", deviceId);
                request.Headers.Add("Name", Uri.EscapeDataString("新 phone"));
            }
            if (fileName != null)
            {
                request.Headers.Add("File-Name", Uri.EscapeDataString(fileName));
            }
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }
            return _client.Send(request);
        }

        /// <summary>
        /// Received files are expected in a folder named after the device's Name, not its Id.
        /// </summary>
        private string ReceiveFolder => Path.Combine(GarroTra.ConstantValues.AppDataReceive, _device.Name);

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void Pair_asks_the_dialog_and_answers_its_result(bool accept, int expected)
        {
            HistoryDeviceInfo asked = null;
            // Stands in for the pairing dialog: it captures the device the handler is asking about
            // and sets PairDeviceSuccess to the choice. The answer's pair_result should then be 1
            // if accepted and 0 if refused.
            Action<string> popup = id =>
            {
                asked = FileTransferControlRouteHandler.PairDevice;
                FileTransferControlRouteHandler.PairDeviceSuccess = accept;
            };
            FileTransferControlRouteHandler.PairDevicePopup += popup;
            try
            {
                var answer = JObject.Parse(Send(HttpMethod.Get, "/file/pair", "new-phone").Content.ReadAsStringAsync().Result);
                Assert.Equal(expected, (int)answer["result"]["pair_result"]);
                Assert.Equal(("new-phone", "新 phone"), (asked.Id, asked.Name));

                // Resetting asked proves that the request without Device-Id is refused before the
                // popup is raised at all.
                asked = null;
                Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Get, "/file/pair", null).StatusCode);
                Assert.Null(asked);
            }
            finally
            {
                // The event is static, so a handler left attached would fire in later tests.
                FileTransferControlRouteHandler.PairDevicePopup -= popup;
            }
        }

        [Fact]
        public void Uploads_land_in_the_device_folder_and_are_recorded_once_each()
        {
            int updates = 0;
            Action updated = () => updates++;
            ReceiveFileManager.OnReceiveFileInfoListUpdated += updated;
            try
            {
                var bytes = new byte[] { 1, 2, 3, 0, 255 };
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "/file/upload", _device.Id, bytes, "照片 a.jpg").StatusCode);
                // The second upload reuses the name with different bytes. The first file must be
                // kept and the second saved as "照片 a(1).jpg", with the counter placed before the
                // extension. That gives two records and two update events, one per upload.
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "/file/upload", _device.Id, new byte[] { 9 }, "照片 a.jpg").StatusCode);

                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(ReceiveFolder, "照片 a.jpg")));
                Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(ReceiveFolder, "照片 a(1).jpg")));
                var infos = new ReceiveFileManager(_device.Id).SelectInfos();
                // Both sides are sorted because the test does not rely on the order SelectInfos
                // returns.
                Assert.Equal(new[] { "照片 a(1).jpg", "照片 a.jpg" }.OrderBy(n => n), infos.Select(i => i.name).OrderBy(n => n));
                Assert.Equal(2, updates);
            }
            finally
            {
                ReceiveFileManager.OnReceiveFileInfoListUpdated -= updated;
            }
        }

        [Theory]
        [InlineData("POST", "/file/upload")]
        [InlineData("GET", "/file/list")]
        [InlineData("GET", "/file/download?path=x")]
        public void An_unpaired_device_is_refused_and_nothing_is_written(string method, string url)
        {
            // Each route gets a body and a File-Name, so a route that ignored pairing could write
            // x.bin. The check searches the whole receive tree, which may not exist yet.
            var response = Send(new HttpMethod(method), url, "not-paired-" + Guid.NewGuid().ToString("N"), new byte[] { 1 }, "x.bin");

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            var receive = GarroTra.ConstantValues.AppDataReceive;
            Assert.Empty(Directory.Exists(receive) ? Directory.GetFiles(receive, "x.bin", SearchOption.AllDirectories) : new string[0]);
        }

        [Fact]
        public void List_and_download_serve_only_what_is_queued_for_that_device()
        {
            var folder = TestEnvironment.NewFolder();
            var queued = Path.Combine(folder, "queued.txt");
            var other = Path.Combine(folder, "other.txt");
            File.WriteAllText(queued, "for the phone");
            File.WriteAllText(other, "not queued");
            // This device has a file and a folder queued, and another device has a file queued.
            // The list must return only this device's paths, in queued order.
            SettingManager.Instance.DeviceSendFileList[_device.Id] = new ObservableCollection<FileStructure>
            {
                new FileStructure { name = "queued.txt", path = queued },
                new FileStructure { name = "f", path = folder, is_folder = true }
            };
            SettingManager.Instance.DeviceSendFileList["someone-else"] = new ObservableCollection<FileStructure>
            {
                new FileStructure { name = "other.txt", path = other }
            };
            try
            {
                var list = JsonHelper.Deserialize<FileStructure[]>(Send(HttpMethod.Get, "/file/list", _device.Id).Content.ReadAsStringAsync().Result);
                Assert.Equal(new[] { queued, folder }, list.Select(f => f.path));

                var download = Send(HttpMethod.Get, "/file/download?path=" + Uri.EscapeDataString(queued), _device.Id);
                Assert.Equal("for the phone", download.Content.ReadAsStringAsync().Result);
                // Each of these is refused with 404: another device's queued file, a queued
                // folder, and a path whose ".." segment leads back to the queued file but spells
                // it differently.
                foreach (var path in new[] { other, folder, Path.Combine(folder, "..", Path.GetFileName(folder), "queued.txt") })
                {
                    Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "/file/download?path=" + Uri.EscapeDataString(path), _device.Id).StatusCode);
                }
            }
            finally
            {
                // Only the other device's queue is removed here; this device's queue is removed in
                // Dispose.
                SettingManager.Instance.DeviceSendFileList.Remove("someone-else");
            }
        }

        [Fact]
        public void Records_survive_a_new_manager_until_deleted()
        {
            var file = Path.Combine(TestEnvironment.NewFolder(), "kept.txt");
            File.WriteAllText(file, "abc");
            // AddInfo records the file's name, full path and length ("abc" is 3 bytes). The fresh
            // managers show that the records outlive the instance that made them until DeleteInfos
            // clears that device's records.
            ReceiveFileManager.AddInfo(_device.Id, file);

            var info = Assert.Single(new ReceiveFileManager(_device.Id).SelectInfos());
            Assert.Equal(("kept.txt", file, 3L), (info.name, info.path, info.length));

            new ReceiveFileManager(_device.Id).DeleteInfos();
            Assert.Empty(new ReceiveFileManager(_device.Id).SelectInfos());
        }

        [Fact]
        public void A_stopped_helper_refuses_the_file_routes()
        {
            // Once the helper is stopped, the file routes answer 503 even for a paired device.
            FileTransferHelper.Instance.Stop();

            Assert.Equal(HttpStatusCode.ServiceUnavailable, Send(HttpMethod.Get, "/file/list", _device.Id).StatusCode);
        }
    }
}
