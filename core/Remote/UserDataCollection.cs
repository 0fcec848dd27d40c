using System;
using System.Threading.Tasks;
using GarroTra.Core;
using GarroTra.Core.Model;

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
        public static UserDataCollection Instance { get; } = new UserDataCollection();

        /// <summary>This PC's persisted id.</summary>
        public string MachineGUID => ConfigManager.Instance.SelfClientInfo.unique_id;

        public void SendUserData(UserDataType type, params object[] args) => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public void CheckLocalUserData() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public Task<string> SendUserFeedbackAsync(UserFeedback feedback, string logZip) => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
    }
}
