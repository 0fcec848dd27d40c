using System.Net;
using GarroTra.Core.Data;
using GarroTra.Utilities;
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>What the pairing routes share: the asking device from its headers, and the answer.</summary>
    public static class PairingHelper
    {
        /// <summary>
        /// The device from the Device-Id, Name (URL-encoded UTF-8, decoded here) and Type headers;
        /// null when Device-Id is missing.
        /// </summary>
        public static HistoryDeviceInfo ReadDevice(HttpRequest request)
        {
            var id = request.GetHeader("Device-Id");
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return new HistoryDeviceInfo
            {
                Id = id,
                Name = WebUtility.UrlDecode(request.GetHeader("Name") ?? string.Empty),
                Type = request.GetHeader("Type") ?? string.Empty
            };
        }

        /// <summary>{"result":{"pair_result":1|0,"Device-Name":"&lt;PC name&gt;","Device-Id":"&lt;machine id&gt;"}}</summary>
        public static HttpResponse Answer(bool accepted)
        {
            return HttpResponse.Json(JsonHelper.Serialize(new
            {
                result = new System.Collections.Generic.Dictionary<string, object>
                {
                    ["pair_result"] = accepted ? 1 : 0,
                    ["Device-Name"] = ConstantValues.MachineName,
                    ["Device-Id"] = ConfigManager.Instance.SelfClientInfo.unique_id
                }
            }));
        }
    }
}
