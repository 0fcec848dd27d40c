using System;
using System.IO;

namespace GarroTra
{
    /// <summary>
    /// Product names, addresses, version thresholds and the data folders. Every data folder derives
    /// from AppDataRoot, which the GARROTRA_DATA environment variable or a caller can move (tests
    /// point it at a temporary folder).
    /// </summary>
    public static class ConstantValues
    {
        public const string ProductName = "GarroTra";
        public const string ProductLinkName = "GarroTra";
        public const string TrackID = "GT-DESKTOP-1";

        public static string AppDataRoot { get; set; } =
            Environment.GetEnvironmentVariable("GARROTRA_DATA") is string root && root.Length > 0
                ? root
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);

        public static string AppDataConfig => Path.Combine(AppDataRoot, "Config");
        public static string AppDataLog => Path.Combine(AppDataRoot, "Log");
        public static string AppDataTemp => Path.Combine(AppDataRoot, "Temp");
        public static string AppDataReceive => Path.Combine(AppDataRoot, "Receive");
        public static string AppDataUnhandledException => Path.Combine(AppDataRoot, "UnhandledException");

        /// <summary>Set at start from the loaded language, e.g. "en" or "zh_CN".</summary>
        public static string CurrentUILanguage { get; set; } = "en";

        public static string MachineName => Environment.MachineName;

        public const string ShortDownloadUrl = "https://www.vendor.example/garrotra";
        public const string HelpUrl = "https://www.vendor.example/garrotra/faq";
        public const string EllemexMarketUrl = "https://www.vendor.example/market";
        public const string MSLink = "ms-windows-store://pdp/?productid=9GARROTRA";
        /// <summary>The maker's servers; SettingConfiguration.ServerBaseUrl overrides it.</summary>
        public const string DefaultServerBaseUrl = "https://api.vendor.example";

        public static bool IsNotBuildForMicrosoftStore { get; } = true;

        public static readonly Version AndroidTVVersionForSupportPCSound = new Version(1, 2, 0);
        public static readonly Version MacVersionForSupportPCSound = new Version(1, 3, 0);
        public static readonly Version AppleTVVersionForSupportPCSound = new Version(1, 3, 0);
        public static readonly Version MinTargetTVVersion = new Version(1, 1, 0);
    }
}
