/*
 * Code-behind for a WPF page that creates its view model with a reference to itself, binds it as
 * the page's DataContext and records a page view. The two tab handlers only send analytics click
 * events.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using CalraRio.View.SingleMirror;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using GarroTra.View;
using GarroTra.View.SingleMirror;
using GarroTra.ViewModel;

namespace CalraRio.View.SingleMirror
{
    /// <summary>
    /// PageSetup.xaml 的交互逻辑
    /// </summary>
    public partial class PageSetup : Page
    {
        MainSetupPageViewModel _mainSetupPageViewModel; 

        public PageSetup()
        {
            InitializeComponent();
            // The view model reads this page's Dispatcher in its constructor, so it is created
            // after InitializeComponent and before the DataContext is assigned.
            _mainSetupPageViewModel = new MainSetupPageViewModel(this);
            DataContext = _mainSetupPageViewModel;
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.MainSetupPage); 
        }

        private void TabItemPhoneToPC_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent(AnalyticsHelper.Categories.MainSetupPage, "ClickMenu", "ScreenMirror", "0");
        }

        private void TabItemPCToTV_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent(AnalyticsHelper.Categories.MainSetupPage, "ClickMenu", "FileTransfer", "0");
        }

        private void hyperLinkApp_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
