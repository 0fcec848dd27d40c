/*
 * Covers pairing and discovery of this PC over loopback. HTTP requests from a PhoneSim Phone go to
 * a server from ServerManager.StartHttpServer on a free port. The tests check the pair routes of
 * _1001TvsPairRouteHandler and QRCodeScanControlRouteHandler, an SSDP responder whose LOCATION
 * leads to the description served by _1001TVsUPNPServer, and the PNG and events of QRCodeService.
 * Both handlers hand state to their tests through static events and static PairDevice and
 * PairDeviceSuccess members, so each test subscribes in a try and unsubscribes in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GarroTra.Core.LocalServer;
using GarroTra.Service;
using Newtonsoft.Json.Linq;
using PhoneSim;
using QRCoder;
using SimpleHttpServer;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>
    /// The "Statics" collection keeps these tests from running in parallel with the other classes
    /// in it, because they share static handler state and singletons.
    /// </summary>
    [Collection("Statics")]
    public class PairingTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, read back through _server.Port.
        /// </summary>
        private readonly HttpServer _server = ServerManager.StartHttpServer(IPAddress.Loopback, 0);
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public void Dispose()
        {
            _server.Stop();
            _http.Dispose();
        }

        /// <summary>
        /// The name mixes non-ASCII characters, a space and '&amp;', and the pair test expects it
        /// to reach PairDevice.Name unchanged.
        /// </summary>
        private Phone NewPhone() => new Phone("127.0.0.1", _server.Port) { DeviceId = "pair-" + Guid.NewGuid().ToString("N"), Name = "测试 Phone&1" };

        /// <summary>
        /// Fails unless the answer is 200 OK, then returns the "result" object of its JSON body.
        /// </summary>
        private async Task<JToken> PairResult(HttpRequestMessage request)
        {
            var response = await _http.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync())["result"];
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        [InlineData(null, 0)]
        public async Task A_pair_request_raises_the_popup_once_and_answers_what_it_decided(bool? accept, int expected)
        {
            var phone = NewPhone();
            var seen = new List<(string, string)>();
            // The popup records the device the handler holds when it raises the event and sets the
            // decision; accept.Value is read only when accept has a value, because only then is it
            // subscribed.
            Action<string> popup = requestId =>
            {
                seen.Add((_1001TvsPairRouteHandler.PairDevice.Id, _1001TvsPairRouteHandler.PairDevice.Name));
                _1001TvsPairRouteHandler.PairDeviceSuccess = accept.Value;
            };
            // A success left from an earlier request must not answer a request nobody decided.
            _1001TvsPairRouteHandler.PairDeviceSuccess = true;
            // With no subscriber nobody decides, so the stale true set above must still produce
            // pair_result 0.
            if (accept.HasValue)
            {
                _1001TvsPairRouteHandler.PairDevicePopup += popup;
            }
            try
            {
                var result = await PairResult(phone.Request(HttpMethod.Get, "/pair"));

                Assert.Equal(expected, (int)result["pair_result"]);
                Assert.Equal(ConstantValues.MachineName, (string)result["Device-Name"]);
            }
            finally
            {
                _1001TvsPairRouteHandler.PairDevicePopup -= popup;
            }
            // The handler clears PairDevice once the request is answered.
            Assert.Null(_1001TvsPairRouteHandler.PairDevice);
            // The popup runs exactly once with the phone's id and name when subscribed, and never
            // otherwise.
            Assert.Equal(accept.HasValue ? new[] { (phone.DeviceId, phone.Name) } : new (string, string)[0], seen);
        }

        [Fact]
        public async Task A_scanned_phone_is_handed_to_the_qr_event_and_accepted()
        {
            var phone = NewPhone();
            int raised = 0;
            Action popup = () => raised++;
            QRCodeScanControlRouteHandler.PairDevicePopup += popup;
            try
            {
                // The QR route accepts without any decision being set and raises its parameterless
                // event.
                var result = await PairResult(phone.Request(HttpMethod.Get, "/qrcode/pair"));

                Assert.Equal(1, (int)result["pair_result"]);
            }
            finally
            {
                QRCodeScanControlRouteHandler.PairDevicePopup -= popup;
            }
            Assert.Equal(1, raised);
            // Unlike the plain pair route, the QR handler keeps PairDevice after answering, with
            // Type "0".
            Assert.Equal((phone.DeviceId, phone.Name, "0"), (QRCodeScanControlRouteHandler.PairDevice.Id, QRCodeScanControlRouteHandler.PairDevice.Name, QRCodeScanControlRouteHandler.PairDevice.Type));
        }

        [Theory]
        [InlineData("/pair")]
        [InlineData("/qrcode/pair")]
        public async Task A_request_without_device_id_gets_400_and_no_popup(string path)
        {
            int raised = 0;
            Action<string> popup = _ => raised++;
            Action qrPopup = () => raised++;
            _1001TvsPairRouteHandler.PairDevicePopup += popup;
            QRCodeScanControlRouteHandler.PairDevicePopup += qrPopup;
            try
            {
                // Built by hand rather than through the phone so only a Name header is sent and
                // Device-Id is missing.
                var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{_server.Port}{path}");
                request.Headers.Add("Name", "x");

                var response = await _http.SendAsync(request);

                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            }
            finally
            {
                _1001TvsPairRouteHandler.PairDevicePopup -= popup;
                QRCodeScanControlRouteHandler.PairDevicePopup -= qrPopup;
            }
            // Neither route's popup may be raised for a request it rejects.
            Assert.Equal(0, raised);
        }

        [Fact]
        public async Task An_m_search_is_answered_with_a_location_that_describes_this_pc()
        {
            // Answers searches for PCSearchTarget on a free port, building LOCATION from the local
            // address it answers from.
            var responder = new SSDPHelper(0, IPAddress.Parse(SSDPHelper.MulticastAddress), SSDPHelper.PCSearchTarget,
                local => $"http://{local}:{_server.Port}/description.xml", () => "uuid-test");
            responder.Start();
            _1001TVsUPNPServer.Instance.Start();
            try
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    var search = SSDPHelper.BuildSearch(SSDPHelper.PCSearchTarget, "127.0.0.1", responder.Port);
                    await udp.SendAsync(search, search.Length, new IPEndPoint(IPAddress.Loopback, responder.Port));
                    var receive = udp.ReceiveAsync();
                    // If the three-second delay wins, the assertion fails instead of awaiting a
                    // reply that never comes.
                    Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(3000)));
                    var location = SSDPHelper.ParseHeaders(Encoding.UTF8.GetString(receive.Result.Buffer))["LOCATION"];

                    var description = await _http.GetStringAsync(location);

                    Assert.Contains($"<friendlyName>{ConstantValues.MachineName}</friendlyName>", description);
                    _1001TVsUPNPServer.Instance.Stop();
                    // After the UPnP server stops, the same location answers 404.
                    Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync(location)).StatusCode);
                }
            }
            finally
            {
                responder.Stop();
                // Runs again on failure paths, where the Stop inside the try was never reached.
                _1001TVsUPNPServer.Instance.Stop();
            }
        }

        [Fact]
        public void The_qr_code_is_a_png_of_the_pair_address_and_invalid_without_an_address()
        {
            string ip = "192.0.2.7";
            // The address comes from a closure, so changing ip between Create calls changes what
            // the service sees.
            var service = new QRCodeService(() => ip);
            var raised = new List<(bool, string, string)>();
            // The ssid argument is dropped; each event is recorded as its valid flag, path and
            // address.
            service.QRCodeChanged += (valid, path, ssid, address) => raised.Add((valid, path, address));

            service.Create();
            var png = File.ReadAllBytes(service.QRCodeSavePath);
            // Saved because the second Create with no address resets QRCodeSavePath to null.
            var firstPath = service.QRCodeSavePath;
            ip = string.Empty;
            service.Create();

            // The PNG must be byte for byte QRCoder's encoding of this pair URL, with the SSID
            // URL-encoded, error correction M and 10 pixels per module.
            var expected = PngByteQRCodeHelper.GetQRCode($"http://192.0.2.7:6001/qrcode/pair?ssid={WebUtility.UrlEncode(service.SSID)}", QRCodeGenerator.ECCLevel.M, 10);
            Assert.Equal(expected, png);
            Assert.False(service.IsValid);
            Assert.Null(service.QRCodeSavePath);
            // One event per Create: valid with the saved path, then invalid with a null path and
            // an empty address.
            Assert.Equal(new[] { (true, firstPath, "192.0.2.7"), (false, null, "") }, raised);
        }
    }
}
