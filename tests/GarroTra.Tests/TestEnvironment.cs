using System;
using System.IO;
using System.Runtime.CompilerServices;
using GarroTra;

namespace GarroTra.Tests
{
    /// <summary>Points every data folder at a fresh temporary folder before any test runs.</summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "garrotra-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            ConstantValues.AppDataRoot = Root;
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder()
        {
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
