/*
 * Supplies the Wi-Fi connection page with a QR code image path, network name and this PC's
 * address. Construction subscribes to QRCodeService changes and builds the code on a thread-pool
 * task, copying the service's state into properties when done. Later change events update the same
 * properties, setting the strings through Invoke. unInitWiFi detaches the handler from the
 * singleton service, whose event otherwise keeps this view model referenced.
 */
using System;
using System.Threading.Tasks;

using GarroTra.Utilities;
using GarroTra.Resources;
using GarroTra.Service;
using GarroTra.Core.LocalServer;

namespace GarroTra.ViewModel
{
    public class WiFiModeViewModel : ViewModelBase
    {
        private Log _log = new Log("WiFiModeViewModel");
        private bool _isHaveGateway = true;
        public WiFiModeViewModel():base()
        {
            initWiFi();
        }

        string _qrCode;
        public string QRCode
        {
            get { return _qrCode; }
            set { SetProperty(ref _qrCode, value); }
        }

        public bool ShowNoWifiTips
        {
            // True when SSID is null, empty or whitespace; the SSID setter raises its change.
            get { return string.IsNullOrWhiteSpace(SSID); }
        }

        string _ssid;
        public string SSID
        {
            get { return _ssid; }
            set
            {
                SetProperty(ref _ssid, value, (_) =>
                {
                    OnPropertyChanged(nameof(ShowNoWifiTips));
                });
            }
        }
        string _ipAddress;
        /// <summary>This PC's address and HTTP port, e.g. "192.168.1.5:6001"; empty with no address.</summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value); }
        }

        public string MachineName
        {
            get { return ConstantValues.MachineName; }
        }

        private DateTimeOffset _lastUpdateTime;
        #region QR Code 
        private bool _isQRCodeValid;
        public bool IsQRCodeValid
        {
            get { return _isQRCodeValid; }
            set
            {
                SetProperty(ref _isQRCodeValid, value);
                if (_isQRCodeValid != value)
                {
                    _isQRCodeValid = value;
                    OnPropertyChanged("IsQRCodeValid");

                }
            }
        }

        private bool _isWifiValid;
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

        public void initWiFi()
        {
            // Subscribing before Create lets a change raised during creation reach the handler as
            // well.
            QRCodeService.Instance.QRCodeChanged += Instance_QRCodeChanged;
            Task.Factory.StartNew(() =>
            {
                QRCodeService.Instance.Create();
                IsWifiValid = QRCodeService.Instance.IsValid;
                QRCode = QRCodeService.Instance.QRCodeSavePath;
                SSID = QRCodeService.Instance.SSID;
            });
        }

        /// <summary>
        /// The two flags are set on the raising thread, while the path, SSID and address are set
        /// through Invoke. When isValid is false the address becomes empty.
        /// </summary>
        void Instance_QRCodeChanged(bool isValid, string cachePath, string ssid, string ip)
        {
            IsWifiValid = isValid;
            IsQRCodeValid = isValid;
            Invoke(() =>
            {
                QRCode = cachePath;
                SSID = ssid;
                IPAddress = isValid ? ip + ":" + ServerManager.HttpPort : string.Empty;
            });
        }

        /// <summary>
        /// The service is a singleton, so this instance stays referenced by its event until this is
        /// called.
        /// </summary>
        public void unInitWiFi()
        {
            QRCodeService.Instance.QRCodeChanged -= Instance_QRCodeChanged;
        }

        #endregion
    }
}
