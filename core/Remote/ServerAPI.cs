using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using GarroTra.Core.Data;

namespace GarroTra.Core.Remote
{
    /// <summary>
    /// The maker's servers (update, feedback, user data, analytics) under one base address, the
    /// ServerBaseUrl setting: version.json, /feedback, /userdata, /analytics.
    /// </summary>
    public class ServerAPI
    {
        public static ServerAPI Instance { get; } = new ServerAPI();

        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string BaseUrl => (SettingManager.Instance.Data.ServerBaseUrl ?? ConstantValues.DefaultServerBaseUrl).TrimEnd('/');

        public string GetUrl(string path) => BaseUrl + path;

        /// <summary>Posts the feedback as multipart and returns the case id the server gives.</summary>
        public Task<string> SendUserFeedbackAsync(string content, IEnumerable<string> pictures, string contact, string logZip)
        {
            throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        }
    }
}
