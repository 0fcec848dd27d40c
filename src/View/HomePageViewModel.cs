/*
 * Drives the home page: it holds the network name, the local address with the HTTP port, the QR
 * code image path and which one of four panels is visible, and raises property changes for the
 * view. The constructor binds the instance to the page's dispatcher, and initWiFi then subscribes
 * to the network, server-list and QR events and starts two worker tasks that fill in the first
 * values. Event handlers reach the bound properties through Invoke, so the assignments land on the
 * page's thread. Only one panel flag at a time can be true, because setting any flag to true
 * clears the other three.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Resources;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using GarroTra.CustomControl;
using GarroTra.Core.Model;
using GarroTra.Resources;
using GarroTra.Service;
using GarroTra.Utilities;
using GarroTra.Utility;
using GarroTra.ViewModel;
using System.Drawing.Imaging;

using NAudio;
using System.Runtime.CompilerServices;
using GarroTra.Core.LocalServer;

namespace GarroTra.View
{
    /// <summary>
    /// Page-level state shared by the home view and the guide, transfer and TV pages that navigate
    /// back to it through their static ShowHomePageAction hooks.
    /// </summary>
    public class HomePageViewModel : ViewModelBase
    {


        /// <summary>
        /// Kept from the constructor; its dispatcher is the one Invoke marshals onto.
        /// </summary>
        private HomePage _homePage;
        private Log _log = new Log("HomePageViewModel");
        private string _ssid;
        private bool _isShowHomePage = true;
        private bool _isShowTransferPage;

        private bool _isShowMirrorfromPhonePage;
        private bool _isShowMirrortoTVPage;
        /// <summary>
        /// File path of the generated QR image, taken from QRCodeService.
        /// </summary>
        private string _qrCode;
        private bool _isWifiValid;

        /// <summary>
        /// Does not call SetDispatcher and leaves the three commands null.
        /// </summary>
        public HomePageViewModel()
        {

        }

        public HomePageViewModel(HomePage homePage)
        {
            // Must come first so that Invoke calls made later by the handlers run on the page's UI
            // thread.
            SetDispatcher(homePage.Dispatcher);

            _homePage = homePage;

            // Each command only switches the visible panel; the exec methods log any exception
            // thrown by the change handlers instead of passing it on.
            ShowMirrorFromPhoneCommand = new RelayCommand(execShowMirrorFromPhone);
            ShowMirrortoTVCommand = new RelayCommand(execShowMirrortoTV);
            ShowTransferPageCommand = new RelayCommand(execShowTransferPage);
        }

        public bool ShowNoWifiTips
        {
            get
            {
                // True for null, empty or blank names, so a network whose name was reduced to
                // nothing by updateNetwork also shows the tip.
                return string.IsNullOrWhiteSpace(SSID);
            }
        }

        public string SSID
        {
            get { return _ssid; }
            set
            {
                // The callback raises ShowNoWifiTips because that flag is computed from SSID and
                // has no field of its own.
                SetProperty(ref _ssid, value, s =>
                {
                    OnPropertyChanged("ShowNoWifiTips");
                });

                // Raised on every assignment, even with the same name, because IPAddress is read
                // fresh from IPHelper and may have changed along with the network.
                OnPropertyChanged("IPAddress");
                OnPropertyChanged("IsShowIPAddress");
            }
        }

        /// <summary>
        /// Needs both a network name and a local address, so an address alone is hidden while no
        /// network name is known.
        /// </summary>
        public bool IsShowIPAddress
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SSID) && !string.IsNullOrWhiteSpace(IPAddress);
            }
        }

        public string IPStr
        {
            get { return ResourceHelper.LoadString("IDS_IP") + ":"; }
        }

        /// <summary>
        /// Computed on each read rather than stored, so the view gets the current address whenever
        /// IPAddress is raised.
        /// </summary>
        public string IPAddress
        {
            get
            {
                var ip = IPHelper.GetLocalIPStr();
                if (!string.IsNullOrWhiteSpace(ip))
                {
                    return ip + ":" + ServerManager.HttpPort;
                }
                else
                {
                    // A null or blank address is returned unchanged, which makes IsShowIPAddress
                    // false.
                    return ip;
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
        /// Read on demand from the application; no notification for it is raised here.
        /// </summary>
        public bool ShowFirewallTips
        {
            get { return !App.Current.IsAllowByFireWall; }
        }

        //home page
        public bool IsShowHomePage
        {
            get { return _isShowHomePage; }
            set
            {
                if (_isShowHomePage != value)
                {
                    _isShowHomePage = value;
                    // Clearing the other flags re-enters their setters only with false, which
                    // takes no branch that sets anything else, so the updates do not loop. Setting
                    // a flag to false does not turn another on, so all four can be false at once.
                    if (value)
                    {
                        IsShowMirrorfromPhonePage = IsShowMirrortoTVPage = IsShowTransferPage = false;
                    }
                    OnPropertyChanged("IsShowHomePage");
                }
            }
        }

        //Transfer files
        public bool IsShowTransferPage
        {
            get { return _isShowTransferPage; }
            set
            {
                if (_isShowTransferPage != value)
                {
                    _isShowTransferPage = value;
                    // For example, with the home panel showing, setting this to true first raises
                    // IsShowHomePage as false and then raises IsShowTransferPage.
                    if (value)
                    {
                        IsShowMirrorfromPhonePage = IsShowMirrortoTVPage = IsShowHomePage = false;
                    }
                    OnPropertyChanged("IsShowTransferPage");
                }
            }
        }

        //mirror from phone
        public bool IsShowMirrorfromPhonePage
        {
            get { return _isShowMirrorfromPhonePage; }
            set
            {
                if (_isShowMirrorfromPhonePage != value)
                {
                    _isShowMirrorfromPhonePage = value;
                    if (value)
                    {
                        IsShowHomePage = IsShowMirrortoTVPage = IsShowTransferPage = false;
                    }
                    OnPropertyChanged("IsShowMirrorfromPhonePage");
                }
            }
        }


        //mirror to tv
        public bool IsShowMirrortoTVPage
        {
            get { return _isShowMirrortoTVPage; }
            set
            {
                if (_isShowMirrortoTVPage != value)
                {
                    _isShowMirrortoTVPage = value;
                    if (value)
                    {
                        IsShowHomePage = IsShowMirrorfromPhonePage = IsShowTransferPage = false;
                    }

                    OnPropertyChanged("IsShowMirrortoTVPage");
                }
            }
        }

        public string QRCode
        {
            get { return _qrCode; }
            set { SetProperty(ref _qrCode, value); }
        }

        /// <summary>
        /// SetProperty stores the value and raises the change.
        /// </summary>
        public bool IsWifiValid
        {
            get { return _isWifiValid; }
            set
            {
                SetProperty(ref _isWifiValid, value);
                if (_isWifiValid != value)
                {
                    _isWifiValid = value;
                    OnPropertyChanged("IsWifiValid");
                }
            }
        }

        /// <summary>
        /// Created only by the constructor that takes the page.
        /// </summary>
        public RelayCommand ShowMirrorFromPhoneCommand { get; set; }
        public RelayCommand ShowMirrortoTVCommand { get; set; }
        public RelayCommand ShowTransferPageCommand { get; set; }

        /// <summary>
        /// Subscribes to the address, server-list and QR events and the pages' static back
        /// actions; unInitWiFi must remove the same handlers or this instance stays attached to
        /// the static events.
        /// </summary>
        public void initWiFi()
        {
            SingleMirror.WiFiModeGuide.ShowHomePageAction += execShowHomePage;
            SingleMirror.TransferPage.ShowHomePageAction += execShowHomePage;
            PCToTVPage.ShowHomePageAction += execShowHomePage;

            // Runs the first network-name lookup off the UI thread; updateNetwork sends the result
            // back through Invoke.
            Task.Run(() =>
            {
                updateNetwork();

            });

            IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;

            // updateNetwork runs again whenever the HTTP server list changes, so the shown address
            // and name follow the server.
            ServerManager.OnHttpServerListUpdated += updateNetwork;

            QRCodeService.Instance.QRCodeChanged += Instance_QRCodeChanged;

            // Builds the QR code on a worker thread and then copies its validity and path; later
            // updates come through QRCodeChanged.
            Task.Factory.StartNew(() =>
            {
                QRCodeService.Instance.Create();
                this.IsWifiValid = QRCodeService.Instance.IsValid;
                this.QRCode = QRCodeService.Instance.QRCodeSavePath;
            });

        }

        /// <summary>
        /// Removes exactly the handlers initWiFi added; calling it twice or before initWiFi only
        /// removes handlers that are absent.
        /// </summary>
        public void unInitWiFi()
        {
            SingleMirror.WiFiModeGuide.ShowHomePageAction -= execShowHomePage;
            SingleMirror.TransferPage.ShowHomePageAction -= execShowHomePage;
            PCToTVPage.ShowHomePageAction -= execShowHomePage;
            IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;
            ServerManager.OnHttpServerListUpdated -= updateNetwork;
            QRCodeService.Instance.QRCodeChanged -= Instance_QRCodeChanged;
        }

        /// <summary>
        /// Called by QRCodeService when it produces a new code; the validity flag, image path and
        /// network name are applied together on the UI thread.
        /// </summary>
        private void Instance_QRCodeChanged(bool isValid, string cachePath, string ssid, string ip)
        {
            Invoke(() =>
            {
                this.IsWifiValid = isValid;
                this.QRCode = cachePath;
                this.SSID = ssid;
            });
        }

        /// <summary>
        /// Reacts to an address change by looking up the network name again; a failure in the
        /// lookup is logged rather than passed back to the event source.
        /// </summary>
        private async void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
        {
            _log.I("NetworkChange_NetworkAddressChanged:" + ipStr);

            try
            {
                updateNetwork();

            }
            catch (Exception ex)
            {
                _log.I("IPHelper_NetworkAddressChanged: " + ex);
            }
        }

        /// <summary>
        /// Runs on worker threads or from event handlers; only the SSID assignment goes through the
        /// dispatcher.
        /// </summary>
        public void updateNetwork()
        {
            // When there is no Wi-Fi name, the name of the current network is used instead.
            string wifiName = NetworkUtils.GetWiFiName();
            //Windows 11 ,network name is account name.
            if (string.IsNullOrEmpty(wifiName))
            {
                wifiName = NetworkUtils.GetNetworkName();
            }

            // Names longer than 20 characters are cut to their first 20; a 25-character name keeps
            // characters 0 to 19.
            if (wifiName.Length > 20)
            {
                wifiName = wifiName.Substring(0, 20);
            }
            // The '?', '&' and '=' characters are removed after the cut, so the final name can be
            // shorter than 20 characters.
            wifiName = wifiName.Replace("?", "").Replace("&", "").Replace("=", "");
            // Setting SSID raises bindings, so the assignment is marshalled onto the page's
            // dispatcher.
            Invoke(() =>
            {
                SSID = wifiName;
            });
        }

        /// <summary>
        /// Target of the static back actions on the guide, transfer and TV pages, registered in
        /// initWiFi.
        /// </summary>
        private void execShowHomePage()
        {
            try
            {
                IsShowHomePage = true;
            }
            catch (Exception e)
            {
                _log.E(string.Format("Fail to execute Show HomePage:{0}", e));
            }

        }

        /// <summary>
        /// Each exec method only sets one flag; the property setter hides the other panels.
        /// </summary>
        private void execShowMirrorFromPhone()
        {
            try
            {
                IsShowMirrorfromPhonePage = true;
            }
            catch (Exception e)
            {
                _log.E(string.Format("Fail to execute Show MirrorFromPhone:{0}", e));
            }

        }

        private void execShowMirrortoTV()
        {
            try
            {
                IsShowMirrortoTVPage = true;
            }
            catch (Exception e)
            {
                _log.E(string.Format("Fail to execute Show MirrortoTV:{0}", e));
            }
        }

        private void execShowTransferPage()
        {
            try
            {
                IsShowTransferPage = true;
            }
            catch (Exception e)
            {
                _log.E(string.Format("Fail to execute Show TransferPage:{0}", e));
            }
        }
    }
}
