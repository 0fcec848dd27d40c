using System.Windows;

namespace GarroTra.Resources
{
    /// <summary>Reads the application's merged dictionaries (language strings, styles, drawings).</summary>
    public static class ResourceHelper
    {
        public static string LoadString(string key) => Application.Current?.TryFindResource(key) as string;

        public static object LoadResource(string key) => Application.Current?.TryFindResource(key);
    }
}
