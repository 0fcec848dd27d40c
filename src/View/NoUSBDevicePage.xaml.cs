/*
 * A page that records an analytics page view when built; its text button returns to the previous
 * page in the navigation history.
 */
using GarroTra.Core.Remote;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GarroTra.View
{
    /// <summary>
    /// NoUSBDevicePage.xaml 的交互逻辑
    /// </summary>
    public partial class NoUSBDevicePage : Page
    {
        public NoUSBDevicePage()
        {
            InitializeComponent();

            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.NoUSBDevicePage);
        }

        private void TextButton_Click(object sender, RoutedEventArgs e)
        {
            // Without this check, GoBack would throw when there is no back entry; as written, the
            // click then does nothing.
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }
    }
}
