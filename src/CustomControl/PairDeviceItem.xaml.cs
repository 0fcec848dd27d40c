/*
 * Code-behind for one entry in a list of previously paired devices, read from a HistoryDeviceInfo
 * data context. When the entry is loaded, it swaps the icon to the iPhone drawing if the device
 * Type is "1". Its click handlers read a value from the sender's Tag. Two of them open a folder
 * for that value under the receive data directory, creating the folder first when it is missing,
 * and the delete handler passes the value to SettingManager.OnPairDeviceListDeleted. Each click
 * handler logs any exception instead of letting it reach the UI.
 */
using GarroTra.Core.Data;
using GarroTra.Resources;
using GarroTra.Utilities;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    /// <summary>
    ///     interaction logic for UserControl
    /// </summary>
    public partial class PairDeviceItem : UserControl
    {
        private readonly Log _log = new Log("PairDeviceItem");

        public PairDeviceItem()
        {
            InitializeComponent();
            Loaded += PairDeviceItem_Loaded;
        }

        private void PairDeviceItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Precondition: DataContext must be a HistoryDeviceInfo by the time Loaded fires,
            // otherwise hisInfo is null and reading Type throws. A null Type compares unequal to
            // "1", so the default icon stays.
            var hisInfo = this.DataContext as HistoryDeviceInfo;
            if (string.Compare(hisInfo.Type, "1",true) == 0)
            {
                iconBtn.Icon = ResourceHelper.LoadResource("Drawing-Iphone") as Brush;
            }
        }

        private void hyperLinkApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This throws if the sender is not a DrawingIconButton or its Tag is null, and the
                // catch below logs it.
                var strGUIDValue = (sender as DrawingIconButton).Tag.ToString();
                var fullPath = FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, strGUIDValue);
                if (!string.IsNullOrEmpty(fullPath))
                {
                    // The folder is created first when it is missing, so Process.Start gets an
                    // existing directory path in both branches.
                    if (Directory.Exists(fullPath))
                    {
                        System.Diagnostics.Process.Start(fullPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(fullPath);
                        System.Diagnostics.Process.Start(fullPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E($"hyperLinkApp_Click Exception: {ex}");
            }
        }

        private void DeleteCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                var strDeviceGUIDValue = (sender as MenuItem).Tag.ToString();
                if (!string.IsNullOrEmpty(strDeviceGUIDValue))
                {
                    // With no subscriber, the null-conditional invoke does nothing; removing the
                    // entry is left to whoever handles the event.
                    SettingManager.OnPairDeviceListDeleted?.Invoke(strDeviceGUIDValue);
                }
            }
            catch (Exception ex)
            {
                _log.E($"DeleteCommand Exception: {ex}");
            }
        }

        /// <summary>
        /// Opens this device's receive folder under AppDataReceive, named by the device name in
        /// the menu item's Tag. Any failure is logged and swallowed so the menu click cannot crash
        /// the UI.
        /// </summary>
        private void OpenCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                var deviceName = (sender as MenuItem).Tag.ToString();
                var fullPath = FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, deviceName);
                if (!string.IsNullOrEmpty(fullPath))
                {
                    if (Directory.Exists(fullPath))
                    {
                        System.Diagnostics.Process.Start(fullPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(fullPath);
                        System.Diagnostics.Process.Start(fullPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E($"OpenCommand Exception: {ex}");
            }
        }
    }
}
