/*
 * Holds the view state of LicenseWindow, which is whether the start button is enabled, and raises
 * OnPropertyChanged only when that value changes.
 */
using GarroTra.ViewModel;
using System.Windows;
using GarroTra.Utility;
using GarroTra.Core;
using LangRs = GarroTra.Properties.Resources;

namespace CalraRio.View.SingleMirror
{
    public class LicenseWindowViewModel : ViewModelBase
    {
        private LicenseWindow _licenseWindow;

        public LicenseWindowViewModel()
        {
        }

        /// <summary>
        /// Passes the window's dispatcher to the base class through SetDispatcher and keeps a
        /// reference to the window.
        /// </summary>
        public LicenseWindowViewModel(LicenseWindow window)
        {
            SetDispatcher(window.Dispatcher);
            this._licenseWindow = window;
        }

        /// <summary>
        /// Starts as true, so the button is enabled before the checkbox is first clicked.
        /// </summary>
        private bool _isStartBtnEnable = true;
        public bool IsStartBtnEnable
        {
            get { return _isStartBtnEnable; }
            set
            {
                if (_isStartBtnEnable != value)
                {
                    _isStartBtnEnable = value;

                    OnPropertyChanged("IsStartBtnEnable");
                }
            }
        }
    }
}
