/*
 * Code-behind for a download list item whose menu entries open or delete a file, each reading the
 * file path from the clicked MenuItem's Tag.
 */
using GarroTra.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GarroTra.CustomControl
{
    /// <summary>
    /// DownloadFileItem.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadFileItem : UserControl
    {

        private Log _log = new Log("DownloadFileItem");
        public DownloadFileItem()
        {
            InitializeComponent();
        }
        private void DeleteCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = (sender as MenuItem)?.Tag.ToString();
                // A path that is empty or no longer exists is ignored, and any exception,
                // including one from a MenuItem with no Tag, is logged rather than rethrown.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                _log.E($"DeleteCommand Exception: {ex}");
            }

        }

        private void OpenCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same guard and logging as DeleteCommand, with the path handed to Process.Start
                // instead of deleted.
                var path = (sender as MenuItem)?.Tag.ToString();
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                _log.E($"OpenCommand Exception: {ex}");
            }
        }
    }
}
