using System.IO;
using System.Reflection;

namespace GarroTra.Utilities
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Writes every embedded resource whose name starts with the prefix into the folder, named
        /// by the rest of its resource name, e.g. "GarroTra.Resources.Embedded.inapp.zip" → "inapp.zip".
        /// </summary>
        public static void ReleaseFiles(Assembly assembly, string folder, string prefix)
        {
            Directory.CreateDirectory(folder);
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (!name.StartsWith(prefix))
                {
                    continue;
                }
                using (var source = assembly.GetManifestResourceStream(name))
                using (var target = File.Create(Path.Combine(folder, name.Substring(prefix.Length))))
                {
                    source.CopyTo(target);
                }
            }
        }
    }
}
