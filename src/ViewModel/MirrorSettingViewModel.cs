/*
 * Backs the settings dialog. The constructor reads the saved SettingConfiguration into private
 * fields, and each settable property writes its change back into that object and saves it through
 * SettingManager. Language changes need a restart and are confirmed by a dialog, while the frame
 * rate, auto-start, auto-update and custom-size choices save immediately. Three flags act as
 * mutually exclusive tab selections. The update command either checks for a new version and opens
 * the update window or, for store builds, opens the store link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GarroTra.Core.Data;
using GarroTra.Resources;
using GarroTra.Service;
using GarroTra.Utilities;
using GarroTra.Core.Remote;
using System.Diagnostics;
using GarroTra.Utility;

namespace GarroTra.ViewModel
{
    public class MirrorSettingViewModel : ViewModelBase
    {
        private static Log _log = new Log("SettingModel");
        private bool _isUpdateChecked;
        private bool _isAboutChecked;
        private bool _autoStart;
        private bool _autoRestoreCustomSizeAfterRotation;
        private bool _autoUpdate;
        private Language _selectedLanguage;
        private FrameRate _selectFrameRate;
        /// <summary>
        /// Taken from SettingManager.Instance.Data in the constructor; the setters write into it
        /// before calling Save.
        /// </summary>
        SettingConfiguration setting;
        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                var msgbox = new GarroTra.View.Dialogs.CustomMessageBox();
                msgbox.Text = Application.Current.FindResource("IDS_RESTART_TIP").ToString();
                msgbox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                msgbox.Owner = Application.Current.MainWindow;
                // The new value is applied before the dialog opens, so the list shows it while the
                // user decides.
                Language old = _selectedLanguage;
                SetProperty(ref _selectedLanguage, value);
                // 不重启失效
                if (msgbox.ShowDialog() == true)
                {
                    setting.SelectedLanguageLCID = value.LCID;
                    AnalyticsHelper.TrackEvent("Setting", "ChangeLanguage", value.DisplayName.ToString(), "0");
                    SettingManager.Instance.Save();
                    UIHelper.RestartNow();
                }
                else
                {
                    // Cancelling restores the old language through the field rather than this
                    // property, so the dialog is not shown again and nothing is saved. The await
                    // defers the restore until after this setter has returned.
                    Invoke(async () => { 
                        await Task.Delay(1); 
                            SetProperty(ref _selectedLanguage, old); 
                    });
                }
            }
        }

        public FrameRate SelectedFrameRate
        {
            get { return _selectFrameRate; }
            set
            {
                // The id, 24 or 60, is written and saved on every set, so value must be non-null.
                SetProperty(ref _selectFrameRate, value);
                setting.SelectedFrameRate = value.ID;
                SettingManager.Instance.Save();
            }
        }

        public IList<Language> Languages { get; set; }

        public IList<FrameRate> FrameRates { get; set; }

        public bool AutoStart
        {
            get { return _autoStart; }
            set
            {
                setting.AutoStart = value;
                SetProperty(ref _autoStart, value);
                // The setting is written at once; the auto-run registration and the save run on a
                // thread-pool task so the UI does not wait.
                Task.Run(() =>
                {
                    AutoStartHelper.SetAutoRun(ConstantValues.ProductName, System.Windows.Forms.Application.ExecutablePath, value);
                    AnalyticsHelper.TrackEvent("Setting", "ChangeAutoStart", value.ToString(), "0");
                    SettingManager.Instance.Save();
                });
            }
        }

        public bool AutoRestoreCustomSizeAfterRotation
        {
            get { return _autoRestoreCustomSizeAfterRotation; }
            set
            {
                setting.IsAutoRestoreCustomSize = value;
                // Any toggle, on or off, resets all four remembered custom window sizes to 0.
                setting.LastHorizonalWindowCustomHeight = 0;
                setting.LastHorizonalWindowCustomWidth = 0;
                setting.LastVerticalWindowCustomHeight = 0;
                setting.LastVerticalWindowCustomWidth = 0;
                SetProperty(ref _autoRestoreCustomSizeAfterRotation, value);
                Task.Run(() =>
                {
                    AnalyticsHelper.TrackEvent("Setting", "ChangeAutoRestoreCustomSize", value.ToString(), "0");
                    SettingManager.Instance.Save();
                });
            }
        }

        public bool AutoUpdate
        {
            get { return _autoUpdate; }
            set
            {
                setting.AutoUpdate = value;
                SetProperty(ref _autoUpdate, value);
                AnalyticsHelper.TrackEvent("Setting", "ChangeAutoUpdate", value.ToString(), "0");
                SettingManager.Instance.Save();
            }
        }

        public bool IsNotBuildForMicrosoftStore { get; set; }

        public bool IsChineseLanguage => LanguageLoader.IsChinese;

        private bool _isBasicChecked = true;

        
        /// <summary>
        /// These three act as a radio group: setting one to true clears the other two. The
        /// recursion stops because a setter does nothing when the value is unchanged and a false
        /// value clears nothing. Example: IsUpdateChecked = true sets IsBasicChecked and
        /// IsAboutChecked to false, and those calls go no further. Setting the checked one to false
        /// leaves all three false.
        /// </summary>
        public bool IsBasicChecked
        {
            get { return _isBasicChecked; }
            set
            {
                if (_isBasicChecked != value)
                {
                    _isBasicChecked = value;
                    OnPropertyChanged("IsBasicChecked");
                    if (value == true)
                    {
                        IsUpdateChecked = IsAboutChecked = false;
                    }
                }
            }
        }
        public bool IsUpdateChecked
        {
            get { return _isUpdateChecked; }
            set
            {
                if (_isUpdateChecked != value)
                {
                    _isUpdateChecked = value;
                    OnPropertyChanged("IsUpdateChecked");
                    if (value == true)
                    {
                        IsBasicChecked = IsAboutChecked = false;
                    }
                }
            }
        }
        public bool IsAboutChecked
        {
            get { return _isAboutChecked; }
            set
            {
                if (_isAboutChecked != value)
                {
                    _isAboutChecked = value;
                    OnPropertyChanged("IsAboutChecked");
                    if (value == true)
                    {
                        IsBasicChecked = IsUpdateChecked = false;
                    }
                }
            }
        }

        private bool _isUpdating;
        public bool IsUpdating
        {
            get { return _isUpdating; }
            set
            {
                // UpdateButtonContent is computed from _isUpdating, so its change is raised along
                // with IsUpdating.
                SetProperty(ref _isUpdating, value, (_) =>
                {
                    OnPropertyChanged(nameof(UpdateButtonContent));
                });
            }
        }

        public string UpdateButtonContent => _isUpdating ? ResourceHelper.LoadString("IDS_CHECKING_FOR_UPDATE") : ResourceHelper.LoadString("IDS_CHECK_FOR_UPDATE");


        public RelayCommand CheckForUpdateCommand { get; private set; }

        public MirrorSettingViewModel() : base()
        {
            // Fields are set directly below, so building the view model shows no restart dialog,
            // saves nothing and does not touch auto-run.
            setting = SettingManager.Instance.Data;
            IsNotBuildForMicrosoftStore = ConstantValues.IsNotBuildForMicrosoftStore;
            Languages = LanguageLoader.GetAvailableLanguages();
            int language = LanguageLoader.GetCurrentLanguageLCID();
            // Null when the current LCID is not among the available languages; likewise
            // _selectFrameRate is null when the saved id is neither 24 nor 60.
            _selectedLanguage = Languages.FirstOrDefault(o => (o.LCID == language));
            FrameRates = new List<FrameRate>()
            {
                new FrameRate(){DisplayName = "1-24", ID = 24},
                new FrameRate(){DisplayName = "25-60", ID = 60}
            };
            _selectFrameRate = FrameRates.FirstOrDefault(o => o.ID == setting.SelectedFrameRate);
            _autoStart = setting.AutoStart;
            _autoUpdate = setting.AutoUpdate;
            _autoRestoreCustomSizeAfterRotation = setting.IsAutoRestoreCustomSize;
            // The command is disabled while IsUpdating is true, and RaiseCanExecuteChanged follows
            // each change so bound buttons refresh. A null result is reported as a network error,
            // and a result that TrySetNewVersion rejects is reported as already being the latest
            // version.
            CheckForUpdateCommand = new RelayCommand(async () => {
                if (IsNotBuildForMicrosoftStore)
                {
                    IsUpdating = true;
                    CheckForUpdateCommand.RaiseCanExecuteChanged();
                    var update = await UpdateService.CheckForUpdateAsync();
                    if (update != null)
                    {
                        if (Bootstraper.TrySetNewVersion(update))
                        {
                            new View.Update.UpdateWindow() { DataContext = new UpdateViewModel(false), Owner = Application.Current.MainWindow }.Show();
                        }
                        else MessageBoxService.Instance.Show(ResourceHelper.LoadString("IDS_CURRENT_LATEST_VERSION"));
                    }
                    else MessageBoxService.Instance.Show(ResourceHelper.LoadString("IDS_NETWORK_ERROR"));
                    AnalyticsHelper.TrackEvent("Setting", "CheckNewVersion", true);
                    IsUpdating = false;
                    CheckForUpdateCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    try
                    {
                        System.Diagnostics.Process.Start(ConstantValues.MSLink);
                    }
                    catch (Exception ex)
                    {
                        _log.E(string.Format("Fail to navigate to MS link:{0} {1}", ConstantValues.MSLink, ex));
                    }
                }
            },
                (_) => !IsUpdating);
        }
      
    }
}
