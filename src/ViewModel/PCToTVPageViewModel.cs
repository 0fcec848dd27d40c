/*
 * Drives the page that mirrors this PC to a TV or another receiver. It keeps a list of receivers
 * found by UPNPSearchHelper, pairs with the chosen one over HTTP, and then starts screen and audio
 * mirroring through MirrorManager. Search, mirror-status and network-change events update Devices
 * on the UI thread and move the page between states through Navigate. Navigate also records the
 * state in mirrorUIStatus, which the handlers read so they do not leave a Connecting or Mirroring
 * screen. The constructor subscribes to those events and starts a background search, and UnInit
 * detaches them again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Remote;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using GarroTra.Resources;
using GarroTra.Utility;
using GarroTra.View;
using GarroTra.View.Dialog;
using GarroTra.View.Dialogs;

namespace GarroTra.ViewModel
{
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web;
    using System.Windows.Media;

    public class PCToTVPageViewModel : ViewModelBase
    {
        private Log _log = new Log("PCToTVPageViewModel");

        public ObservableCollection<TVDevice> Devices { get; private set; } = new ObservableCollection<TVDevice>();
        public Style NormalStyle { get; set; }
        public Style HighStyle { get; set; }
        public Style UltraStyle { get; set; }

        /// <summary>
        /// Index 0 is the unhighlighted look and index 1 the highlighted one. InitView and
        /// SetQuality depend on this order to mark the selected quality button.
        /// </summary>
        Style[] styles = new Style[2]
        {
            ResourceHelper.LoadResource("TransparentStyle") as Style,
            ResourceHelper.LoadResource("LightBlueStyle") as Style,
        };

        // Model data
        private bool _isPlaySound = false;
        /// <summary>
        /// The device passed to the last pairing attempt in Start; Retry starts it again.
        /// </summary>
        private TVDevice _tvDevice;

        private PCToTVPage _page;

        /// <summary>
        /// Set by Start, and read by the device-info properties below; it stays null until a device
        /// is started.
        /// </summary>
        public TargetInfo TargetInfo { get; private set; }

        /// <summary>
        /// Falls back to the host when the receiver sent no name, and returns null while no device
        /// has been started.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (TargetInfo == null || string.IsNullOrEmpty(TargetInfo.DeviceName))
                {
                    return TargetInfo?.Host;
                }
                else
                {
                    return TargetInfo.DeviceName;
                }
            }
        }

        public string MachineName
        {
            get
            {
                return ConstantValues.MachineName;
            }
        }

        /// <summary>
        /// Prefers the Wi-Fi name and falls back to the general network name. It is computed on
        /// every read, so OnNetworkChanged raises NotifyPropertyChanged for it so the binding
        /// rereads it.
        /// </summary>
        public string NetworkName
        {
            get
            {
                var networkName = NetworkUtils.GetWiFiName();
                if (string.IsNullOrEmpty(networkName))
                {
                    networkName = NetworkUtils.GetNetworkName();
                }
                return networkName;
            }
        }

        public string Host
        {
            get
            {
                return IPHelper.GetLocalIPStr();
            }
        }

        public string DeviceHost
        {
            get
            {
                return TargetInfo?.Host;
            }
        }

        /// <summary>
        /// Shows the localized "unknown" string while no device is started or the receiver reported
        /// no SSID.
        /// </summary>
        public string DeviceNetworkName
        {
            get
            {
                if (TargetInfo == null || string.IsNullOrEmpty(TargetInfo.SSID))
                {
                    return ResourceHelper.LoadString("IDS_UNKNOWN");
                }
                else
                {
                    return TargetInfo.SSID;
                }
            }
        }

        /// <summary>
        /// The setter passes the value to the audio service and also raises SoundText, because that
        /// text is derived from this flag.
        /// </summary>
        public bool IsPlaySound
        {
            get
            {
                return _isPlaySound;
            }
            set
            {
                if (_isPlaySound != value)
                {
                    _isPlaySound = value;
                    MirrorManager.Instance.AudioService.IsPlaySound = value;
                    OnPropertyChanged("IsPlaySound");
                    OnPropertyChanged("SoundText");
                }
            }
        }

        public string SoundText
        {
            get
            {
                return IsPlaySound ? ResourceHelper.LoadString("IDS_SOUND_ON") : ResourceHelper.LoadString("IDS_SOUND_OFF");
            }
        }

        /// <summary>
        /// Decides per receiver type whether the sound toggle is offered. Android TV needs a
        /// version strictly above its minimum, while Mac and Apple TV accept a version equal to
        /// theirs. For example, a Mac at exactly its minimum shows the toggle, but an Android TV at
        /// exactly its minimum does not. For a PC receiver, the toggle follows the audio service's
        /// isAudioOn, and any other type hides it.
        /// </summary>
        public bool IsPlaySoundVisible
        {
            get
            {
                if (TargetInfo == null)
                {
                    return false;
                }
                if (TargetInfo.ClientInfo.type == ClientType.AndroidTV &&
                    new Version(TargetInfo.ClientInfo.version) > ConstantValues.AndroidTVVersionForSupportPCSound)
                {
                    return true;
                }
                if (TargetInfo.ClientInfo.type == ClientType.MAC &&
                    new Version(TargetInfo.ClientInfo.version) >= ConstantValues.MacVersionForSupportPCSound)
                {
                    return true;
                }
                if (TargetInfo.ClientInfo.type == ClientType.AppleTV &&
                    new Version(TargetInfo.ClientInfo.version) >= ConstantValues.AppleTVVersionForSupportPCSound)
                {
                    return true;
                }
                if (TargetInfo.ClientInfo.type == ClientType.PC)
                {
                    return MirrorManager.Instance.AudioService.isAudioOn;
                }
                return false;
            }
        }

        /// <summary>
        /// Commands are created before anything can bind to them. InitDevice fills the list from
        /// devices already known, and InitEvent then subscribes for later ones. The search runs on
        /// a pool thread so that construction does not wait for it.
        /// </summary>
        public PCToTVPageViewModel(PCToTVPage pcToTVPage)
        {
            _page = pcToTVPage;
            InitCommand();
            InitDevice();
            InitEvent();
            InitView();
            Task.Run(() => 
            {
                UPNPSearchHelper.Instance.BeginSearch();
            });
        }

        /// <summary>
        /// Starting look: Normal and High are unhighlighted and Ultra is highlighted, until
        /// SetQuality picks another.
        /// </summary>
        internal void InitView()
        {
            this.NormalStyle = styles[0];
            this.HighStyle = styles[0];
            this.UltraStyle = styles[1];
        }

        /// <summary>
        /// Detaches the handlers from the singletons and stops the search. Until this runs, the
        /// singletons' events still reference this instance and keep calling it.
        /// </summary>
        internal void UnInit()
        {
            this.uninit();
        }

        #region UIEvent
        private void InitCommand()
        {
            StartCommand = new RelayCommand<TVDevice>(Start);
            RetryCommand = new RelayCommand(Retry);
            StopCommand = new RelayCommand(Stop);
            RefreshCommand = new RelayCommand<bool>(Refresh);
            BackCommand = new RelayCommand(Back);
            SetQualityCommand = new RelayCommand<MirrorQuality>(SetQuality);
            HelpCommand = new RelayCommand(Help);
        }

        /// <summary>
        /// Maps mirror-service status to a page state. Each status matches at most one branch, and
        /// any other status leaves the page unchanged.
        /// </summary>
        private void Service_OnMirrorStatusChangedEvent(MirrorStatus status, MirrorError error)
        {
            if (status == MirrorStatus.Mirroring)
            {
                Navigate(MirrorUIStatus.Mirroring);
            }
            if (status == MirrorStatus.Connecting)
            {
                Navigate(MirrorUIStatus.Connecting);
            }
            if (status == MirrorStatus.Stopped)
            {
                Navigate(MirrorUIStatus.ReadyForMirror);
            }
            if (status == MirrorStatus.Disconnected)
            {
                Navigate(MirrorUIStatus.FailToConnect);
            }
        }

        #region UICommand

        public RelayCommand RetryCommand { get; private set; }
        public RelayCommand BackCommand { get; private set; }
        public RelayCommand<TVDevice> StartCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }
        public RelayCommand<bool> RefreshCommand { get; private set; }
        public RelayCommand<MirrorQuality> SetQualityCommand { get; private set; }
        public RelayCommand HelpCommand { get; private set; }

        #endregion

        /// <summary>
        /// Does nothing until Start has reached its pairing branch at least once.
        /// </summary>
        private void Retry()
        {
            if (_tvDevice != null)
            {
                Start(_tvDevice);
            }
        }

        private void Back()
        {
            Navigate(MirrorUIStatus.ReadyForMirror);
        }

        /// <summary>
        /// Opens the help URL through the shell, and any failure to launch is ignored.
        /// </summary>
        private void Help()
        {
            try
            {
                System.Diagnostics.Process.Start(ConstantValues.HelpUrl);
            }
            catch { }
        }

        private bool? GetPairResult(TargetInfo info, out string name)
        {
            name = string.Empty;
            try
            {
                if (info.DeviceType == ClientType.Android || info.DeviceType == ClientType.iOS)
                {
                    return true;
                }
                else
                {
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(string.Format("http://{0}:{1}/pair", info.Host, info.Port));
                    req.Method = "GET";
                    req.Headers.Add("Device-Id", UserDataCollection.Instance.MachineGUID);
                    req.Headers.Add("Name", HttpUtility.UrlEncode(ConstantValues.MachineName));
                    req.Headers.Add("Type", "2"); // windows 
                    FileSendResultInfo<_1001TVsPairResult> result;
                    // The response, its stream and the reader are closed on every path, a reply
                    // that fails to read or parse included.
                    using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    using (Stream resStream = res.GetResponseStream())
                    using (StreamReader streamReader = new StreamReader(resStream))
                    {
                        // The reply uses hyphenated keys, which are renamed to the underscore
                        // names of the result type's members before deserializing. Without this,
                        // Device_Name and Device_Id would stay unset.
                        result = JsonHelper.Deserialize<FileSendResultInfo<_1001TVsPairResult>>(
                            streamReader.ReadToEnd().Replace("\"Device-Name\"", "\"Device_Name\"").Replace("\"Device-Id\"", "\"Device_Id\""));
                    }

                    // The receiver's name is captured before the result is judged, so Start can
                    // show it in the refusal dialog. Any positive pair_result counts as accepted.
                    name = result.result.Device_Name;
                    bool pairResult = result.result.pair_result > 0;
                    UserDataCollection.Instance.SendUserData(UserDataType.PairResult, info.DeviceType, pairResult ? "Yes" : "No");
                    return pairResult;
                }
            }
            catch (Exception)
            {

            }

            // Only reached after an exception, so failures are reported as "Other" rather than Yes
            // or No.
            UserDataCollection.Instance.SendUserData(UserDataType.PairResult, info.DeviceType, "Other");

            return null;
        }

        /// <summary>
        /// An entry with a TargetInfo is paired on a background task. The add-manually entry, or a
        /// null device, opens the manual dialog instead. The device built by that dialog has a
        /// TargetInfo, so the recursive call takes the pairing branch.
        /// </summary>
        private void Start(TVDevice device)
        {
            if (device != null && !device.IsAddManually)
            {
                Task.Factory.StartNew(() =>
                {
                    // Clears the stop-by-click mark left by an earlier session on this receiver.
                    device.targetInfo.IsStopByClick = false;
                    _tvDevice = device;
                    TargetInfo = device.targetInfo;
                    // TargetInfo has just changed, so every property derived from it is raised
                    // again.
                    OnPropertyChanged("DeviceName");
                    OnPropertyChanged("DeviceHost");
                    OnPropertyChanged("DeviceNetworkName");
                    OnPropertyChanged("IsPlaySoundVisible");
                    // The page shows Connecting before GetPairResult blocks on the HTTP request.
                    Navigate(MirrorUIStatus.Connecting);
                    string deviceName;

                    var pairResult = GetPairResult(device.targetInfo, out deviceName);
                    // Compares the nullable result explicitly, so null (a failed request) reaches
                    // the final else branch.
                    if (pairResult == true)
                    {
                        MirrorManager.Instance.Service.SetTargetInfo(device.targetInfo);
                        MirrorManager.Instance.Service.StartMirror();
                        MirrorManager.Instance.AudioService.SetTargetInfo(device.targetInfo);
                        MirrorManager.Instance.AudioService.StartAudio();
                        // Replaces the [RequireVersion] and [CurrentVersion] placeholders in the
                        // localized tip.
                        if (_tvDevice.IsNeedUpgrade)
                        {
                            Toast.ShowTips(ResourceHelper.LoadString("IDS_UPGRADE_TIPS")
                                .Replace("[RequireVersion]", ConstantValues.MinTargetTVVersion.ToString())
                                .Replace("[CurrentVersion]", _tvDevice.TargetVersion), Toast.ToastDuration.Long);
                        }
                    }
                    else if (pairResult == false)
                    {
                        // The refusal dialog is a window, so it is created and shown through
                        // Invoke rather than on this pool thread.
                        Invoke(new Action(() =>
                        {
                            PairRefuseDialog refuseWindow = new PairRefuseDialog(deviceName);
                            refuseWindow.Owner = Application.Current.MainWindow;
                            refuseWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            refuseWindow.ShowDialog();
                        }));
                        Navigate(MirrorUIStatus.ReadyForMirror);
                    }
                    else
                    {
                        // The pair request failed (no answer, or a reply that could not be read).
                        Navigate(MirrorUIStatus.FailToConnect);
                    }
                });
            }
            else
            {
                // A cancelled dialog, or a host and port already listed, gives null, and nothing
                // is started.
                TVDevice addedDevice = AddManuallyStart();
                if (addedDevice != null)
                {
                    Start(addedDevice);
                }
            }
        }

        /// <summary>
        /// Tells the receiver the session is ending, stops video and audio, returns the page to the
        /// ready state, and starts a new search.
        /// </summary>
        private void Stop()
        {
            MirrorManager.Instance.Service.SendEndRequest();
            MirrorManager.Instance.AudioService.Clear();
            MirrorManager.Instance.Service.StopMirror(MirrorError.Ok, true);
            MirrorManager.Instance.AudioService.StopAudio();
            Navigate(MirrorUIStatus.ReadyForMirror);
            Task.Run(() =>
            {
                UPNPSearchHelper.Instance.BeginSearch();
            });
        }

        /// <summary>
        /// Rebuilds Devices from the search cache. Manually added entries are lost by the Clear,
        /// and each insert at index 0 reverses the cache's enumeration order. isFailed only chooses
        /// which analytics event is sent.
        /// </summary>
        private void Refresh(bool isFailed)
        {
            Invoke(new Action(() =>
            {
                Devices.Clear();
                foreach (var o in UPNPSearchHelper.Instance.FoundDevices)
                {
                    Devices.Insert(0, new TVDevice() { targetInfo = o.Value });
                }
                // Counts only entries that have a TargetInfo.
                if (Devices.Any(x => !x.IsAddManually))
                {
                    Navigate(MirrorUIStatus.ReadyForMirror);
                }
                else
                {
                    Navigate(MirrorUIStatus.Searching);
                }
            }));

            Task.Run(() =>
            {
                UPNPSearchHelper.Instance.BeginSearch();
            });

            if (isFailed)
            {
                AnalyticsHelper.TrackSimpleEvent("PCToTV", "SearchAgain");
            }
            else
            {
                AnalyticsHelper.TrackSimpleEvent("PCToTV", "Refresh");
            }
        }

        /// <summary>
        /// Highlights exactly one button. For example, High sets HighStyle to styles[1] and the
        /// other two to styles[0]. Each style is then raised because the setters do not notify.
        /// </summary>
        private void SetQuality(MirrorQuality quality)
        {
            MirrorManager.Instance.Service.SetMirrorQuality(quality);
            Navigate(MirrorUIStatus.Mirroring);
            NormalStyle = quality == MirrorQuality.Normal ? styles[1] : styles[0];
            HighStyle = quality == MirrorQuality.High ? styles[1] : styles[0];
            UltraStyle = quality == MirrorQuality.Ultra ? styles[1] : styles[0];
            OnPropertyChanged("NormalStyle");
            OnPropertyChanged("HighStyle");
            OnPropertyChanged("UltraStyle");
            AnalyticsHelper.TrackEvent("PCToTV", "ChangeQuality", quality.Value().ToString(), "0");
        }
        #endregion

        #region Init and Event listener

        /// <summary>
        /// Unlike Refresh, this appends in the order GetAvailableDevice returns and leaves the list
        /// as it stands.
        /// </summary>
        private void InitDevice()
        {
            var devices = UPNPSearchHelper.Instance.GetAvailableDevice();
            _log.I(string.Format("initDevice, available count:{0}", devices.Count));
            if (devices.Count > 0)
            {
                foreach (var o in devices)
                {
                    Devices.Add(new TVDevice() { targetInfo = o });
                }
                Navigate(MirrorUIStatus.ReadyForMirror);
            }
            else
            {
                Navigate(MirrorUIStatus.Searching);
            }
        }

        /// <summary>
        /// uninit removes these same four handlers, so a handler added here must also be removed
        /// there.
        /// </summary>
        private void InitEvent()
        {
            UPNPSearchHelper.Instance.OnDeviceFoundEvent += OnDeviceFound;
            UPNPSearchHelper.Instance.OnSearchCompletedEvent += Instance_OnSearchCompleted;
            MirrorManager.Instance.Service.OnMirrorStatusChangedEvent += Service_OnMirrorStatusChangedEvent;
            IPHelper.NetworkAddressChanged += OnNetworkChanged;
        }

        /// <summary>
        /// Runs on the UI thread, which owns Devices, so the check does not run while the list is
        /// being changed.
        /// </summary>
        private void Instance_OnSearchCompleted()
        {
            Invoke(new Action(() =>
            {
                // The NoDevice screen never replaces Connecting or Mirroring, but the analytics
                // event is sent either way.
                if (!Devices.Any(x => !x.IsAddManually))
                {
                    if (this.mirrorUIStatus != MirrorUIStatus.Connecting && this.mirrorUIStatus != MirrorUIStatus.Mirroring)
                    {
                        Navigate(MirrorUIStatus.NoDevice);
                    }
                    AnalyticsHelper.TrackSimpleEvent("PCToTV", "NoDeviceFound");
                }
            }));
        }

        /// <summary>
        /// Stops the search only after the found and completed handlers are removed.
        /// </summary>
        private void uninit()
        {
            UPNPSearchHelper.Instance.OnDeviceFoundEvent -= OnDeviceFound;
            UPNPSearchHelper.Instance.OnSearchCompletedEvent -= Instance_OnSearchCompleted;
            MirrorManager.Instance.Service.OnMirrorStatusChangedEvent -= Service_OnMirrorStatusChangedEvent;
            IPHelper.NetworkAddressChanged -= OnNetworkChanged;
            UPNPSearchHelper.Instance.Stop();
        }

        /// <summary>
        /// Puts the new receiver at the top of the list. The page switches to the ready state only
        /// when no connection is in progress or running.
        /// </summary>
        public void OnDeviceFound(string host, TargetInfo deviceInfo)
        {
            Invoke(new Action(() =>
            {
                if (mirrorUIStatus != MirrorUIStatus.Connecting && mirrorUIStatus != MirrorUIStatus.Mirroring)
                {
                    Navigate(MirrorUIStatus.ReadyForMirror);
                }
                Devices.Insert(0, new TVDevice() { targetInfo = deviceInfo });
            }));
        }

        /// <summary>
        /// Acts only when a network becomes available while idle. It clears the cached results so
        /// Refresh starts from an empty list, stops mirroring and audio, and rereads NetworkName.
        /// Losing the network changes nothing here.
        /// </summary>
        public void OnNetworkChanged(string ipStr, bool isAvailable)
        {
            if (isAvailable && mirrorUIStatus != MirrorUIStatus.Connecting && mirrorUIStatus != MirrorUIStatus.Mirroring)
            {
                UPNPSearchHelper.Instance.FoundDevices.Clear();
                Refresh(false);
                MirrorManager.Instance.Service.StopMirror(MirrorError.Ok, false);
                MirrorManager.Instance.AudioService.StopAudio();
                OnPropertyChanged("NetworkName");
            }
        }
        #endregion

        /// <summary>
        /// Shows the manual-add dialog modally. On OK it copies host, port and type into a new
        /// TargetInfo marked IsAddManually. A host and port pair already in Devices returns null
        /// and sends no analytics event. A cancelled or closed dialog is tracked as false.
        /// </summary>
        private TVDevice AddManuallyStart()
        {
            ManualAddWindow manualAddWindow = new ManualAddWindow();
            manualAddWindow.Owner = Application.Current.MainWindow;
            manualAddWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            manualAddWindow.ShowDialog();
            if (manualAddWindow.DialogResult.HasValue)
            {
                if (manualAddWindow.DialogResult.Value)
                {
                    var newDevice = new TVDevice()
                    {
                        targetInfo = new TargetInfo()
                        {
                            Host = manualAddWindow.DeviceInfo.targetInfo.Host,
                            Port = manualAddWindow.DeviceInfo.targetInfo.Port,
                            DeviceType = manualAddWindow.DeviceInfo.targetInfo.DeviceType,
                            IsAddManually = true
                        }
                    };

                    // check if already exist
                    var device = Devices.FirstOrDefault(o => (o.targetInfo.Host == newDevice.targetInfo.Host
                        && o.targetInfo.Port == newDevice.targetInfo.Port));
                    if (device != null)
                    {
                        return null;
                    }

                    Devices.Insert(0, newDevice);
                    Navigate(MirrorUIStatus.ReadyForMirror);
                    AnalyticsHelper.TrackEvent("PCToTV", "AddDeviceManually", true);
                    return newDevice;
                }
            }
            AnalyticsHelper.TrackEvent("PCToTV", "AddDeviceManually", false);
            return null;
        }

        /// <summary>
        /// The state is stored at once on the calling thread, so handlers see it before the page
        /// itself changes through Invoke.
        /// </summary>
        private void Navigate(MirrorUIStatus mirrorUIStatus)
        {
            this.mirrorUIStatus = mirrorUIStatus;
            Invoke(new Action(() =>
            {
                 _page.Navigate(mirrorUIStatus);
            }));
        }

        /// <summary>
        /// The page state last requested through Navigate. The event handlers compare against it
        /// before changing the page.
        /// </summary>
        private MirrorUIStatus mirrorUIStatus;
    }

    /// <summary>
    /// One entry in Devices. IsAddManually is true only when targetInfo is null, and such an entry
    /// stands for the add-manually button.
    /// </summary>
    public class TVDevice:ViewModelBase
    {

        public TargetInfo targetInfo;

        /// <summary>
        /// Uses the receiver's name, then the generic "TV" string when it has none. It shows the
        /// add-manually label when there is no TargetInfo.
        /// </summary>
        public string Description
        {
            get
            {
                if (targetInfo != null)
                {
                    return string.IsNullOrEmpty(targetInfo.DeviceName) ? (ResourceHelper.LoadString("IDS_TV") ?? "") : (targetInfo.DeviceName ?? "");

                }
                else
                    return ResourceHelper.LoadString("IDS_BUTTON_ADD_MANUALLY");
            }
        }

        /// <summary>
        /// Returns the host wrapped in parentheses, for example "(host)", or an empty string for
        /// the add-manually entry.
        /// </summary>
        public string IpAddress
        {
            get
            {
                if (targetInfo != null)
                {
                    return "("+targetInfo.Host + ")";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsAddManually
        {
            get
            {
                return targetInfo == null;
            }
        }

        /// <summary>
        /// True only when SelfVersion parses and is below MinTargetTVVersion. A null or unparsable
        /// version is caught and counts as up to date.
        /// </summary>
        public bool IsNeedUpgrade
        {
            get
            {
                if (targetInfo == null)
                {
                    return false;
                }
                try
                {
                    if(new Version(targetInfo.SelfVersion) < ConstantValues.MinTargetTVVersion)
                    {
                        return true;
                    }
                }
                catch 
                { 
                }
                return false;
            }
        }

        /// <summary>
        /// The receiver's raw version string, used in the upgrade tip in Start.
        /// </summary>
        public string TargetVersion
        {
            get
            {
                if(targetInfo == null)
                {
                    return string.Empty;
                }
                return targetInfo.SelfVersion;
            }
        }

        /// <summary>
        /// Picks the PC and Mac drawings for those types, and the TV drawing for every other type.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                switch (targetInfo.DeviceType)
                {
                    case ClientType.PC:
                        {
                            return ResourceHelper.LoadResource("Drawing-PC") as ImageSource;
                        }
                    case ClientType.MAC:
                        {
                            return ResourceHelper.LoadResource("Drawing-Mac") as ImageSource;
                        }
                    default:
                        {
                            return ResourceHelper.LoadResource("Drawing-TV") as ImageSource;
                        }
                }
            }
        }
    }
}
