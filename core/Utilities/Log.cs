using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GarroTra.Utilities
{
    [Flags]
    public enum LogOutputTypes
    {
        None = 0,
        Console = 1,
        File = 2,
        Debug = 4
    }

    public enum LogLevels
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3
    }

    /// <summary>
    /// Where and from which level log lines go; set once at start from Properties.Settings.
    /// </summary>
    public static class LogConfigure
    {
        private static readonly object _lock = new object();

        public static string LogFolder { get; private set; }
        public static LogOutputTypes OutputTypes { get; private set; } = LogOutputTypes.Debug;
        public static LogLevels Level { get; private set; } = LogLevels.Debug;

        public static void Init(string folder, LogOutputTypes outputTypes, LogLevels level)
        {
            LogFolder = folder;
            OutputTypes = outputTypes;
            Level = level;
            if (outputTypes.HasFlag(LogOutputTypes.File))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>One file a day, e.g. Log\20261213.log.</summary>
        public static string CurrentLogFile => Path.Combine(LogFolder ?? ".", DateTime.Now.ToString("yyyyMMdd") + ".log");

        internal static void Write(LogLevels level, string name, string message)
        {
            if (level < Level)
            {
                return;
            }
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{name}] {message}";
            if (OutputTypes.HasFlag(LogOutputTypes.Console))
            {
                Console.WriteLine(line);
            }
            if (OutputTypes.HasFlag(LogOutputTypes.Debug))
            {
                Debug.WriteLine(line);
            }
            if (OutputTypes.HasFlag(LogOutputTypes.File) && LogFolder != null)
            {
                try
                {
                    lock (_lock)
                    {
                        File.AppendAllText(CurrentLogFile, line + Environment.NewLine, Encoding.UTF8);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// A named logger; a disabled one writes nothing.
    /// </summary>
    public class Log
    {
        private readonly string _name;
        private readonly bool _enabled;

        public Log(string name, bool enabled = true)
        {
            _name = name;
            _enabled = enabled;
        }

        public void D(string message) => Write(LogLevels.Debug, message);
        public void I(string message) => Write(LogLevels.Info, message);
        public void W(string message) => Write(LogLevels.Warn, message);
        public void E(string message) => Write(LogLevels.Error, message);
        public void E(Exception ex) => Write(LogLevels.Error, ex?.ToString());

        private void Write(LogLevels level, string message)
        {
            if (_enabled)
            {
                LogConfigure.Write(level, _name, message);
            }
        }
    }
}
