/*
 * Code-behind of the transfer page. It owns one TransferPageViewModel and calls its unInit when
 * the page unloads. Back steps the view model's page flags back one level. A file drop becomes
 * FileStructure entries that the view model merges into its send list. Going home runs through the
 * static ShowHomePageAction, which does nothing while unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GarroTra.Core.Data;
using GarroTra.ViewModel;

namespace GarroTra.View.SingleMirror
{
    /// <summary>File transfer: paired phones, what they sent, and what is queued for them.</summary>
    public partial class TransferPage : Page
    {
        /// <summary>
        /// Static, so every TransferPage shares it; while it is null, Back on the device page does
        /// nothing.
        /// </summary>
        public static Action ShowHomePageAction;
        private readonly TransferPageViewModel _viewModel;

        public TransferPage()
        {
            InitializeComponent();
            DataContext = _viewModel = new TransferPageViewModel();
            Unloaded += (s, e) => _viewModel.unInit();
        }

        /// <summary>One step back: out of a browsed folder, to the choice, to the devices, then home.</summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Order matters: the device page is checked first. The send page with IsAllowDrop
            // false counts as browsing a folder, so GobackCommand goes up a level there.
            if (_viewModel.IsShowDevicePage)
            {
                ShowHomePageAction?.Invoke();
            }
            else if (_viewModel.IsShowChoicePage)
            {
                _viewModel.IsShowDevicePage = true;
            }
            else if (_viewModel.IsShowSendPage && !_viewModel.IsAllowDrop)
            {
                _viewModel.GobackCommand.Execute(null);
            }
            else
            {
                // Every other state, including the send page with drops allowed, returns to the
                // choice page.
                _viewModel.IsShowChoicePage = true;
            }
        }

        /// <summary>Queues dropped files as Select does, and dropped folders with their files (GetFiles).</summary>
        private void SendList_Drop(object sender, DragEventArgs e)
        {
            // Drops that carry no file list, such as plain text, are ignored.
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] paths))
            {
                return;
            }
            var files = new List<FileStructure>();
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    // The view model adds the folder's files to the same batch.
                    _viewModel.GetFiles(path, files);
                    continue;
                }
                var info = new FileInfo(path);
                // The timestamp is the time of the drop, not the file's last write.
                // FileInfo.Length throws if the path vanished after the drop.
                files.Add(new FileStructure
                {
                    name = info.Name,
                    path = info.FullName,
                    length = info.Length.ToString(),
                    last_modified = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                    file_size = _viewModel.CountSize(info.Length),
                    ImagePath = ReceiveFileManager.GetImage(info.FullName)
                });
            }
            // The whole batch goes to SelectDownloadFiles at once, and its result replaces
            // DownloadFileList.
            _viewModel.DownloadFileList = _viewModel.SelectDownloadFiles(files);
        }
    }
}
