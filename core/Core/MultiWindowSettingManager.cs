using System.Collections.Concurrent;
using GarroTra.Core.Data;
using GarroTra.Core.Model;

namespace GarroTra.Core
{
    /// <summary>What is known of one mirror client: who it is, whether it paid, and its window settings.</summary>
    public class WindowSettingInfo
    {
        /// <summary>The saved window settings (shared with SettingManager, so Save keeps them).</summary>
        public WindowConfiguration Setting { get; set; }
        public ClientInfo TargetClient { get; set; }
        public bool IsTargetClientPaid { get; set; }
    }

    public class MultiWindowSettingManager
    {
        public static MultiWindowSettingManager Instance { get; } = new MultiWindowSettingManager();

        private readonly ConcurrentDictionary<string, WindowSettingInfo> _infos = new ConcurrentDictionary<string, WindowSettingInfo>();

        public WindowSettingInfo GetWindowSettingInfo(string clientId)
        {
            return _infos.GetOrAdd(clientId ?? string.Empty, _ => new WindowSettingInfo { Setting = SettingManager.Instance.Data });
        }

        /// <summary>Records the client from its begin frame; paid only when the client says so.</summary>
        public void SetTargetClient(string clientId, ClientInfo client)
        {
            var info = GetWindowSettingInfo(clientId);
            info.TargetClient = client;
            info.IsTargetClientPaid = client?.is_paid == true;
        }
    }
}
