using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Lets the program through Windows Firewall with an inbound allow rule for its executable,
    /// through the firewall policy COM objects (HNetCfg.FwPolicy2, HNetCfg.FWRule).
    /// </summary>
    public static class WindowsFirewallHelper
    {
        private static readonly Log _log = new Log(nameof(WindowsFirewallHelper));

        /// <summary>True when the rule exists or was added; false when it could not be (no rights, no firewall).</summary>
        public static bool AddProfile(string applicationPath)
        {
            try
            {
                var policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                string ruleName = ConstantValues.ProductName + " " + Path.GetFileName(applicationPath);
                try
                {
                    if (policy.Rules.Item(ruleName) != null)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Item throws when no rule has that name.
                }
                var rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                rule.Name = ruleName;
                rule.ApplicationName = applicationPath;
                rule.Protocol = 256; // any
                rule.Direction = 1; // inbound
                rule.Action = 1; // allow
                rule.Profiles = 0x7FFFFFFF; // all
                rule.Enabled = true;
                policy.Rules.Add(rule);
                return true;
            }
            catch (Exception ex)
            {
                _log.E($"AddProfile: {ex.Message}");
                return false;
            }
        }

        [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        private interface INetFwPolicy2
        {
            INetFwRules Rules { get; }
        }

        [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        private interface INetFwRules
        {
            void Add(INetFwRule rule);
            INetFwRule Item(string name);
        }

        [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        private interface INetFwRule
        {
            string Name { get; set; }
            string ApplicationName { get; set; }
            int Protocol { get; set; }
            int Direction { get; set; }
            int Action { get; set; }
            int Profiles { get; set; }
            bool Enabled { get; set; }
        }
    }
}
