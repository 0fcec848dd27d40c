using System;
using System.IO;
using System.Reflection;
using GarroTra.Core.Model;

namespace GarroTra.Core
{
    /// <summary>
    /// This PC as a client: its type, version and a unique id made once and kept in the config
    /// folder, so it stays the same across starts.
    /// </summary>
    public class ConfigManager
    {
        private static readonly Lazy<ConfigManager> _instance =
            new Lazy<ConfigManager>(() => new ConfigManager(Path.Combine(ConstantValues.AppDataConfig, "unique_id")));

        public static ConfigManager Instance => _instance.Value;

        public ClientInfo SelfClientInfo { get; }

        public ConfigManager(string idFile)
        {
            SelfClientInfo = new ClientInfo
            {
                type = ClientType.PC,
                version = (Assembly.GetEntryAssembly() ?? typeof(ConfigManager).Assembly).GetName().Version.ToString(),
                is_paid = false,
                unique_id = LoadOrCreateId(idFile)
            };
        }

        private static string LoadOrCreateId(string idFile)
        {
            if (File.Exists(idFile))
            {
                var id = File.ReadAllText(idFile).Trim();
                if (Guid.TryParse(id, out _))
                {
                    return id;
                }
            }
            var newId = Guid.NewGuid().ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(idFile));
            File.WriteAllText(idFile, newId);
            return newId;
        }
    }
}
