/*
 * Defines the home page, whose view model gets initWiFi when the page loads and unInitWiFi when it
 * unloads, so the two calls pair up each time the page enters and leaves the visual tree. The
 * three feature tiles' preview mouse-down handlers each send a button-click event, with its own
 * fixed identifier, to the UserDataCollection singleton.
 */
using System.Windows;
using System.Windows.Controls;
using CalraRio.Core.Remote;

namespace GarroTra.View
{
    /// <summary>
    /// HomePage.xaml 的交互逻辑
    /// </summary>
    public partial class HomePage : Page
    {
        private HomePageViewModel _homePageViewModel;
        public HomePage()
        {
            this.InitializeComponent();
            _homePageViewModel = new HomePageViewModel(this);
            DataContext = _homePageViewModel;
            Loaded += this.HomePage_Loaded;
            Unloaded += this.HomePage_Unloaded;
        }

        private void HomePage_Unloaded(object sender, RoutedEventArgs e)
        {
             // Runs on every unload, matching each initWiFi call made on load.
             _homePageViewModel.unInitWiFi();
        }

        private void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            _homePageViewModel.initWiFi();
        }

        /// <summary>
        /// Preview events tunnel from the root, so the press is recorded before child controls
        /// handle it, even if they mark it handled.
        /// </summary>
        private void MirrorScreen_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UserDataCollection.Instance.SendUserData(UserDataType.ButtonClickEvent, new object[] { "mirror_screen_from_phone" });
        }

        private void ScreenMirror_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UserDataCollection.Instance.SendUserData(UserDataType.ButtonClickEvent, new object[] { "mirror_screen_from_pc" });
        }

        /// <summary>
        /// The identifier string is the only thing that distinguishes this tile's event from the
        /// other two.
        /// </summary>
        private void FileTransfer_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UserDataCollection.Instance.SendUserData(UserDataType.ButtonClickEvent, new object[] { "file_transfer" });
        }

    }
}
