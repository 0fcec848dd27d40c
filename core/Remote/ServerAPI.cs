using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GarroTra.Core.Data;
using GarroTra.Utilities;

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

        /// <summary>
        /// Posts the feedback to /feedback as multipart (fields content and contact, each picture as
        /// a file part "picture", the log zip, if any, as "log") and returns the case id the server
        /// gives; throws when it fails.
        /// </summary>
        public async Task<string> SendUserFeedbackAsync(string content, IEnumerable<string> pictures, string contact, string logZip)
        {
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent(content ?? string.Empty), "content");
                form.Add(new StringContent(contact ?? string.Empty), "contact");
                foreach (var picture in pictures)
                {
                    form.Add(new ByteArrayContent(File.ReadAllBytes(picture)), "picture", Path.GetFileName(picture));
                }
                if (!string.IsNullOrEmpty(logZip))
                {
                    form.Add(new ByteArrayContent(File.ReadAllBytes(logZip)), "log", Path.GetFileName(logZip));
                }
                using (var response = await Http.PostAsync(GetUrl("/feedback"), form).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonHelper.Deserialize<Dictionary<string, string>>(json)["case_id"];
                }
            }
        }
    }
}
