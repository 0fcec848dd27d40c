/*
 * View model for the update window. It mirrors the static Bootstraper's update status and download
 * progress into bindable flags and a percentage, and offers commands to download and prepare an
 * update, restart, cancel or close. The constructor subscribes to Bootstraper's events, then seeds
 * its state from the current status and latest version. Each command that closes the window
 * without ending the app calls Uninit to drop those subscriptions. The mandatory flag, fixed at
 * construction, picks the tip texts and makes cancelling shut the application down.
 */
using GarroTra.Core.Model;
using GarroTra.Resources;
using GarroTra.Service;
using GarroTra.Utilities;
using GarroTra.Utility;
using System;
using System.Windows;

namespace GarroTra.ViewModel
{
    public class UpdateViewModel : ViewModelBase
    {

        private NewVersionInfo _latestVersion;
        private double _percent;
        private bool _isDownloading;
        private bool _isReadyToInstall;
        private bool _showDialog;
        private bool _showInstallButton;

        private Log _log = new Log("UpdateViewModel");
        /// <summary>
        /// Set once in the constructor, which is why UpdateTip, DialogTip and Mandatory never raise
        /// change notifications.
        /// </summary>
        private readonly bool _mandatory;
        public string UpdateTip
        {
            get
            {
                if (!_mandatory)
                {
                    return ResourceHelper.LoadString("IDS_UPDATE_NORMAL_UPDATE_TIP");
                }
                else
                {
                    return ResourceHelper.LoadString("IDS_MANDOTORY_UPDATE_TIP");
                }
            }
        }

        public string DialogTip
        {
            get
            {
                if (!_mandatory)
                {
                    return ResourceHelper.LoadString("IDS_UPDATE_NORMAL_UPDATE_CANCEL_TIP");
                }
                else
                {
                    return ResourceHelper.LoadString("IDS_MANDOTORY_UPDATE_CANCEL_TIP");
                }
            }
        }

        public NewVersionInfo LatestVersion
        {
            get { return _latestVersion; }
            set
            {
                SetProperty(ref _latestVersion, value);
            }
        }

        public double Percent
        {
            get { return _percent; }
            set
            {
                SetProperty(ref _percent, value);
            }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                SetProperty(ref _isDownloading, value);
            }
        }

        public bool IsReadyToInstall
        {
            get { return _isReadyToInstall; }
            set
            {
                SetProperty(ref _isReadyToInstall, value);
            }
        }


        public bool ShowDialog
        {
            get { return _showDialog; }
            set
            {
                SetProperty(ref _showDialog, value);
            }
        }

        public RelayCommand StartUpateCommand { get; set; }

        public RelayCommand<Window> CancelUpdateCommand { get; set; }

        public RelayCommand ShowDialogCommand { get; set; }

        public RelayCommand HideDialogCommand { get; set; }

        public RelayCommand RestartCommand { get; set; }

        public RelayCommand<Window> CloseWindowCommand { get; set; }

        public bool ShowInstallButton
        {
            get { return _showInstallButton; }
            set
            {
                SetProperty(ref _showInstallButton, value);
            }
        }

        public bool Mandatory
        {
            get
            {
                return _mandatory;
            }
        }

