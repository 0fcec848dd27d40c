using System;
using System.Threading.Tasks;
using GarroTra.Core.Model;

namespace GarroTra.Service
{
    public enum UpdateStatus
    {
        None,
        Idle,
        Downloading,
        Ready,
        Cancelled,
        Failed
    }

    public static class UpdateService
    {
        /// <summary>The version document from the update server; null on a network error.</summary>
        public static Task<NewVersionInfo> CheckForUpdateAsync() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
    }

    /// <summary>Downloads a newer version's installer and hands it to the updater.</summary>
    public static class Bootstraper
    {
        public static event Action<double> UpdateProgressChanged;
        public static event Action<UpdateStatus> UpdateStatusChanged;

        public static UpdateStatus UpdateStatus { get; private set; }
        public static NewVersionInfo LatestVersion { get; private set; }

        public static bool TrySetNewVersion(NewVersionInfo info) => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public static Task<bool> DownloadFileAsync() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public static bool PrepareForInstall() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public static void CancelUpdate() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public static bool TryRunUpdater() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
        public static Task RunAsAutoUpdateAsync() => throw new NotImplementedException("Update, feedback and user data: the maker's servers replaced by a stand-in");
    }
}
