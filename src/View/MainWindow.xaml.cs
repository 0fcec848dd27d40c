/*
 * Runs the application's main window and handles device pairing requests arriving from several
 * route handlers. The constructor builds a MainMirrorViewModel, makes it the DataContext and
 * attaches the window's lifecycle handlers, and the other events are subscribed once the window
 * has loaded. The pairing and deletion handlers marshal onto the UI thread with Dispatcher.Invoke.
 * They check SettingManager's HistoryDeviceList, may show a modal dialog, save the list and raise
 * OnPairDeviceListUpdated. The outcome goes back through the static PairDeviceSuccess flags.
 * Closing the window, or confirming the close button, uninitializes the view model and shuts the
 * application down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CalraRio.Core.Remote;
using GarroTra.Core.Remote;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using GarroTra.View.Update;
using Microsoft.Win32;
using System.Reflection;
using System.Web;
using GarroTra.Resources;
using GarroTra.View.Dialog;
using GarroTra.ViewModel;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Data;
using Keys = System.Windows.Forms.Keys;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using KeyEventHandler = System.Windows.Forms.KeyEventHandler;
using GarroTra.Utilities;
using GarroTra.Utilities.Helpers;

namespace GarroTra.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields
        private Log _log = new Log("MainWindow", true);
        /// <summary>
        /// Created in the constructor, initialized in MainWindow_Loaded and uninitialized when the
        /// window closes.
        /// </summary>
        private MainMirrorViewModel _mainMirrorViewModel;
        /// <summary>
        /// Holds the result of the most recent PairDeviceDialog and is read only right after it is
        /// set.
        /// </summary>
        private bool _isPairSucceed = false;
        #endregion

        #region Constructors
        public MainWindow()
        {
            InitializeComponent();
            _mainMirrorViewModel = new MainMirrorViewModel(this);
            DataContext = _mainMirrorViewModel;
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.Home);

            Loaded += MainWindow_Loaded;
            ContentRendered += MainWindow_ContentRendered;
            Closed += MainWindow_Closed;
            // GetCallingAssembly returns the assembly that called this constructor, which is not
            // necessarily the one that declares MainWindow.
            versionInfo.Text = Assembly.GetCallingAssembly().GetName().Version.ToString();
        }
        #endregion

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Moves each extra instance 40 units right and down per index above 1, so Index 3 is
            // shifted by 80 and Index 1 is not moved.
            this.Left += 40 * (MultiInstanceDetector.Instance.Index - 1);
            this.Top += 40 * (MultiInstanceDetector.Instance.Index-1);
        }
        #region Event Handlers

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Reports AppStop before the view model is torn down and the process shuts down.
            UserDataCollection.Instance.SendUserData(UserDataType.AppStop);
            _mainMirrorViewModel.UnInit();
            Application.Current.Shutdown();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is initialized before any pairing events are subscribed, so requests
            // raised before Loaded never reach this window.
            _mainMirrorViewModel.Init();
            //Delegate:subscribe the pair device event
            _1001TvsPairRouteHandler.PairDevicePopup += _1001TVsPairDevicePopup;
            // Both the TV route and the file-transfer route share one handler, which reads the
            // pending device from whichever of the two has one.
            FileTransferControlRouteHandler.PairDevicePopup += _1001TVsPairDevicePopup;
            QRCodeScanControlRouteHandler.PairDevicePopup += QRCodePairDevice;
            SettingManager.OnPairDeviceListDeleted += DeleteByDeviceId;
        }

        #region pair device 
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the thread that raised the event waits until the
        /// modal dialog has closed and the PairDeviceSuccess flags have been set; requestID is used
        /// only in log lines.
        /// </summary>
        private void _1001TVsPairDevicePopup(string requestID)
        {
            _log.I($"{requestID}_1001TVsPairDevicePopup");
            Dispatcher.Invoke(() =>
             {
                 try
                 {
                     this.WindowState = WindowState.Normal;
                     this.Activate();
                     var currentDeviceInfo = _1001TvsPairRouteHandler.PairDevice ?? FileTransferControlRouteHandler.PairDevice;
                     if (currentDeviceInfo == null)
                         return;
                     // The URL-decoded name is used only for the popup text, while the stored name
                     // stays as received.
                     string deviceName = HttpUtility.UrlDecode(currentDeviceInfo.Name, Encoding.UTF8);
                     string popupContent = ResourceHelper.LoadString("IDS_PAIR_POPUP").Replace("[DeviceName]", deviceName);
                     // Devices of type "2" or "3" can be approved, but they are never added to the
                     // history list.
                     bool isRelease = (currentDeviceInfo.Type == "3" || currentDeviceInfo.Type == "2");
                     // Closes any PairDeviceDialog that is still open so that only the dialog for
                     // the current request is shown.
                     foreach (Window win in Application.Current.Windows)
                     {
                         if (win is PairDeviceDialog)
                         {
                             _log.I($"{requestID} Close ");
                             win.Close();
                         }
                     }
                     // A device whose Id is already in the history is accepted at once, with no
                     // dialog.
                     if (SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => { return o.Id == currentDeviceInfo.Id; }) == null)
                     {
                         PairDeviceDialog pd = new PairDeviceDialog(popupContent);
                         pd.Owner = this;
                         pd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                         if (pd.ShowDialog() == true)
                             _isPairSucceed = true;
                         else
                             _isPairSucceed = false;
                         _log.I($"{requestID} Ispair:{_isPairSucceed}");
                         if (_isPairSucceed)
                         {
                             if (!isRelease)
                             {
                                 // Makes the stored name unique by appending a counter; if "TV"
                                 // and "TV_1" are already taken, the loop ends with "TV_2".
                                 int i = 1;
                                 var newName = currentDeviceInfo.Name;
                                 while (SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => { return o.Name == newName; }) != null)
                                 {
                                     newName = currentDeviceInfo.Name + string.Format("_{0}", i++);
                                 }

                                 currentDeviceInfo.Name = newName;
                                 // The device is added, the settings are saved and listeners are
                                 // notified, in that order, so listeners read the persisted list.
                                 SettingManager.Instance.Data.HistoryDeviceList.Add(currentDeviceInfo);
                                 SettingManager.Instance.Save();
                                 SettingManager.OnPairDeviceListUpdated?.Invoke();
                             }
                             // Both routes' flags are set whichever route raised the request.
                             _1001TvsPairRouteHandler.PairDeviceSuccess = true;
                             FileTransferControlRouteHandler.PairDeviceSuccess = true;
                         }
                         else
                         {
                             _1001TvsPairRouteHandler.PairDeviceSuccess = false;
                             FileTransferControlRouteHandler.PairDeviceSuccess = false;
                         }
                     }
                     else
                     {
                         _1001TvsPairRouteHandler.PairDeviceSuccess = true;
                         FileTransferControlRouteHandler.PairDeviceSuccess = true;
                     }
                 }
                 catch (Exception ex)
                 {
                     // An exception is only logged, which leaves the success flags at their
                     // previous values.
                     _log.E(ex);
                 }
             });
        }
        #endregion
        /// <summary>
        /// Pairs a device from a QR scan without asking the user, adding it under a unique name
        /// only when its Id is not yet in the history.
        /// </summary>
        private void QRCodePairDevice()
        {
            Dispatcher.Invoke(() =>
            {
                this.WindowState = WindowState.Normal;
                this.Activate();
                var currentDeviceInfo = QRCodeScanControlRouteHandler.PairDevice;
                if (SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => { return o.Id == currentDeviceInfo.Id; }) == null)
                {
                    int i = 1;
                    var newName = currentDeviceInfo.Name;
                    while (SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => { return o.Name == newName; }) != null)
                    {
                        newName = currentDeviceInfo.Name + string.Format("_{0}", i++);
                    }

                    currentDeviceInfo.Name = newName;
                    SettingManager.Instance.Data.HistoryDeviceList.Add(currentDeviceInfo);
                    SettingManager.Instance.Save();
                    SettingManager.OnPairDeviceListUpdated?.Invoke();
                }
                return;

            });
        }

        /// <summary>
        /// The user is asked to confirm before the id is checked, so a null or empty id still shows
        /// the dialog and then returns without changes.
        /// </summary>
        private void DeleteByDeviceId(string deviceId)
        {
            Dispatcher.Invoke(() =>
            {
                this.WindowState = WindowState.Normal;
                this.Activate();

                DeleteDialog deleteDialog = new DeleteDialog(ResourceHelper.LoadString("IDS_DELETE_DEVICE_TOOLTIP")) { Owner = App.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                if (deleteDialog.ShowDialog() == true)
                {
                    
                    if (deviceId.IsNullOrEmpty())
                    {
                        return;
                    }
                    var isContainOldHistory = false;
                    for (int i = 0; i < SettingManager.Instance.Data.HistoryDeviceList.Count; i++)
                    {
                        if (SettingManager.Instance.Data.HistoryDeviceList[i].Id == deviceId)
                        {
                            SettingManager.Instance.Data.HistoryDeviceList.Remove(SettingManager.Instance.Data.HistoryDeviceList[i]);
                            isContainOldHistory = true;
                        }
                    }
                    // The settings are saved and the update event is raised only when at least one
                    // entry matched the id.
                    if (isContainOldHistory)
                    {
                        SettingManager.Instance.Save();
                        SettingManager.OnPairDeviceListUpdated?.Invoke();
                    }
                }
            });
        }
        #region Title bar event
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.window.Activate();
            this.window.Show();
            // DragMove is called only while the left button is down, because it throws when the
            // button is not pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {
            this._mainMirrorViewModel.IsPopupMore = !this._mainMirrorViewModel.IsPopupMore;
        }

        private void Hyperlink_Click_Help(object sender, RoutedEventArgs e)
        {
            HelpWindowManager.Show(Command.HELP_MIRROR);
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            // The close is tracked before the confirmation, so it is recorded even when the user
            // cancels.
            GarroTra.Core.Remote.AnalyticsHelper.TrackSimpleEvent("MainWindow", "CloseWindow");

            CloseDialog closeDialog = new CloseDialog("") { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            // Only a confirmed CloseDialog closes the window; cancelling leaves everything
            // running.
            if (closeDialog.ShowDialog() == true)
            {

                this.Close();
                _mainMirrorViewModel.UnInit();
                Application.Current.Shutdown();
            }

        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            GarroTra.Core.Remote.AnalyticsHelper.TrackSimpleEvent("MainWindow", "MinWindow");

            this.WindowState = WindowState.Minimized;

        }

        #endregion

        #endregion


    }
}
