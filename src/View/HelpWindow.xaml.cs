/*
 * Shows help in a window hosting a browser control that displays a local HTML page from the app
 * data config folder. The page is chosen by UI language and can be opened at an index. The
 * constructor binds a HelpWindowViewModel, shows the version and loads the page; ReLoad can then
 * navigate the same window again. The title border drags the window, the more button toggles the
 * view model's popup flag, and close returns focus to the owner.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GarroTra.Core;
using GarroTra.Core.Remote;
using GarroTra.View.Dialogs;
using GarroTra.ViewModel;

namespace GarroTra.View
{
    /// <summary>
    /// HelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWindow : Window
    {
        private HelpWindowViewModel _helpWindowViewModel;

        public HelpWindow(int index = 0)
        {
            InitializeComponent();
            _helpWindowViewModel = new HelpWindowViewModel(this);
            DataContext = _helpWindowViewModel;
            versionInfo.Text = "v" + Assembly.GetCallingAssembly().GetName().Version.ToString();
            ReLoad(index);
        }

        public void ReLoad(int index = 0)
        {
            // Any failure building the URI or setting the source is swallowed, leaving the current
            // page shown.
            try
            {
                // Both Chinese UI languages use the Chinese page; every other language gets the
                // English one.
                string lang = ConstantValues.CurrentUILanguage == "zh_CN" || ConstantValues.CurrentUILanguage == "zh_TW"
                    ? "index-chs"
                    : "index-en";
                string url = "file:///" + ConstantValues.AppDataConfig.Replace("\\", "/") + "/inapp/" + lang + ".html" + (index == 0 ? "" : string.Format("?index={0}", index));
                web.Source = new Uri(url);
            }
            catch
            {
            }
        }

        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            window.Activate();
            window.Show();
            // DragMove requires the left button to be down and throws otherwise, hence the state
            // check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {
            // Flipping the bound flag opens or closes the more-menu popup.
            _helpWindowViewModel.IsPopupMore = !_helpWindowViewModel.IsPopupMore;
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Owner.Focus();
        }

    }
}
