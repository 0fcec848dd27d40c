/*
 * Coordinates the main window's mirroring session. Init subscribes to mirror and socket events,
 * registers auto-run in the background, starts the SSDP, file transfer and UPnP services a second
 * later, and starts a 1.5-second timer; UnInit tears the same things down. Mirror actions open or
 * close render windows, show tips or start an audio thread, while socket events close windows and
 * return to the setup page. Clients reported as delayed-off are kept, with the tick at which they
 * were added, in mDelayOffClients, which the timer and the event handler share under a lock. The
 * timer shows a lost-phone message after 20 seconds and closes the window after three minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using GarroTra.Core.LocalServer;
using GarroTra.Core.Data;
using GarroTra.Core.Utility;
using GarroTra.Utilities;
using GarroTra.Resources;
using GarroTra.View;
using GarroTra.Utility;
using GarroTra.View.Dialogs;
using GarroTra.View.SingleMirror;
using GarroTra.Core.Remote;
using System.Threading.Tasks;
using GarroTra.Service;
using NAudio.Wave;
using CalraRio.Core.Capture.Core;

using SimpleHttpServer;
using CalraRio.Core.Remote;

namespace GarroTra.ViewModel
{
    public class MainMirrorViewModel : ViewModelBase
    {
        private MainWindow _win;
        private RenderWindow _renderWindow;

        /// <summary>
        /// Maps each delayed-off client id to the DateTime.Now.Ticks value at which it was first
        /// reported. It is also the lock object that timer_OnTime, which runs on a timer thread,
        /// and Instance_DelayOffStateChanged both take before touching it.
        /// </summary>
        private Dictionary<string, long> mDelayOffClients = new Dictionary<string, long>();
        private Timer mTimer;

        /// <summary>
        /// Both limits are tick counts of 100 ns each: 1,800,000,000 ticks is 180 seconds and
        /// 200,000,000 ticks is 20 seconds.
        /// </summary>
        private const long ThreeMinutes = 1800000000L;
        private const long TwentySeconds = 200000000L;
        private Log _log = new Log("MainMirrorViewModel");

        public MainMirrorViewModel() : base() { }

        /// <summary>
        /// Sets the dispatcher from the window first, since the handlers below marshal UI work
        /// through Invoke and BeginInvoke; the commands are created here rather than in Init.
        /// </summary>
        public MainMirrorViewModel(MainWindow win)
        {
            SetDispatcher(win.Dispatcher);
            _win = win;
            addNavigate();
            addMenus();
        }

        public void Init()
        {
            // The event handlers are attached before the delayed service start below, so events
            // raised once the services run reach this view model.
            initMirror();

            Task.Run(() =>
            {
                AutoStartHelper.SetAutoRun(ConstantValues.ProductName, System.Windows.Forms.Application.ExecutablePath, SettingManager.Instance.Data.AutoStart);
            });

            // Services start one second later in a thread-pool continuation, so Init returns
            // without waiting for them.
            Task.Delay(1000).ContinueWith(t =>
            {
                SSDPHelper.Instance.Start();
                FileTransferHelper.Instance.Start();
                _1001TVsUPNPServer.Instance.Start();
                UPNPSearchHelper.Instance.BeginSearch();
            });
            // Disposing any earlier timer keeps a repeated Init from leaving two timers running; a
            // due time of 0 fires at once, then every 1500 ms.
            mTimer?.Dispose();
            mTimer = new Timer(timer_OnTime, null, 0, 1500);

        }

        /// <summary>
        /// For each delayed-off client, measures the ticks since it was added. Over 20 s it shows
        /// the lost-phone message; over three minutes it logs a disconnect, closes the window and
        /// drops the entry. Example: an entry added 25 s ago gets only the message, while one added
        /// 190 s ago is closed and removed.
        /// </summary>
        void timer_OnTime(object state)
        {
            if (mDelayOffClients != null && mDelayOffClients.Count > 0)
            {
                lock (mDelayOffClients)
                {
                    long now = DateTime.Now.Ticks;
                    List<string> clients = new List<string>();
                    // Iterates a copy of the keys because the loop writes back into the
                    // dictionary; removals are collected and applied after the loop.
                    foreach (string key in mDelayOffClients.Keys.ToList())
                    {
                        long elapsed = now - mDelayOffClients[key];
                        // A negative elapsed time means the clock now reads earlier than the
                        // stored tick, as after the system time is moved back, so the start is
                        // reset to now.
                        if (elapsed < 0)
                        {
                            // 一定时间后会重置
                            mDelayOffClients[key] = now;
                        }
                        else if (elapsed > ThreeMinutes)
                        {
                            AnalyticsHelper.TrackEvent("TechData", "SocketDisconnect", false);
                            Invoke(() =>
                            {
                                RenderWindowManager.Close(key, false);
                            });
                            clients.Add(key);
                        }
                        else if (elapsed > TwentySeconds)
                        {
                            // The message is requested again on every tick past 20 s, until the
                            // entry is removed or passes three minutes.
                            Invoke(() =>
                            {
                                RenderWindowManager.ShowOrHideMessage(key, true, ResourceHelper.LoadString("IDS_LOST_PHONE"));
                            });
                        }
                    }

                    foreach (string clientId in clients)
                    {
                        mDelayOffClients.Remove(clientId);
                    }

                }
            }
        }



        /// <summary>
        /// Unsubscribes mirror events before stopping the services, so their shutdown does not call
        /// back into this view model. Closing the main window calls it twice (close_Click, then
        /// MainWindow_Closed); only the first call after Init stops anything.
        /// </summary>
        public void UnInit()
        {
            if (mTimer == null)
            {
                return;
            }
            mTimer.Dispose();
            mTimer = null;
            unInitMirror();
            SSDPHelper.Instance.Stop();
            FileTransferHelper.Instance.Stop();
            _1001TVsUPNPServer.Instance.Stop();
            UPNPSearchHelper.Instance.Stop();
            // Mirror, audio and all render windows are stopped last, after the event handlers are
            // already detached.
            MirrorManager.Instance.Service.StopMirror(MirrorError.Ok);
            MirrorManager.Instance.AudioService.StopAudio();
            RenderWindowManager.StopAll();
        }

        #region 镜像相关
        private string _tipsContent;
        public string TipsContent
        {
            get { return _tipsContent; }
            set { SetProperty(ref _tipsContent, value); }
        }

        /// <summary>
        /// Also polled by the audio thread in StartAudio, which ends playback once this turns
        /// false.
        /// </summary>
        private bool _isMirroring;
        public bool IsMirroring
        {
            get { return _isMirroring; }
            set { SetProperty(ref _isMirroring, value); }
        }

        private bool _isShowTips = false;
        public bool IsShowTips
        {
            get { return _isShowTips; }
            set { SetProperty(ref _isShowTips, value); }
        }

        private void initMirror()
        {
            ScreenMirrorManager.Instance.OnAction += Instance_OnAction;
            MirrorSocketServer.Instance.LocalSocketStatusChanged += Instance_LocalSocketStatusChanged;

            MirrorSocketServer.Instance.DelayOffStateChanged += Instance_DelayOffStateChanged;
        }

        /// <summary>
        /// An add records only the first report, so a duplicate keeps the original tick and the 20
        /// s and three-minute limits are not restarted. A remove hides the lost-phone message only
        /// if the client was still tracked.
        /// </summary>
        private void Instance_DelayOffStateChanged(string clientId, bool isAdd)
        {
            if (isAdd)
            {
                lock (mDelayOffClients)
                {
                    if (!mDelayOffClients.ContainsKey(clientId))
                        mDelayOffClients.Add(clientId, DateTime.Now.Ticks);
                }
            }
            else
            {
                lock (mDelayOffClients)
                {
                    if (mDelayOffClients.ContainsKey(clientId))
                    {
                        mDelayOffClients.Remove(clientId);

                        Invoke(() =>
                        {
                            RenderWindowManager.ShowOrHideMessage(clientId, false);
                        });
                    }
                }
            }
        }

        private void unInitMirror()
        {
            IsMirroring = false;
            ScreenMirrorManager.Instance.Stop();
            ScreenMirrorManager.Instance.OnAction -= Instance_OnAction;
            MirrorSocketServer.Instance.LocalSocketStatusChanged -= Instance_LocalSocketStatusChanged;
            MirrorSocketServer.Instance.DelayOffStateChanged -= Instance_DelayOffStateChanged;
        }

        /// <summary>
        /// Only a not-ready report acts. The client's render window is closed through Invoke. When
        /// the id is non-empty and RenderWindowManager.Index is 0, IsMirroring is cleared and the
        /// main window is shown again asynchronously. The setup page is then shown whenever
        /// IsMirroring is false, including when it was already false before this call.
        /// </summary>
        void Instance_LocalSocketStatusChanged(bool isReady, string clientId)
        {
            if (!isReady)
            {
                Invoke(() =>
                {
                    RenderWindowManager.Close(clientId, false);
                });

                if (!string.IsNullOrEmpty(clientId) && RenderWindowManager.Index == 0)
                {
                    IsMirroring = false;

                    
                    BeginInvoke(() =>
                    {
                        _win.Show();
                    });
                }

                if (!IsMirroring)
                    execGobackSetup();
            }
        }


        /// <summary>
        /// Keeps the first tip: while one is shown, later ones are dropped until HideTip clears it.
        /// </summary>
        private void ShowTip(string v)
        {

            if (IsShowTips)
                return;
            TipsContent = v;
            IsShowTips = true;
        }

        public void HideTip()
        {
            TipsContent = string.Empty;
            IsShowTips = false;
        }

        /// <summary>
        /// dataInfo must be non-null for Begin and audioInfo for AudioPlay; the End, NeedPermission
        /// and BlackList branches do not read either.
        /// </summary>
        void Instance_OnAction(string clientId, ActionTypes actionType, Core.Model.ScreenMirrrorBeginDataInfo dataInfo = null, Core.Model.AudioInfoEntity audioInfo = null)
        {
            _log.I(string.Format("Instance_OnAction: clientId = {0};  ActionType:{1}---:{2}",clientId, actionType, dataInfo));
            if (actionType == ActionTypes.Begin)
            {
                IsMirroring = true;
                Invoke(() =>
                {
                    // A non-null codec_info is what marks the sender as an Apple device for the
                    // render window.
                    bool isAppleDevice = dataInfo.codec_info != null;
                    _log.I("_renderWindow show " + clientId);
                    // _renderWindow holds only the most recently shown window.
                    _renderWindow = RenderWindowManager.Show(clientId, isAppleDevice);
                    _renderWindow.Start(dataInfo);
                    _log.I("_renderWindow show " + clientId + " END");
                });
                // A successful start clears any permission tip still on screen.
                HideTip();

            }
            else if (actionType == ActionTypes.End)
            {
                // 现在只支持一个客户端镜像
                if (ServerManager.HttpServerList.Count == 1)
                {
                    IsMirroring = false;
                    Invoke(() =>
                    {
                        execGobackSetup();
                    });

                    BeginInvoke(() =>
                    {
                        _win.Show();
                    });
                }
            }
            else if (actionType == ActionTypes.NeedPermission)
            {
                ShowTip(ResourceHelper.LoadString("IDS_SCREENMIRROR_NOPERMISSION_TIPS"));
            }
            else if (actionType == ActionTypes.BlackList)
            {
                BeginInvoke(() =>
                {
                    Toast.ShowTips(ResourceHelper.LoadString("IDS_INVALID_APP"), Toast.ToastDuration.Long);
                });

                // The toast is queued with BeginInvoke, so execDisconnect runs without waiting for
                // it to appear.
                execDisconnect();
            }
            else if(actionType == ActionTypes.AudioPlay)
            {
                StartAudio(clientId, audioInfo);
            }
        }

        /// <summary>
        /// Plays one client's audio on its own background thread. TV clients and clients without an
        /// audio data process get none; in that case isAudioOn is cleared under AudioDataManager's
        /// lock. It is cleared again whenever the thread exits, whether playback ended, IsMirroring
        /// turned false or an exception was thrown.
        /// </summary>
        private void StartAudio(string clientId, Core.Model.AudioInfoEntity audioInfo)
        {
            _log.I("StartAudio");
            var audioDataProcess = AudioDataManager.Instance.GetAudioDataProcess(clientId);
            // audioInfo is dereferenced whenever a data process is found, so it must be non-null
            // then.
            if(audioDataProcess == null || audioInfo.type == Core.Model.ClientType.AndroidTV || audioInfo.type == Core.Model.ClientType.AppleTV)
            {
                _log.E("GetAudioDataProcess failed");
                lock (AudioDataManager.Instance.LockObject)
                {
                    AudioDataManager.Instance.isAudioOn = false;
                }
                return;
            }

            Thread audioThread = new Thread(() =>
            {
                _log.E("audio thread start");
                try
                {
                    WaveFormat waveFormat;
                    // Android and iOS send integer PCM described by sampleRate, bitsPerChannel and
                    // channels. Every other type is played as 32-bit IEEE float, and
                    // bitsPerChannel is not used for it.
                    if (audioInfo.type == Core.Model.ClientType.Android || audioInfo.type == Core.Model.ClientType.iOS)
                    {
                        waveFormat = new WaveFormat(audioInfo.sampleRate, audioInfo.bitsPerChannel, audioInfo.channels);
                    }
                    else
                    {
                        waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(audioInfo.sampleRate, audioInfo.channels);
                    }
                    // Both are disposed when the thread leaves, an Init or Play that throws included.
                    using (var waveStream = new RawWaveStream(audioDataProcess, waveFormat))
                    using (WaveOutEvent waveOut = new WaveOutEvent())
                    {
                        waveOut.Init(waveStream);
                        waveOut.Play();
                        // Polls every 500 ms, so playback can run up to half a second after
                        // IsMirroring turns false.
                        while (waveOut.PlaybackState == PlaybackState.Playing && IsMirroring == true)
                        {
                            Thread.Sleep(500);
                        }
                    }
                }
                catch (Exception exc)
                {
                    _log.E($"audio thread Exception: {exc}");
                }
                finally
                {
                    lock (AudioDataManager.Instance.LockObject)
                    {
                        AudioDataManager.Instance.isAudioOn = false;
                    }
                    _log.I("audio thread exit");
                }  
            })
            {
                // A background thread, so it does not keep the process alive at exit.
                Name = $"Audio Thread, ClientId = {clientId}",
                IsBackground = true
            };
            audioThread.Start();
        }
        #endregion

        #region 窗口导航
        public void Navigate(MirrorPageTypes pageType)
        {
        }

        public void Back()
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "NavigateBack");
        } 

        private void addNavigate()
        {
            GoBackSetupCommand = new RelayCommand(execGobackSetup);
        }

        public RelayCommand GoBackSetupCommand { get; set; }

        /// <summary>
        /// Hides any tip and navigates through Invoke; exceptions from either step are logged
        /// rather than thrown, so the event handlers that call this are not interrupted.
        /// </summary>
        private void execGobackSetup()
        {
            try
            {
                IsShowTips = false;
                Invoke(() => { Navigate(MirrorPageTypes.GuideSetup); });
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        } 
        #endregion

        #region  菜单

        private bool _isTopmost;
        public bool IsTopmost
        {
            get { return _isTopmost; }
            set { SetProperty(ref _isTopmost, value); }
        }

        private bool _isShowPopup;
        public bool IsShowPopup
        {
            get { return _isShowPopup; }
            set { SetProperty(ref _isShowPopup, value); }
        }

        private bool _isPopupMore;
        public bool IsPopupMore
        {
            get { return _isPopupMore; }
            set
            {
                // Raises the change only when the value actually differs.
                if (_isPopupMore != value)
                {
                    _isPopupMore = value;

                    OnPropertyChanged("IsPopupMore");

                }
            }
        }

        private double _btnTopMostRoateAngle;
        public double BtnTopMostRoateAngle
        {
            get { return _btnTopMostRoateAngle; }
            set { SetProperty(ref _btnTopMostRoateAngle, value); }
        }

        /// <summary>
        /// Called from the constructor; each command wraps the exec method of the same name.
        /// </summary>
        public void addMenus()
        {
            FaqCommand = new RelayCommand(execFaq);
            FeedbackCommand = new RelayCommand(execFeedback);
            SettingCommand = new RelayCommand(execSettings);
            EllemexMarketCommand = new RelayCommand(execMarket);
            AboutCommand = new RelayCommand(execAbout);
            ActiveCommand = new RelayCommand(execActive);
            USBCommand = new RelayCommand(execUSB);
            DisconnectCommand = new RelayCommand(execDisconnect);
        }

        public RelayCommand<object> PinCommand { get; set; }

        public RelayCommand FaqCommand { get; set; }

        public RelayCommand FeedbackCommand { get; set; }

        public RelayCommand SettingCommand { get; set; }

        public RelayCommand EllemexMarketCommand { get; set; }

        public RelayCommand NordAdsCommand { get; set; }

        public RelayCommand AboutCommand { get; set; }

        public RelayCommand ADCommand { get; set; }

        public RelayCommand ActiveCommand { get; set; }

        public RelayCommand DisconnectCommand { get; set; }

        public RelayCommand USBCommand { get; set; }

        /// <summary>
        /// Toggles topmost and flips the pin button angle between 0 and -45 degrees, then writes
        /// the choice to the settings and saves it at once.
        /// </summary>
        private void execPin(object parm)
        {
            IsTopmost = !IsTopmost;
            if (BtnTopMostRoateAngle != 0)
                BtnTopMostRoateAngle = 0;
            else
                BtnTopMostRoateAngle = -45;
            AnalyticsHelper.TrackEvent("MainWindow", "PIN", IsTopmost);
            SettingManager.Instance.Data.IsMirrorTopMost = IsTopmost;
            SettingManager.Instance.Save();
        }

        private bool canExecPin(object parm)
        {
            return true;
        }

        /// <summary>
        /// Process.Start with a URL opens it in the system's default handler; a failure is logged
        /// instead of thrown.
        /// </summary>
        private void execFaq()
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "ShowHelp");
            try
            {
                System.Diagnostics.Process.Start(ConstantValues.HelpUrl);
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }

        private void execFeedback()
        {
            MirrorFeedbackWindowManager.Show();
        }

        private void execSettings()
        {
            MirrorSettingDialogManager.Show();
            IsPopupMore = false;
            AnalyticsHelper.TrackEvent("MainWindow", "Setting", string.Empty, "0");
        }

        private void execMarket()
        {
            try
            {
                System.Diagnostics.Process.Start(ConstantValues.EllemexMarketUrl);
            }
            catch (Exception e)
            {
                _log.E(e);
            }

            AnalyticsHelper.TrackEvent("MainWindow", "EllemexAccount", string.Empty, "0");
        }

        private void execAbout()
        {
            // Each call opens a new modeless About window, centred on the application's main
            // window.
            new AboutWindow() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner }.Show();
        }

        private void execAD()
        {

        }

        private void execActive()
        {
            new ActiveWindow() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner }.Show();
        }

        private void execUSB()
        {
            Navigate(MirrorPageTypes.USBSetup);
        }

        private void execDisconnect()
        {
        }

        #endregion

    }
}
