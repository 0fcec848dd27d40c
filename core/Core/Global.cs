/*
 * Creates the Config, Log, Temp and Receive folders under the data root; CreateDirectory leaves
 * existing folders alone, so Init can run again.
 */
using System.IO;

namespace GarroTra.Core
{
    public static class Global
    {
        /// <summary>Creates the data folders the program writes to.</summary>
        public static void Init()
        {
            foreach (var folder in new[] { ConstantValues.AppDataConfig, ConstantValues.AppDataLog, ConstantValues.AppDataTemp, ConstantValues.AppDataReceive })
            {
                Directory.CreateDirectory(folder);
            }
        }
    }
}
