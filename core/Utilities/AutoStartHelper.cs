using Microsoft.Win32;

namespace GarroTra.Utilities
{
    /// <summary>Starts the program with the user's session through the user's Run key.</summary>
    public static class AutoStartHelper
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private static readonly Log _log = new Log(nameof(AutoStartHelper));

        public static void SetAutoRun(string name, string path, bool enable)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (enable)
                    {
                        key.SetValue(name, $"\"{path}\"");
                    }
                    else if (key.GetValue(name) != null)
                    {
                        key.DeleteValue(name);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _log.E(ex);
            }
        }
    }
}
