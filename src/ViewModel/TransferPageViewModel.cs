/*
 * Drives a file-transfer page. It switches among a device list, a per-device choice page, a
 * receive view and a send view, and keeps a Wi-Fi QR code and SSID in sync with QRCodeService.
 * Opening a device sets CurrentDeviceInfo and fileManager, and the receive list, send list,
 * refresh and delete commands all read both. The send list lives in
 * SettingManager.Instance.DeviceSendFileList, keyed by device id, and is browsed one folder level
 * at a time through CurrentDepth and FolderName. Static events from SettingManager,
 * ReceiveFileManager and QRCodeService push updates in, so unInit must be called once the page is
 * finished with.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WinForm = System.Windows.Forms;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;
using GarroTra.Resources;
using GarroTra.Service;
using GarroTra.Utilities;
using GarroTra.Utility;
using GarroTra.View.Dialog;
using static GarroTra.Core.Data.ReceiveFileManager;
using Path = System.IO.Path;

namespace GarroTra.ViewModel
{
    public class TransferPageViewModel : ViewModelBase
    {
        private Log _log = new Log("TransferPageViewModel");

        private bool _isHaveGateway = true;
        private ObservableCollection<HistoryDeviceInfo> _pairDeviceList = new ObservableCollection<HistoryDeviceInfo>();

        /// <summary>
        /// Stays null until exeOpenDevice runs, so updateTransferFile and exeDelete reach it
        /// through null-conditional calls.
        /// </summary>
        private ReceiveFileManager fileManager;

        private ObservableCollection<ReceiveFileInfo> _receiveFileList = new ObservableCollection<ReceiveFileInfo>();

        private ObservableCollection<FileStructure> _downloadFileList = new ObservableCollection<FileStructure>();

        private bool _isShowDevicePage = true;

        //设备的相关信息
        HistoryDeviceInfo CurrentDeviceInfo;

        /// <summary>
        /// Folder nesting level of the send-list view. Zero is the top level, where entries of
        /// depth 0 are shown. Opening a folder adds one and exeGoback takes one away.
        /// </summary>
        public int CurrentDepth = 0;
        private string _folderName;
        private bool _isShowChoicePage;
        private bool _isShowReceivePage;
        private bool _isShowSendPage;
        private string _ssid;
        private string _qrCode;
        private bool _isQRCodeValid;
        private bool _isWifiValid;

        public TransferPageViewModel()
        {
            // Subscriptions come first, so an update raised while the commands and list are set up
            // still reaches this instance.
            init();

            #region 赋值commands
            ReceiveCommand = new RelayCommand(execReceive);
            SendCommand = new RelayCommand(execSend);
            OpenDeviceFolderCommand = new RelayCommand<string>(o => exeOpenDevice(o));
            OpenTransferFileCommand = new RelayCommand<string>(o => exeOpenTransferFile(o));
            GobackCommand = new RelayCommand(exeGoback);
            OpenFolderCommand = new RelayCommand(exeOpenFolder);
            RefreshCommand = new RelayCommand(exeRefresh);
            DeleteCommand = new RelayCommand(exeDelete);
            SelectFileCommand = new RelayCommand(exeSelect);
            ClearDownloadListCommand = new RelayCommand(exeClearDownloadList);
            #endregion
            // This takes the settings collection itself, not a copy, so the page shows later
            // changes to it.
            PairDeviceList = SettingManager.Instance.Data.HistoryDeviceList;
        }

        public void init()
        {
            SettingManager.OnPairDeviceListUpdated += updateDeviceList;
            SettingManager.OnDownloadListUpdated += updateDownloadList;
            OnReceiveFileInfoListUpdated += updateTransferFile;
            // Starts QR code creation in the background, so the constructor returns before the
            // SSID or QR code is known.
            initWiFi();
        }

        public void initWiFi()
        {
            // The handler is attached before Create starts, so a change raised during creation is
            // not missed.
            QRCodeService.Instance.QRCodeChanged += Instance_QRCodeChanged;
            // Create runs on a thread-pool task. The four properties below are assigned from that
            // task directly, not through Invoke.
            Task.Factory.StartNew(() =>
            {
                QRCodeService.Instance.Create();
                IsWifiValid = QRCodeService.Instance.IsValid;
                QRCode = QRCodeService.Instance.QRCodeSavePath;
                SSID = QRCodeService.Instance.SSID;
            });
        }

        /// <summary>
        /// The validity flags are set on whatever thread raises the event. Only the image path and
        /// SSID, which the view binds to text and images, are marshalled through Invoke.
        /// </summary>
        private void Instance_QRCodeChanged(bool isValid, string cachePath, string ssid, string ip)
        {
            IsWifiValid = isValid;
            IsQRCodeValid = isValid;
            this.Invoke(() =>
            {
                QRCode = cachePath;
                SSID = ssid;
            });
        }

        /// <summary>
        /// Detaches the static events attached in init. Without this, the static SettingManager
        /// events and QRCodeService keep this view model alive.
        /// </summary>
        public void unInit()
        {
            QRCodeService.Instance.QRCodeChanged -= Instance_QRCodeChanged;
            SettingManager.OnPairDeviceListUpdated -= updateDeviceList;
            SettingManager.OnDownloadListUpdated -= updateDownloadList;
            OnReceiveFileInfoListUpdated -= updateTransferFile;
        }


        public ObservableCollection<HistoryDeviceInfo> PairDeviceList
        {
            get => _pairDeviceList;
            // Notifications fire even when the same collection is assigned again. That lets
            // updateDeviceList, which reassigns the one settings collection, still refresh
            // IsShowDeviceEmptyPage.
            set
            {
                if (_pairDeviceList != value)
                {
                    _pairDeviceList = value;
                }
                OnPropertyChanged(nameof(IsShowDeviceEmptyPage));
                OnPropertyChanged(nameof(PairDeviceList));
            }
        }
        public ObservableCollection<ReceiveFileInfo> ReceiveFileList
        {
            get => _receiveFileList;
            set
            {
                if (_receiveFileList != value)
                {
                    _receiveFileList = value;
                    OnPropertyChanged(nameof(ReceiveFileList));
                    OnPropertyChanged(nameof(IsDeviceFileEmpty));
                }
            }
        }
        public ObservableCollection<FileStructure> DownloadFileList
        {
            get => _downloadFileList;
            set
            {
                if (_downloadFileList != value)
                {
                    _downloadFileList = value;
                    OnPropertyChanged(nameof(IsDownloadFileEmpty));
                    OnPropertyChanged(nameof(DownloadFileList));
                }
            }

        }

        /// <summary>
        /// 是否要显示设备为空的界面
        /// </summary>
        public bool IsShowDeviceEmptyPage => PairDeviceList.Count == 0;
        public string DeviceName => CurrentDeviceInfo?.Name;

        /// <summary>
        /// Drops are allowed only at the top level of the send list, that is, while no folder is
        /// open.
        /// </summary>
        public bool IsAllowDrop
        {
            get
            {
                return StringHelper.IsNullOrEmpty(FolderName);
            }
        }
        public string FolderName
        {
            get => _folderName;
            set
            {
                if (_folderName != value)
                {
                    _folderName = value;
                    OnPropertyChanged(nameof(FolderName));
                    OnPropertyChanged(nameof(IsAllowDrop));
                }
            }
        }

        /// <summary>
        /// The four page flags are kept mutually exclusive. Setting one to true clears the other
        /// three, and setting one to false turns no other page on. The field is assigned before the
        /// cascade, so the nested setter calls see a settled value and stop there.
        /// </summary>
        public bool IsShowDevicePage
        {
            get => _isShowDevicePage;
            set
            {
                if (_isShowDevicePage != value)
                {
                    _isShowDevicePage = value;
                    if (value)
                    {
                        IsShowChoicePage = false;
                        IsShowReceivePage = false;
                        IsShowSendPage = false;
                    }
                    OnPropertyChanged(nameof(IsShowDevicePage));
                }
            }
        }

        public bool IsShowChoicePage
        {
            get => _isShowChoicePage;
            set
            {
                if (_isShowChoicePage != value)
                {
                    _isShowChoicePage = value;
                    if (value)
                    {
                        IsShowDevicePage = false;
                        IsShowReceivePage = false;
                        IsShowSendPage = false;
                    }
                    OnPropertyChanged(nameof(IsShowChoicePage));
                    // DeviceName is raised here because the choice page is the one that shows the
                    // name of the device just opened.
                    OnPropertyChanged(nameof(DeviceName));
                }
            }
        }

        public bool IsDeviceFileEmpty => ReceiveFileList?.Count == 0;

        /// <summary>
        /// Reads as empty only at the top level. Inside a folder the empty state stays hidden even
        /// when the folder shows no entries.
        /// </summary>
        public bool IsDownloadFileEmpty =>( DownloadFileList == null || DownloadFileList.Count == 0) && StringHelper.IsNullOrEmpty(FolderName);

        public bool IsShowReceivePage
        {
            get => _isShowReceivePage;
            set
            {
                if (_isShowReceivePage != value)
                {
                    _isShowReceivePage = value;
                    if (value)
                    {
                        IsShowDevicePage = false;
                        IsShowChoicePage = false;
                        IsShowSendPage = false;
                    }
                    OnPropertyChanged(nameof(IsShowReceivePage));
                }
            }
        }
        public bool IsShowSendPage
        {
            get => _isShowSendPage;
            set
            {
                if (_isShowSendPage != value)
                {
                    _isShowSendPage = value;
                    if (value)
                    {
                        IsShowDevicePage = false;
                        IsShowChoicePage = false;
                        IsShowReceivePage = false;
                    }
                    OnPropertyChanged(nameof(IsShowSendPage));
                }
            }
        }

        public bool ShowNoWifiTips => string.IsNullOrWhiteSpace(SSID);

        public string SSID
        {
            get => _ssid;
            // The callback raises ShowNoWifiTips, so a blank or whitespace SSID shows the no-Wi-Fi
            // tip.
            set => SetProperty(ref _ssid, value, _ => OnPropertyChanged(nameof(ShowNoWifiTips)));
        }
        public string QRCode
        {
            get => _qrCode;
            set => SetProperty(ref _qrCode, value);
        }

        public bool IsQRCodeValid
        {
            get => _isQRCodeValid;
            set => SetProperty(ref _isQRCodeValid, value);
        }

        public bool IsWifiValid
        {
            get => _isWifiValid;
            set => SetProperty(ref _isWifiValid, value);
        }
        #region Command Properties

        public RelayCommand ReceiveCommand { get; set; }
        public RelayCommand SendCommand { get; set; }
        public RelayCommand<string> OpenDeviceFolderCommand { get; set; }
        public RelayCommand<string> OpenTransferFileCommand { get; set; }
        public RelayCommand GobackCommand { get; set; }
        public RelayCommand OpenFolderCommand { get; set; }
        public RelayCommand RefreshCommand { get; set; }
        public RelayCommand DeleteCommand { get; set; }
        public RelayCommand SelectFileCommand { get; set; }
        public RelayCommand ClearDownloadListCommand { get; set; }
        #endregion

        #region Command Implement
        private void execReceive()
        {
            try
            {
                AnalyticsHelper.TrackSimpleEvent("FileTransfer", "Receive");
                IsShowReceivePage = true;
                // Reloads from the current fileManager, so the receive view shows fresh timestamps
                // each time it opens.
                updateTransferFile();
            }
            catch (Exception ex)
            {
                _log.E($"Fail to execute Receive:{ex}");
            }
        }

        private void execSend()
        {
            try
            {
                AnalyticsHelper.TrackSimpleEvent("FileTransfer", "Send");
                IsShowSendPage = true;
            }
            catch (Exception ex)
            {
                _log.E($"Fail to execute Send:{ex}");
            }
        }

        private void exeOpenDevice(string deviceId)
        {
            try
            {
                // Looks the device up in the saved history by id. With no match CurrentDeviceInfo
                // is null, DeviceName is null, and the send list is keyed by a null id.
                CurrentDeviceInfo = SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == deviceId);

                #region 获取接收文件的信息

                // Each opened device gets its own manager, and later refresh and delete calls
                // reuse it until another device is opened.
                fileManager = new ReceiveFileManager(deviceId);
                var tempReceiveFileList = fileManager.SelectInfos();
                foreach (var item in tempReceiveFileList)
                {
                    item.update_time = GetUpdateTimeString(item.UpdateDateTime);
                }
                ReceiveFileList = tempReceiveFileList;
                #endregion

                #region 获取要下载的文件信息

                // Filters by the current CurrentDepth and FolderName, which this method leaves as
                // they were.
                DownloadFileList = SelectDownloadFiles();
                #endregion

                IsShowChoicePage = true;

                AnalyticsHelper.TrackEvent("FileTransfer", "OpenPhoneFolder", CurrentDeviceInfo?.Name, "0");
            }
            catch (Exception ex)
            {
                _log.E($"exeOpenDevice ex: {ex}");
            }
        }

        /// <summary>
        /// Builds a relative label for a receive time. For example, with the clock at 15:00,
        /// 14:59:30 gives the few-seconds text and 09:12 the same day gives the today text plus
        /// "09:12". 23:00 the day before gives the full date, because it falls before today's
        /// midnight even though it is under 24 hours old. A time in the future has a negative span
        /// and so also gives the few-seconds text.
        /// </summary>
        public string GetUpdateTimeString(DateTime oldTime)
        {
            string result;
            TimeSpan timeSpan = DateTime.Now - oldTime;
            // Midnight at the start of today. A time is labelled as today only if it comes after
            // this point.
            DateTime pointTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if (timeSpan.TotalSeconds < 60)
            {
                result = ResourceHelper.LoadString("IDS_A_FEW_SECONDS_AGO");
            }
            else if (timeSpan.TotalSeconds < 24 * 3600 && oldTime > pointTime)
            {
                result = ResourceHelper.LoadString("IDS_TODAY") + " " + oldTime.ToString("HH:mm");
            }
            else
            {
                result = oldTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            return result;
        }
        //检查文件是否被占用
        public bool IsFileOpened(string file)
        {
            bool res = false;
            try
            {
                FileStream myFile = File.OpenRead(file);
                myFile.Close();
            }
            catch (Exception)
            {
                res = true;
            }
            return res;
        }
        /// <summary>
        /// A path that names a file is opened with its associated program. A path that names a
        /// folder moves the send-list view one level down into it. A path that is neither does
        /// nothing.
        /// </summary>
        private void exeOpenTransferFile(string savePath)
        {
            try
            {
                if (File.Exists(savePath))
                {
                    var extension = new FileInfo(savePath).Extension;
                    AnalyticsHelper.TrackEvent("FileTransfer", "OpenTransferFile", extension, "0");

                    Process.Start(savePath);
                }
                else if (Directory.Exists(savePath))
                {
                    //链接 打开文件夹
                    FolderName = savePath;
                    CurrentDepth += 1;
                    updateDownloadList();
                }
            }
            catch (Exception ex)
            {
                _log.E($"exeOpenDevice ex: {ex}");
            }
        }

        private void exeGoback()
        {
            try
            {
                // At the top level there is no parent to return to, so going back does nothing.
                if (CurrentDepth > 0)
                {
                    CurrentDepth -= 1;
                    string[] segments = FolderName.Split('\\');
                    // Finds the last backslash from the length of the last segment. For example,
                    // "C:\Recv\A\B" (11 characters) has a last segment of length 1, giving index 9
                    // and "C:\Recv\A". A path with no backslash gives index -1, clamped to 0,
                    // which yields an empty string.
                    int lastSlashIndex = FolderName.Length - segments[segments.Length - 1].Length - 1;
                    FolderName = FolderName.Substring(0, lastSlashIndex > 0 ? lastSlashIndex : 0);
                    updateDownloadList();
                    if (CurrentDepth == 0)
                    {
                        // The list is reloaded from the trimmed folder before the name is blanked,
                        // and the top-level filter looks at depth alone, so clearing it here only
                        // resets the drop and empty-state flags.
                        FolderName = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E($"exeGoBack ex: {ex}");
            }
        }

        private void exeDelete()
        {
            try
            {
                // Nothing is deleted unless the user confirms in the modal dialog.
                var dialog = new DeleteDialog() { Owner = App.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                if (dialog.ShowDialog() == true)
                {
                    AnalyticsHelper.TrackSimpleEvent("FileTransfer", "ClearReceiveFiles");

                    // Removes the stored receive records first, then the device's receive folder
                    // on disk, then the items shown. After that, navigation resets to the top
                    // level and the list is reloaded.
                    fileManager?.DeleteInfos();
                    string path = FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, CurrentDeviceInfo?.Name);
                    DeleteFiles(path);
                    // Clear changes the collection without replacing it, so the setter raises
                    // nothing and IsDeviceFileEmpty has to be raised by hand.
                    ReceiveFileList.Clear();
                    OnPropertyChanged(nameof(IsDeviceFileEmpty));
                    CurrentDepth = 0;
                    FolderName = string.Empty;
                    updateTransferFile();
                }

            }
            catch (Exception ex)
            {
                _log.E($"exeDelete ex: {ex}");
            }
        }

        /// <summary>
        /// Files picked in the dialog become top-level entries (depth 0). They are added to the
        /// current device's send list, with renaming where names collide, and the list shown is
        /// rebuilt.
        /// </summary>
        private void exeSelect()
        {
            try
            {
                WinForm.OpenFileDialog ofd = new WinForm.OpenFileDialog();
                ofd.Filter = ResourceHelper.LoadString("IDS_ALL_FILES") + "|*.*";
                ofd.Multiselect = true;
                if (ofd.ShowDialog() == WinForm.DialogResult.OK)
                {
                    List<FileStructure> tempFiles = new List<FileStructure>();
                    foreach (var item in ofd.FileNames)
                    {
                        FileInfo fileInfo = new FileInfo(item);
                        FileStructure file = new FileStructure()
                        {
                            name = fileInfo.Name,
                            path = fileInfo.FullName,
                            length = fileInfo.Length.ToString(),
                            last_modified = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                            depth = 0,
                            file_size = CountSize(fileInfo.Length),
                            ImagePath = ReceiveFileManager.GetImage(fileInfo.FullName)
                        };
                        tempFiles.Add(file);
                        var extension = fileInfo.Extension;
                        AnalyticsHelper.TrackEvent("FileTransfer", "SelectFile", extension, "0");

                    }
                    DownloadFileList = SelectDownloadFiles(tempFiles);
                }
            }
            catch (Exception ex)
            {
                _log.E($"exeSelete ex: {ex}");
            }
        }
        private void exeClearDownloadList()
        {
            try
            {
                var dialog = new DeleteDialog() { Owner = App.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                if (dialog.ShowDialog() == true)
                {
                    AnalyticsHelper.TrackSimpleEvent("FileTransfer", "ClearSendFiles");
                    // Removing the device's key leaves SelectDownloadFiles with nothing to find,
                    // so the reload below shows an empty list.
                    SettingManager.Instance.DeviceSendFileList.Remove(CurrentDeviceInfo?.Id);
                    CurrentDepth = 0;
                    FolderName = string.Empty;
                    updateDownloadList();
                }
            }
            catch (Exception ex)
            {
                _log.E($"exeSelete ex: {ex}");
            }
        }


        /// <summary>
        /// With Files given, each one is first merged into the current device's stored send list,
        /// which is created on first use. The stored list is then filtered for the current view.
        /// Any exception yields an empty collection and leaves the stored list as far as it got.
        /// </summary>
        public ObservableCollection<FileStructure> SelectDownloadFiles(List<FileStructure> Files = null)
        {
            ObservableCollection<FileStructure> result = new ObservableCollection<FileStructure>();
            ObservableCollection<FileStructure> tempFiles = new ObservableCollection<FileStructure>();
            try
            {
                if (Files != null)
                {
                    foreach (var file in Files)
                    {
                        //不存在存储列表 则新建列表
                        if (!SettingManager.Instance.DeviceSendFileList.ContainsKey(CurrentDeviceInfo?.Id))
                        {
                            ObservableCollection<FileStructure> sendList = new ObservableCollection<FileStructure> { file };
                            SettingManager.Instance.DeviceSendFileList.Add(CurrentDeviceInfo?.Id, sendList);
                        }
                        else
                        {
                            //根据key值添加文件到集合中，并更新集合
                            foreach (var deviceSendList in SettingManager.Instance.DeviceSendFileList)
                            {
                                if (deviceSendList.Key == CurrentDeviceInfo?.Id)
                                {
                                    //集合中没有该路径的文件，或文件位于顶层时，添加文件到集合中
                                    if (deviceSendList.Value.ToList().Find(o => o.path == file.path) == null || file.depth == 0)
                                    {
                                        int i = 1;
                                        string tempName = file.name;
                                        // Only depth-0 names are checked for clashes. Each pass
                                        // rebuilds the name from the original, so "a.txt" becomes
                                        // "a(1).txt", then "a(2).txt", until no top-level entry
                                        // uses it.
                                        while (deviceSendList.Value.ToList().Find(o => o.name == tempName && o.depth == 0) != null)
                                        {
                                            // SplitFileName splits at the last dot only, so
                                            // "x.tar.gz" gives ("x.tar", "gz") and the suffix
                                            // becomes "x.tar(1).gz". A name with no dot gets "(n)"
                                            // appended with no extension.
                                            var nameParts = SplitFileName(file.name);
                                            string leftName = nameParts.left;
                                            string rightName = nameParts.right;
                                            tempName = leftName + string.Format("({0})", i++) + (rightName.IsNullOrEmpty() ? "" : "." + rightName);
                                        }
                                        // The incoming object itself is renamed before it is
                                        // stored, so the caller's FileStructure carries the new
                                        // name too.
                                        file.name = tempName;
                                        deviceSendList.Value.Add(file);
                                    }
                                }
                            }
                        }
                    }
                }
                // The stored collection is returned as the source. The filtered result is a new
                // collection, so the view never holds the stored list itself.
                SettingManager.Instance.DeviceSendFileList.TryGetValue(CurrentDeviceInfo?.Id, out result);
                if (result != null && result.Count > 0)
                {
                    //内层遍历，按照路径读取文件列表

                    if (CurrentDepth == 0)
                    {
                        foreach (var item in result)
                        {
                            if (item.depth == CurrentDepth)
                            {
                                // Inserting at index 0 reverses the stored order, so the most
                                // recently added entries show first.
                                tempFiles.Insert(0, item);
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in result)
                        {

                            if (item.depth != 0 && !FolderName.IsNullOrEmpty())
                            {
                                // A nested entry is shown when its parent directory is exactly the
                                // open folder. For example, FolderName "C:\A" matches "C:\A\b.txt"
                                // but not "C:\A\sub\c.txt".
                                if (FolderName == GetParentPath(item.path))
                                {
                                    tempFiles.Insert(0, item);
                                }
                            }
                        }
                    }
                }
                return tempFiles;
            }
            catch (Exception ex)
            {
                return new ObservableCollection<FileStructure>();
            }
        }
        private void exeOpenFolder()
        {
            try
            {
                AnalyticsHelper.TrackSimpleEvent("FileTransfer", "OpenReceiveFolder");
                // The receive folder is derived from the device name the same way exeDelete
                // derives it, so both point at one location.
                string path = FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, CurrentDeviceInfo?.Name);
                if (!string.IsNullOrEmpty(path))
                {
                    if (Directory.Exists(path))
                    {
                        Process.Start(path);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E($"exeOpenFolder ex: {ex}");
            }
        }
        private void exeRefresh()
        {
            try
            {
                AnalyticsHelper.TrackSimpleEvent("FileTransfer", "Refresh");

                updateTransferFile();
            }
            catch (Exception ex)
            {
                _log.E($"exeRefresh ex: {ex}");
            }
        }
        #endregion Command Implement

        /// <summary>
        /// Raised from SettingManager, possibly off the UI thread, so the assignment is marshalled
        /// through Invoke.
        /// </summary>
        public void updateDeviceList()
        {
            this.Invoke(() =>
            {
                PairDeviceList = SettingManager.Instance.Data.HistoryDeviceList;
            });
        }

        /// <summary>
        /// Rebuilds the send list for the current depth and folder. The filtering runs inside the
        /// Invoke callback, and the collection is assigned there.
        /// </summary>
        public void updateDownloadList()
        {
            this.Invoke(() =>
            {
                DownloadFileList = SelectDownloadFiles();
            });
        }

        public void updateTransferFile()
        {
            // With no device opened, ReceiveFileList becomes null, and IsDeviceFileEmpty then reads
            // false.
            var tempReceiveFileList = fileManager?.SelectInfos();
            // The timestamp labels are computed before the Invoke callback, so only the assignment
            // runs through it.
            if (tempReceiveFileList != null && tempReceiveFileList.Count > 0)
            {
                foreach (var item in tempReceiveFileList)
                {
                    item.update_time = GetUpdateTimeString(item.UpdateDateTime);
                }
            }
            this.Invoke(() =>
            {
                ReceiveFileList = tempReceiveFileList;
            });
        }
        /// <summary>
        /// Deletes bottom-up: files first, then each subfolder through a recursive call, then the
        /// folder itself. Directory.Delete without the recursive flag needs an empty folder. A
        /// failure inside a subfolder is logged in that call, and the parent's own Delete then
        /// fails on the leftover content and is logged too.
        /// </summary>
        public void DeleteFiles(string path)
        {
            // A missing folder is not an error; the method just returns.
            if (!Directory.Exists(path))
            {
                return;
            }

            DirectoryInfo directory = new DirectoryInfo(path);
            FileInfo[] files = directory.GetFiles();
            try
            {
                //删文件
                foreach (FileInfo file in files)
                {
                    File.Delete(file.FullName);
                }
                //删文件里面文件夹
                if (directory.GetDirectories().Length != 0)
                {
                    foreach (DirectoryInfo item in directory.GetDirectories())
                    {
                        DeleteFiles(directory.ToString() + "\\" + item.ToString());
                    }
                }
                //删文件夹
                Directory.Delete(path);
            }
            catch (Exception ex)
            {
                _log.E($"DeleteFiles ex: {ex}");
            }
        }
        /// <summary>
        /// Flattens a folder tree into list. Files get the given depth, and each folder's own entry
        /// is added after its contents with depth - 1. With the default depth 1, a root's files get
        /// 1, a subfolder's files get 2, the subfolder entry gets 1 and the root entry gets 0,
        /// which matches the depth-0 top level that SelectDownloadFiles shows.
        /// </summary>
        public void GetFiles(string path, List<FileStructure> list, int depth = 1)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            DirectoryInfo directory = new DirectoryInfo(path);
            FileInfo[] files = directory.GetFiles();
            try
            {
                //获取文件列表
                foreach (FileInfo file in files)
                {
                    // Stops adding files once 100 non-folder entries are in the whole list, across
                    // all recursion levels. A folder that stops early still gets its own entry
                    // below, so the files already queued can be browsed.
                    if (list.FindAll(o => !o.is_folder).Count >= 100)
                    {
                        break;
                    }
                    else
                    {
                        FileStructure fileStructure = new FileStructure()
                        {
                            name = file.Name,
                            path = file.FullName,
                            length = file.Length.ToString(),
                            last_modified = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                            depth = depth,
                            file_size = CountSize(file.Length),
                            ImagePath = ReceiveFileManager.GetImage(file.FullName)
                        };
                        list.Add(fileStructure);
                    }
                }
                // Subfolders are walked after this folder's files, so the 100-file limit favours
                // files nearer the root.
                if (directory.GetDirectories().Length != 0)
                {
                    foreach (DirectoryInfo item in directory.GetDirectories())
                    {
                        // The path is rebuilt from this folder's string form plus a backslash and
                        // the subfolder name.
                        GetFiles(directory.ToString() + "\\" + item.ToString(), list, depth + 1);
                    }
                }

                FileStructure folderEntry = new FileStructure()
                {
                    name = directory.Name,
                    path = directory.FullName,
                    is_folder = true,
                    last_modified = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                    depth = depth - 1,
                    ImagePath = ReceiveFileManager.GetImage(directory.FullName),
                };
                list.Add(folderEntry);
            }
            catch (Exception ex)
            {
                _log.E($"GetFiles ex: {ex}");
            }
        }

        /// <summary>
        /// Returns the text before the last backslash, for example "C:\A" from "C:\A\b.txt". It
        /// returns an empty string for null or empty input, for a path with no backslash, and for a
        /// path whose only backslash is at index 0.
        /// </summary>
        public static string GetParentPath(string fullPath)
        {
            try
            {
                if (string.IsNullOrEmpty(fullPath))
                {
                    return string.Empty;
                }
                var index = fullPath.LastIndexOf('\\');
                if (index > 0)
                {
                    return fullPath.Substring(0, index);
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Splits off the text after the last dot. The left part is everything before that dot, so
        /// ".bashrc" gives ("", "bashrc") and "a." gives ("a", "").
        /// </summary>
        private (string left, string right) SplitFileName(string fileName)
        {
            string[] values = fileName.Split('.');
            string end = string.Empty;
            if (values.Length > 1)
            {
                end = values[values.Length - 1];
            }
            else
            {
                return (fileName, end);
            }

            return (fileName.Substring(0, fileName.Length - end.Length - 1), end);
        }
        /// <summary>
        /// 将文件容量换算成对应的数量单位并在小数点后取两位小数
        /// </summary>
        /// <param name="Size">传入字节大小</param>
        /// <returns></returns>
        public string CountSize(long Size)
        {
            string m_strSize = "";

            if (Size < 1024.00)

                m_strSize = Size.ToString() + " Byte";

            else if (Size >= 1024.00 && Size < 1048576)

                m_strSize = Math.Round(Size / 1024.00, 2).ToString() + " KB";

            else if (Size >= 1048576 && Size < 1073741824)

                m_strSize = Math.Round(Size / 1024.00 / 1024.00, 2).ToString() + " MB";

            else if (Size >= 1073741824)

                m_strSize = Math.Round(Size / 1024.00 / 1024.00 / 1024.00, 2).ToString() + " GB";

            return m_strSize;
        }
    }
}
