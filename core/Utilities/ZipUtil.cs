using System;
using System.IO;
using System.IO.Compression;

namespace GarroTra.Utilities
{
    public static class ZipUtil
    {
        private static readonly Log _log = new Log(nameof(ZipUtil));

        /// <summary>Zips the folder into zipPath, replacing an older zip; false on any failure.</summary>
        public static bool Compress(string folder, string zipPath)
        {
            try
            {
                FileFolderHelper.CreateParentFolder(zipPath);
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                ZipFile.CreateFromDirectory(folder, zipPath);
                return true;
            }
            catch (Exception ex)
            {
                _log.E(ex);
                return false;
            }
        }
    }
}
