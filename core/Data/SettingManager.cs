using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using GarroTra.Utilities;

namespace GarroTra.Core.Data
{
    /// <summary>
    /// Loads and saves SettingConfiguration as a JSON file under the config folder; a missing or
    /// unreadable file gives the defaults.
    /// </summary>
    public class SettingManager
    {
        private static readonly Log _log = new Log(nameof(SettingManager));
        private static readonly Lazy<SettingManager> _instance =
            new Lazy<SettingManager>(() => new SettingManager(Path.Combine(ConstantValues.AppDataConfig, "setting.json")));
        private readonly object _lock = new object();
        private readonly string _filePath;

        public static SettingManager Instance => _instance.Value;

        /// <summary>Raised after the history list changed and was saved.</summary>
        public static Action OnPairDeviceListUpdated;
        /// <summary>Raised with a device id the user asked to forget.</summary>
        public static Action<string> OnPairDeviceListDeleted;
        /// <summary>Raised after a device's send list changed.</summary>
        public static Action OnDownloadListUpdated;

        public SettingConfiguration Data { get; private set; }

        /// <summary>Files and folders queued per device id for the phone to fetch (kept for this run only).</summary>
        public Dictionary<string, ObservableCollection<FileStructure>> DeviceSendFileList { get; } =
            new Dictionary<string, ObservableCollection<FileStructure>>();

        public SettingManager(string filePath)
        {
            _filePath = filePath;
            Data = Load();
        }

        private SettingConfiguration Load()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    var data = JsonHelper.Deserialize<SettingConfiguration>(File.ReadAllText(_filePath));
                    if (data != null)
                    {
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E($"Load {_filePath}: {ex.Message}");
            }
            return new SettingConfiguration();
        }

        public void Save()
        {
            lock (_lock)
            {
                try
                {
                    FileFolderHelper.CreateParentFolder(_filePath);
                    File.WriteAllText(_filePath, JsonHelper.Serialize(Data, true));
                }
                catch (Exception ex)
                {
                    _log.E($"Save {_filePath}: {ex.Message}");
                }
            }
        }
    }
}
