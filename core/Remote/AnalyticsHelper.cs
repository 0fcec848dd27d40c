/*
 * Sends usage analytics as fire-and-forget JSON posts. StartAnalyticsTrack stores the tracking id,
 * client id and language in static fields that every later hit copies into its envelope, so hits
 * sent before that call carry nulls. The TrackEvent overloads and TrackPageView each build a small
 * anonymous object tagged by t, and Send wraps it and posts it through ServerAPI's shared
 * HttpClient without waiting for the answer.
 */
using System.Net.Http;
using System.Text;
using GarroTra.Utilities;

namespace GarroTra.Core.Remote
{
    /// <summary>
    /// Usage hits (events and page views) posted as JSON to the vendor's /analytics. A hit is sent
    /// in the background and never blocks or throws; one that fails is dropped.
    /// </summary>
    public static class AnalyticsHelper
    {
        private static readonly Log _log = new Log(nameof(AnalyticsHelper));
        private static string _trackId;
        private static string _clientId;
        private static string _language;

        public static class Screens
        {
            public const string Home = "Home";
            public const string About = "About";
            public const string CloseDialog = "CloseDialog";
            public const string FromPCModePage = "FromPCModePage";
            public const string LicenseWindow = "LicenseWindow";
            public const string MainSetupPage = "MainSetupPage";
            public const string MirrorPopup = "MirrorPopup";
            public const string NoUSBDevicePage = "NoUSBDevicePage";
            public const string PairDeviceDialog = "PairDeviceDialog";
            public const string PCToTVMirroring = "PCToTVMirroring";
            public const string PCToTVConnectingPage = "PCToTVConnecting";
            public const string PCToTVFailToConnect = "PCToTVFailToConnect";
            public const string PCToTVNoDevice = "PCToTVNoDevice";
            public const string PCToTVReadyForMirror = "PCToTVReadyForMirror";
            public const string PCToTVSearchTV = "PCToTVSearchTV";
            public const string Toast = "Toast";
            public const string UpdateWindow = "UpdateWindow";
        }

        public static class Categories
        {
            public const string MainSetupPage = "MainSetupPage";
        }

        public static void StartAnalyticsTrack(string trackId, string clientId, string language)
        {
            _trackId = trackId;
            _clientId = clientId;
            _language = language;
        }

        public static void TrackEvent(string category, string action, string label, string value)
        {
            Send(new { t = "event", category, action, label, value });
        }

        public static void TrackEvent(string category, string action, bool value)
        {
            // The flag becomes the label text "True" or "False" and the value is fixed at "0";
            // TrackEvent(cat, "AutoStart", true) sends label "True".
            TrackEvent(category, action, value.ToString(), "0");
        }

        public static void TrackSimpleEvent(string category, string action)
        {
            // An event with no detail: an empty label and value "0".
            TrackEvent(category, action, string.Empty, "0");
        }

        public static void TrackPageView(string screen)
        {
            Send(new { t = "pageview", page = screen });
        }

        private static void Send(object hit)
        {
            try
            {
                // The hit is nested under hit beside the three stored values, e.g. a page view of
                // Home goes out as the hit {t: "pageview", page: "Home"} inside the envelope.
                var body = JsonHelper.Serialize(new { tid = _trackId, cid = _clientId, lang = _language, hit });
                // The post is not awaited; the continuation runs when it finishes. A faulted post,
                // such as a network error or the client's timeout, is only logged at debug level;
                // a completed one has its response disposed without its status code being checked.
                ServerAPI.Http.PostAsync(ServerAPI.Instance.GetUrl("/analytics"), new StringContent(body, Encoding.UTF8, "application/json"))
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            _log.D($"hit not sent: {t.Exception.GetBaseException().Message}");
                        }
                        else
                        {
                            t.Result.Dispose();
                        }
                    });
            }
            catch (System.Exception ex)
            {
                // Catches failures raised before the post is under way, such as during
                // serialization or while building the URL.
                _log.D($"hit not sent: {ex.Message}");
            }
        }
    }
}
