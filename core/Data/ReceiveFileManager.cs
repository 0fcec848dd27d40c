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
        // Plain placeholder icons (32x32 PNG): a page and a folder.
        private const string FileIcon = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAMAAABEpIrGAAAADFBMVEUAAACAgID////wtCh47ILWAAAABHRSTlMA////sy1AiAAAAEFJREFUeNrt0yEOAEAIA0Hg/4/GEWibnDgkq8fQBLOlvKVBVFp0EP4CSkwgBAAWCEgQQDHOVHs0UPDAgQ8g2nrrBEPNA7ZKSPTGAAAAAElFTkSuQmCC";
        private const string FolderIcon = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAMAAABEpIrGAAAADFBMVEUAAACAgID////wtCh47ILWAAAABHRSTlMA////sy1AiAAAABxJREFUeNpjYKAHYEYCdFCADkYVjCoYmgoGHAAAfIMHpUMxwsIAAAAASUVORK5CYII=";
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

        /// <summary>The path of an icon image for the file or folder (written under the temp folder once).</summary>
        public static string GetImage(string path)
        {
            bool isFolder = Directory.Exists(path);
            var icon = Path.Combine(ConstantValues.AppDataTemp, isFolder ? "folder.png" : "file.png");
            lock (_lock)
            {
                if (!File.Exists(icon))
                {
                    FileFolderHelper.CreateParentFolder(icon);
                    File.WriteAllBytes(icon, Convert.FromBase64String(isFolder ? FolderIcon : FileIcon));
                }
            }
            return icon;
        }

        private static string StorePath(string deviceId) =>
            Path.Combine(ConstantValues.AppDataConfig, "receive", string.Join("_", deviceId.Split(Path.GetInvalidFileNameChars())) + ".json");

        private static List<ReceiveFileInfo> Load(string storePath) =>
            File.Exists(storePath) ? JsonHelper.Deserialize<List<ReceiveFileInfo>>(File.ReadAllText(storePath)) : new List<ReceiveFileInfo>();
    }
}
