using System;
using System.Collections.ObjectModel;

namespace GarroTra.Core.Data
{
    /// <summary>The files one paired phone sent, kept across restarts.</summary>
    public class ReceiveFileManager
    {
        public static event Action OnReceiveFileInfoListUpdated;

        public class ReceiveFileInfo
        {
            public string update_time { get; set; }
            public DateTime UpdateDateTime { get; set; }
        }

        public ReceiveFileManager(string deviceId) => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");

        public ObservableCollection<ReceiveFileInfo> SelectInfos() => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
        public void DeleteInfos() => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
        public static string GetImage(string path) => throw new NotImplementedException("File transfer: receive files from a paired phone, queue files and folders for it to fetch");
    }
}
