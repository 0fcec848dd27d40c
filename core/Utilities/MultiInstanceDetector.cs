using System.Diagnostics;

namespace GarroTra.Utilities.Helpers
{
    /// <summary>Which instance of the program this is: 1 for the first one running.</summary>
    public class MultiInstanceDetector
    {
        public static MultiInstanceDetector Instance { get; } = new MultiInstanceDetector();

        public int Index { get; }

        private MultiInstanceDetector()
        {
            Index = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
        }
    }
}
