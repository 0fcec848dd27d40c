using System.Collections.ObjectModel;

namespace GarroTra.Core.Data
{
    /// <summary>A mirror window's remembered place, size and pin.</summary>
    public class WindowConfiguration
    {
        public bool IsMirrorTopMost { get; set; }
        public double LastWindowsLeft { get; set; }
        public double LastWindowsTop { get; set; }
        public double LastVerticalWindowCustomHeight { get; set; }
        public double LastVerticalWindowCustomWidth { get; set; }
        public double LastHorizonalWindowCustomHeight { get; set; }
        public double LastHorizonalWindowCustomWidth { get; set; }
    }

    /// <summary>Everything the program keeps between starts (SettingManager saves it as JSON).</summary>
    public class SettingConfiguration : WindowConfiguration
    {
        public bool IsAgreeLicense { get; set; }
        public bool IsSendUserdata0923 { get; set; }
        /// <summary>0 follows the system language.</summary>
        public int SelectedLanguageLCID { get; set; }
        /// <summary>24 or 60.</summary>
        public int SelectedFrameRate { get; set; } = 24;
        public bool AutoStart { get; set; }
        public bool AutoUpdate { get; set; } = true;
        public bool IsAutoRestoreCustomSize { get; set; }
        /// <summary>Base address of the update, feedback, user-data and analytics servers.</summary>
        public string ServerBaseUrl { get; set; } = ConstantValues.DefaultServerBaseUrl;
        public ObservableCollection<HistoryDeviceInfo> HistoryDeviceList { get; set; } = new ObservableCollection<HistoryDeviceInfo>();
    }

    /// <summary>A paired phone (or a TV or PC that asked to pair), from its pairing headers.</summary>
    public class HistoryDeviceInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>"0" Android phone, "1" iPhone, "2" Windows PC, "3" TV.</summary>
        public string Type { get; set; }
    }

    /// <summary>A file or folder queued for a phone to fetch.</summary>
    public class FileStructure
    {
        public string name { get; set; }
        public string path { get; set; }
        public string length { get; set; }
        public string last_modified { get; set; }
        /// <summary>0 for what was queued; deeper for the contents of a queued folder.</summary>
        public int depth { get; set; }
        public string file_size { get; set; }
        public bool is_folder { get; set; }
        public string ImagePath { get; set; }
    }

    public class Language
    {
        public int LCID { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The culture name of its dictionary, e.g. "en" or "zh_CN".</summary>
        public string Name { get; set; }
    }

    public class FrameRate
    {
        public string DisplayName { get; set; }
        public int ID { get; set; }
    }

    public enum MirrorPageTypes
    {
        GuideSetup,
        USBSetup
    }
}
