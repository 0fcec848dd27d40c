/*
 * Backs the main setup page. The page passes itself in, and the constructor registers the page's
 * Dispatcher with the base class, builds the relay commands and hides the ad entry. The help,
 * market and ad commands open addresses with Process.Start and log any launch failure instead of
 * rethrowing it. The two show commands switch between two panels by setting a pair of boolean
 * flags that the page can bind to, so that one panel shows at a time. The parameterless
 * constructor skips all of this and leaves every command null.
 */
using CalraRio.View.SingleMirror;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using GarroTra.Utility;
using GarroTra.View;
using GarroTra.View.SingleMirror;
using System;
using System.Diagnostics;

namespace GarroTra.ViewModel
{
    class MainSetupPageViewModel: ViewModelBase
    {
        PageSetup _pageSetup;
        private AboutWindow _aboutWindow;
        private Log _log = new Log("MainSetupPage", false);

        #region Constructor 

        public MainSetupPageViewModel()
        {
        }

        public MainSetupPageViewModel(PageSetup pageSetup)
        {

            // SetDispatcher is called through the base type, so the dispatcher it stores is static
            // and not tied to this instance.
            ViewModelBase.SetDispatcher(pageSetup.Dispatcher);
            _pageSetup = pageSetup;
            addMenus();
            // The field starts true, so this setter call changes it and raises a change
            // notification. The page has not yet set its DataContext, so no binding receives it.
            IsShowAD = false;
        }

         
        
        #endregion
        /// <summary>
        /// Creates the commands of the setting page
        /// </summary>
        public void addMenus()
        {
            SettingCommand = new RelayCommand(execSettings);
            FaqCommand = new RelayCommand(execFaq);
            EllemexMarketCommand = new RelayCommand(execMarket);
            MenuADCommand = new RelayCommand(execMenuAD);
            ShowMirrorFromPhoneCommand = new RelayCommand(execShowMirrorFromPhone);
            ShowMirrortoTVCommand = new RelayCommand(execShowMirrortoTV);
        }

        public string MachineName
        {
            get
            {
                return ConstantValues.MachineName;
            }
        }



        /// <summary>
        /// Defaults to true, and only the page-taking constructor turns it off.
        /// </summary>
        private bool _isShowAD = true;

        public bool IsShowAD
        {
            get
            {
                return _isShowAD;
            }
            set
            {
                // The equality guard means that assigning the current value raises no
                // notification. The two flags below follow the same pattern.
                if (_isShowAD != value)
                {
                    _isShowAD = value;

                    OnPropertyChanged("IsShowAD");
                }
            }
        }

        /// <summary>
        /// In the starting state the phone-mirror panel is shown and the TV panel is hidden.
        /// </summary>
        private bool _isShowMirrorfromPhonePage = true;
        public bool IsShowMirrorfromPhonePage
        {
            get
            {
                return _isShowMirrorfromPhonePage;
            }
            set
            {
                if (_isShowMirrorfromPhonePage != value)
                {
                    _isShowMirrorfromPhonePage = value;

                    OnPropertyChanged("IsShowMirrorfromPhonePage");
                }
            }
        }

        private bool _isShowMirrortoTVPage;
        public bool IsShowMirrortoTVPage
        {
            get
            {
                return _isShowMirrortoTVPage;
            }
            set
            {
                if (_isShowMirrortoTVPage != value)
                {
                    _isShowMirrortoTVPage = value;

                    OnPropertyChanged("IsShowMirrortoTVPage");
                }
            }
        }

        #region [ Command Property ]

        public RelayCommand SettingCommand { get; set; }
        public RelayCommand FaqCommand { get; set; }
        public RelayCommand EllemexMarketCommand { get; set; }
        public RelayCommand ShowMirrorFromPhoneCommand { get; set; }
        public RelayCommand ShowMirrortoTVCommand { get; set; }
        public RelayCommand MenuADCommand { get; set; }
        #endregion

        #region [ Command Method ]

        private void execSettings()
        {
            MirrorSettingDialogManager.Show();
        }

        private void execFaq()
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "ShowHelp");
            try
            {
                // A failure to launch is only logged, so the user gets no visible error.
                Process.Start(ConstantValues.HelpUrl);
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }

        private void execMarket()
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "ShowMarket");
            try
            {
                Process.Start(ConstantValues.EllemexMarketUrl);
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }
        private void execMenuAD()
        {
            try
            {
                Process.Start("https://go.nordvpn.net/aff_c?offer_id=525&aff_id=YOUR_AFFILIATE_ID ");
                // Unlike help and market, the ad click is tracked only after the launch succeeds.
                AnalyticsHelper.TrackEvent("MainWindow", "MenuAds", true);
            }
            catch (Exception ex)
            {
                _log.E(string.Format("Fail to execute Menu AD:{0}", ex));
            }
        }
        private void execShowMirrorFromPhone()
        {
            try
            {
                // The phone flag is set before the TV flag is cleared, so listeners briefly see
                // both true. The opposite command clears first, so there both read false for a
                // moment.
                IsShowMirrorfromPhonePage = true;
                IsShowMirrortoTVPage = false;
                AnalyticsHelper.TrackSimpleEvent("ScreenMirror", "ShowPage");
            }catch(Exception e)
            {
                _log.E(string.Format("Fail to execute Show MirrorFromPhone:{0}", e));
            }
        }
        private void execShowMirrortoTV()
        {
            try
            {
                IsShowMirrorfromPhonePage = false;
                IsShowMirrortoTVPage = true;

                AnalyticsHelper.TrackSimpleEvent("PCToTV", "ShowPage");

            }
            catch (Exception e)
            {
                _log.E(string.Format("Fail to execute Show MirrortoTV:{0}", e));
            }
        }


        #endregion
    }
}