        public UpdateViewModel(bool mandatory)
        {

            // Init attaches handlers to static events, which keep this instance reachable until
            // Uninit detaches them.
            Init();

            _mandatory = mandatory;

            ShowDialogCommand = new RelayCommand(() =>
            {
                ShowDialog = true;
            });

            HideDialogCommand = new RelayCommand(() =>
            {
                ShowDialog = false;
            });

            // Downloads first, then runs PrepareForInstall on a thread-pool thread off the UI
            // thread. Either failure shows a network-error message unless Bootstraper reports
            // Cancelled, in which case the command ends without a message.
            StartUpateCommand = new RelayCommand(async () =>
            {
                bool downSuccess = await Bootstraper.DownloadFileAsync();
                if (downSuccess)
                {
                    bool success = await System.Threading.Tasks.Task.Run(() =>
                    {
                        return Bootstraper.PrepareForInstall();
                    });

                    if (!success)
                    {
                        if (Bootstraper.UpdateStatus != GarroTra.Service.UpdateStatus.Cancelled)
                        {
                            MessageBoxService.Instance.Show(ResourceHelper.LoadString("IDS_NETWORK_ERROR"));
                        }
                        return;
                    }

                    // Only a mandatory update restarts straight away; for an optional one nothing
                    // more happens here and the view follows the status events, where Ready turns
                    // on IsReadyToInstall.
                    if (success && mandatory)
                    {
                        UIHelper.RestartNow();
                    }
                }
                else
                {
                    if (Bootstraper.UpdateStatus != GarroTra.Service.UpdateStatus.Cancelled)
                    {
                        MessageBoxService.Instance.Show(ResourceHelper.LoadString("IDS_NETWORK_ERROR"));
                    }
                    return;
                }
            });

            // Cancelling a mandatory update shuts the whole application down without calling
            // Uninit. Otherwise the update is cancelled, the handlers are detached and the window
            // passed as the command parameter is closed.
            CancelUpdateCommand = new RelayCommand<Window>((w) =>
            {
                if (mandatory)
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                Bootstraper.CancelUpdate();
                Uninit();
                w.Close();
            });

            RestartCommand = new RelayCommand(() =>
            {
                Uninit();
                UIHelper.RestartNow();
            });

            CloseWindowCommand = new RelayCommand<Window>((w) =>
            {
                Uninit();
                w.Close();
            });

            // Seeds the flags and version from Bootstraper's current state, since the events
            // report only later changes.
            UpdateStatus(Bootstraper.UpdateStatus);
            LatestVersion = Bootstraper.LatestVersion;
        }


        private void Init()
        {
            Bootstraper.UpdateProgressChanged += Bootstraper_UpdateProgressChanged;
            Bootstraper.UpdateStatusChanged += Bootstraper_UpdateStatusChanged;
        }

        private void Bootstraper_UpdateStatusChanged(UpdateStatus status)
        {
            UpdateStatus(status);
        }

        /// <summary>
        /// Maps a status to the three view flags, with exactly one true in every case: None and any
        /// unlisted status show the install button, Idle and Downloading show progress, and Ready
        /// shows the install-ready state.
        /// </summary>
        private void UpdateStatus(UpdateStatus status)
        {
            switch (status)
            {
                case GarroTra.Service.UpdateStatus.None:
                    ShowInstallButton = true;
                    IsDownloading = false;
                    IsReadyToInstall = false;
                    break;
                case GarroTra.Service.UpdateStatus.Idle:
                    ShowInstallButton = false;
                    IsReadyToInstall = false;
                    IsDownloading = true;
                    break;
                case GarroTra.Service.UpdateStatus.Downloading:
                    ShowInstallButton = false;
                    IsReadyToInstall = false;
                    IsDownloading = true;
                    break;
                case GarroTra.Service.UpdateStatus.Ready:
                    ShowInstallButton = false;
                    IsDownloading = false;
                    IsReadyToInstall = true;
                    break;
                default:
                    ShowInstallButton = true;
                    IsDownloading = false;
                    IsReadyToInstall = false;
                    break;
            }
        }

        /// <summary>
        /// Percent is set through the base class dispatcher; if ViewModelBase.SetDispatcher was
        /// never called, Invoke does nothing and Percent stays unchanged.
        /// </summary>
        private void Bootstraper_UpdateProgressChanged(double percent)
        {
            Invoke(() =>
            {
                Percent = percent;
            });
        }

        /// <summary>
        /// Reached from the optional cancel, restart and close commands, it removes both handlers
        /// so the static Bootstraper events no longer hold this instance.
        /// </summary>
        private void Uninit()
        {
            Bootstraper.UpdateProgressChanged -= Bootstraper_UpdateProgressChanged;
            Bootstraper.UpdateStatusChanged -= Bootstraper_UpdateStatusChanged;
        }
    }
}
