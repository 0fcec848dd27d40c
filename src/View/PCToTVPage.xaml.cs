/*
 * Hosts the mirror-to-TV flow in a frame, showing one sub-page for each MirrorUIStatus and
 * reporting every status shown to analytics. The view model gets this page so that it can call
 * Navigate, and both the page and the frame's sub-pages use that view model as their data context.
 * When a connection fails, a worker thread probes the target TV over HTTP and sends the result
 * with the network details as user data. A static ShowHomePageAction lets the hyperlink return to
 * the home page through whatever handler is registered.
 */
using GarroTra.Core.Remote;
using GarroTra.ViewModel;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Remote;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GarroTra.Core.Model;
using System.Net;
using GarroTra.Utilities;
using GarroTra.Service;
using System.IO;
using System.Threading.Tasks;

namespace GarroTra.View
{
    /// <summary>
    /// PCToTVPage.xaml 的交互逻辑
    /// </summary>
    public partial class PCToTVPage : Page
    {

        /// <summary>
        /// Created in the constructor and shared with every page loaded into the frame.
        /// </summary>
        private PCToTVPageViewModel pcToTVPageViewModel;
        /// <summary>
        /// Static, so one registered handler serves every instance; HomePageViewModel.initWiFi adds
        /// its handler here.
        /// </summary>
        public static Action ShowHomePageAction;
        /// <summary>
        /// Maps each status to a relative page URI; a status without an entry makes Navigate's
        /// lookup throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<MirrorUIStatus, string> pages = new Dictionary<MirrorUIStatus, string>
        {
            {MirrorUIStatus.Searching, @"\View\MirrorToTV\SearchTV.xaml"},
            {MirrorUIStatus.NoDevice, @"\View\MirrorToTV\NoDevice.xaml"},
            {MirrorUIStatus.ReadyForMirror, @"\View\MirrorToTV\ReadyForMirror.xaml"},
            {MirrorUIStatus.Mirroring, @"\View\MirrorToTV\Mirroring.xaml"},
            {MirrorUIStatus.FailToConnect, @"\View\MirrorToTV\FailToConnect.xaml"},
            {MirrorUIStatus.Connecting, @"\View\MirrorToTV\Connecting.xaml"}
        };

        public PCToTVPage()
        {
            InitializeComponent();

            // The view model is created before the handlers are attached, since they and Navigate
            // use it.
            pcToTVPageViewModel = new PCToTVPageViewModel(this);
            this.DataContext = pcToTVPageViewModel;
            // Content loaded into a WPF Frame does not inherit the frame's DataContext, so it is
            // copied after each load and whenever the frame's own context changes.
            frame.LoadCompleted += Frame_LoadCompleted;
            frame.DataContextChanged += Frame_DataContextChanged;
            // The view model is shut down when the dispatcher shuts down.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FromPCModePage);
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            pcToTVPageViewModel.UnInit();
        }

        private void Frame_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateFrameDataContext(sender, null);
        }

        private void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            UpdateFrameDataContext(sender, e);
        }

        /// <summary>
        /// Returns early when the frame is still empty or holds content that is not a
        /// FrameworkElement.
        /// </summary>
        private void UpdateFrameDataContext(object sender, NavigationEventArgs e)
        {

            var fe = frame.Content as FrameworkElement;
            if (fe == null)
            {
                return;
            }
            fe.DataContext = frame.DataContext;
        }

        /// <summary>
        /// Loads the sub-page first and then reports the status, so each call to Navigate is logged
        /// as a page view.
        /// </summary>
        public void Navigate(MirrorUIStatus mirrorUIStatus)
        {
            frame.Navigate(new Uri(pages[mirrorUIStatus], UriKind.Relative));
            // Sound stays on only while mirroring; every other status turns it off.
            if (mirrorUIStatus != MirrorUIStatus.Mirroring && pcToTVPageViewModel != null)
            {
                pcToTVPageViewModel.IsPlaySound = false;
            }

            ReportStatus(mirrorUIStatus);
        }

        public  void ReportStatus(MirrorUIStatus mirrorUIStatus)
        {

            //searching nodevice readyformirror  connecting faitoconnect

            switch (mirrorUIStatus)
            {
                case MirrorUIStatus.Connecting:
                    AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PCToTVConnectingPage);

                    break;
                // The HTTP GET to the TV blocks until it completes or times out, so the report
                // runs on a worker thread and the UI does not stall.
                case MirrorUIStatus.FailToConnect:
                    AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PCToTVFailToConnect);

                    Task.Run(() =>
                    {
                        // Falls back to the network name when no Wi-Fi name is found, as
                        // HomePageViewModel does.
                        string ssid = NetworkUtils.GetWiFiName();
                        if (string.IsNullOrEmpty(ssid))
                        {
                            ssid = NetworkUtils.GetNetworkName();
                        }
                        // The probe always uses port 6001 rather than the target's stored port;
                        // with no target the URL has no host and the request fails.
                        string targetUrl = "http://" + MirrorManager.Instance.Service.targetInfo?.Host + ":6001";

                        string rspContent = string.Empty;
                        try
                        {
                            // The request fails for a refused connection, a timeout or an error
                            // status, and the exception message then stands in for the response
                            // body.
                            HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(targetUrl);
                            using (HttpWebResponse response = (HttpWebResponse)myReq.GetResponse())
                            {
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    rspContent = reader.ReadToEnd();
                                }
                                response.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            rspContent = ex.Message;
                        }

                        // Sends the local host, the target's host, SSID, type, manual flag and
                        // client version, along with the probe result; null parts of targetInfo
                        // are passed as null.
                        UserDataCollection.Instance.SendUserData(UserDataType.FailToConnectTV,
                            pcToTVPageViewModel.Host,
                            MirrorManager.Instance.Service.targetInfo?.Host,
                            ssid,
                            MirrorManager.Instance.Service.targetInfo?.SSID,
                            MirrorManager.Instance.Service.targetInfo?.DeviceType,
                            MirrorManager.Instance.Service.targetInfo?.IsAddManually,
                            MirrorManager.Instance.Service.targetInfo?.ClientInfo?.version,
                            rspContent);
                    });

                    break;
                case MirrorUIStatus.Mirroring:
                    AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PCToTVMirroring);

                    break;
                case MirrorUIStatus.NoDevice:
                    AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PCToTVNoDevice);

                    break;
                case MirrorUIStatus.ReadyForMirror:
                    AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PCToTVReadyForMirror);

                    break;
                case MirrorUIStatus.Searching:
                    AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PCToTVSearchTV);

                    break;
            }
        }

        public void GoBack()
        {
            // Steps back in the frame's journal rather than choosing a page by status.
            frame.GoBack();
        }

        /// <summary>
        /// Does nothing when no handler is registered on ShowHomePageAction.
        /// </summary>
        private void Hyperlink_Click_Navigate(object sender, RoutedEventArgs e)
        {
            ShowHomePageAction?.Invoke();
        }
    }
}
