using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GarroTra.Utilities;

namespace GarroTra.Core.Data
{
    /// <summary>The files one paired phone sent, kept across restarts (Config/receive/&lt;device id&gt;.json).</summary>
    public class ReceiveFileManager
    {
        private static readonly object _lock = new object();
        private readonly string _storePath;

        /// <summary>Raised after a received file was recorded.</summary>
        public static event Action OnReceiveFileInfoListUpdated;

        public class ReceiveFileInfo
        {
            public string name { get; set; }
            public string path { get; set; }
            public long length { get; set; }
            public string ImagePath { get; set; }
            /// <summary>The time as the page shows it; set by the page.</summary>
            public string update_time { get; set; }
            public DateTime UpdateDateTime { get; set; }
        }

        public ReceiveFileManager(string deviceId)
        {
            _storePath = StorePath(deviceId);
        }

        /// <summary>The device's records, newest first.</summary>
        public ObservableCollection<ReceiveFileInfo> SelectInfos()
        {
            lock (_lock)
            {
                return new ObservableCollection<ReceiveFileInfo>(Load(_storePath).OrderByDescending(o => o.UpdateDateTime));
            }
        }

        /// <summary>Forgets every record of the device (the files stay).</summary>
        public void DeleteInfos()
        {
            lock (_lock)
            {
                File.Delete(_storePath);
            }
        }

        /// <summary>Records a file the device sent, then raises OnReceiveFileInfoListUpdated.</summary>
        public static void AddInfo(string deviceId, string filePath)
        {
            var storePath = StorePath(deviceId);
            lock (_lock)
            {
                var infos = Load(storePath);
                infos.Add(new ReceiveFileInfo
                {
                    name = Path.GetFileName(filePath),
                    path = filePath,
                    length = new FileInfo(filePath).Length,
                    ImagePath = GetImage(filePath),
                    UpdateDateTime = DateTime.Now
                });
                FileFolderHelper.CreateParentFolder(storePath);
                File.WriteAllText(storePath, JsonHelper.Serialize(infos));
            }
            OnReceiveFileInfoListUpdated?.Invoke();
        }

        /// <summary>The icon of a file or folder: an image of the program's resources, as a pack URI.</summary>
        public static string GetImage(string path) =>
            "pack://application:,,,/GarroTra;component/Resources/Images/" + (Directory.Exists(path) ? "folder.png" : "file.png");

        private static string StorePath(string deviceId) =>
            Path.Combine(ConstantValues.AppDataConfig, "receive", string.Join("_", deviceId.Split(Path.GetInvalidFileNameChars())) + ".json");

        private static List<ReceiveFileInfo> Load(string storePath) =>
            File.Exists(storePath) ? JsonHelper.Deserialize<List<ReceiveFileInfo>>(File.ReadAllText(storePath)) : new List<ReceiveFileInfo>();
    }
}
