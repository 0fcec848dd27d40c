using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GarroTra;
using GarroTra.Core;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace CalraRio.Core.Remote
{
    public enum UserDataType
    {
        AppSatrt,
        AppSatrtup,
        AppStop,
        AppCrash,
        ButtonClickEvent,
        PairResult,
        FailToConnectTV,
        Toolbox
    }

    /// <summary>Usage events posted to the vendor's /userdata; those that fail are kept and sent later.</summary>
    public class UserDataCollection
    {
        private static readonly Log _log = new Log(nameof(UserDataCollection));
        private readonly object _fileLock = new object();

        public static UserDataCollection Instance { get; } = new UserDataCollection();

        /// <summary>This PC's persisted id.</summary>
        public string MachineGUID => ConfigManager.Instance.SelfClientInfo.unique_id;

        /// <summary>Events not delivered yet, one JSON a line.</summary>
        private static string PendingFile => Path.Combine(ConstantValues.AppDataConfig, "userdata.pending.jsonl");

        /// <summary>Posts the event in the background; never blocks or throws.</summary>
        public void SendUserData(UserDataType type, params object[] args) => _ = SendUserDataAsync(type, args);

        /// <summary>Posts {type, args, machine_id, time, version} to /userdata; keeps it in the pending file when that fails.</summary>
        internal async Task SendUserDataAsync(UserDataType type, object[] args)
        {
            try
            {
                var line = JsonHelper.Serialize(new
                {
                    type = type.ToString(),
                    args,
                    machine_id = MachineGUID,
                    time = DateTime.UtcNow.ToString("o"),
                    version = ConfigManager.Instance.SelfClientInfo.version
                });
                if (!await PostAsync(line).ConfigureAwait(false))
                {
                    Keep(new[] { line });
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        /// <summary>Sends the kept events; those delivered are removed, the rest stay (from the first failure on).</summary>
        public void CheckLocalUserData()
        {
            try
            {
                string[] lines;
                lock (_fileLock)
                {
                    if (!File.Exists(PendingFile))
                    {
                        return;
                    }
                    lines = File.ReadAllLines(PendingFile);
                    File.Delete(PendingFile);
                }
                var failed = new List<string>();
                bool up = true;
                foreach (var line in lines)
                {
                    up = up && PostAsync(line).GetAwaiter().GetResult();
                    if (!up)
                    {
                        failed.Add(line);
                    }
                }
                if (failed.Count > 0)
                {
                    Keep(failed);
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        /// <summary>
        /// The older feedback form's send: the same post as the feedback window's; its pictures go as
        /// parts of their own when it sends no log zip (else they are inside the zip), null for none.
        /// </summary>
        public Task<string> SendUserFeedbackAsync(UserFeedback feedback, string logZip, IEnumerable<string> pictures) =>
            ServerAPI.Instance.SendUserFeedbackAsync(feedback.Content, pictures ?? new string[0], feedback.Contact, logZip);

        private static async Task<bool> PostAsync(string json)
        {
            try
            {
                using (var response = await ServerAPI.Http.PostAsync(ServerAPI.Instance.GetUrl("/userdata"), new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                _log.D($"user data not sent: {ex.Message}");
                return false;
            }
        }

        private void Keep(IEnumerable<string> lines)
        {
            lock (_fileLock)
            {
                Directory.CreateDirectory(ConstantValues.AppDataConfig);
                File.AppendAllLines(PendingFile, lines);
            }
        }
    }
}
