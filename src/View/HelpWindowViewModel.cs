/*
 * Backs the help window. It exposes the IsPopupMore flag for the more-menu popup and two commands:
 * one opens the mirror settings dialog and closes the popup, the other records an analytics event
 * and opens the market address.
 */
using GarroTra.ViewModel;
using GarroTra.Utility;

namespace GarroTra.View
{
    using System.Windows;
    using Core;
    using Core.Remote;
    using View.SingleMirror;
    public class HelpWindowViewModel:ViewModelBase
    {
        private HelpWindow _helpWindow;

        /// <summary>
        /// Leaves both commands null and sets no dispatcher; only the window overload wires them.
        /// </summary>
        public HelpWindowViewModel():base()
        {
        }
        public HelpWindowViewModel(HelpWindow window):base()
        {
            // Uses the window's dispatcher so property notifications are raised on its UI thread.
            SetDispatcher(window.Dispatcher);
            _helpWindow = window;
            
            this.SettingCommand = new RelayCommand(this.execSettings);
            this.EllemexMarketCommand = new RelayCommand(this.execMarket);
        }

        private bool _isPopupMore;
        public bool IsPopupMore
        {
            get { return this._isPopupMore; }
            set
            {
                // Notifies only on an actual change, so repeated sets with the same value cause no
                // rebinding.
                if (this._isPopupMore != value)
                {
                    this._isPopupMore = value;
                    this.OnPropertyChanged("IsPopupMore");
                }
            }
        }
        public RelayCommand SettingCommand { get; set; }
        public RelayCommand EllemexMarketCommand { get; set; }

        

        private void execSettings()
        {
            MirrorSettingDialogManager.Show();
            // Closes the more-menu popup after opening settings.
            IsPopupMore = false;
        }
        private void execMarket()
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "ShowMarket");
            try
            {
                // The analytics event is sent before launching, and a failure to open the address
                // is swallowed.
                System.Diagnostics.Process.Start(ConstantValues.EllemexMarketUrl);
            }
            catch
            {
            }
        }
    }
}
