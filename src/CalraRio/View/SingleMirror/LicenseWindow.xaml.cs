/*
 * Shows the license agreement before first use, and any close of this window ends the whole
 * application through the Closed handler. Start saves the agreement, releases the embedded files,
 * launches the updater elevated with -l and the assembly path, and then quits. The other handlers
 * open links, minimize, drag the window or confirm closing through a dialog.
 */
using CalraRio.Core.Remote;
using GarroTra;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using GarroTra.View.Dialog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraRio.View.SingleMirror
{
    /// <summary>
    /// LicenseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LicenseWindow : Window
    {
        private Log _log = new Log(nameof(LicenseWindow));
        private LicenseWindowViewModel _licenseWindowViewModel;

        public LicenseWindow()
        {
            // Attached before InitializeComponent, so closing the window by any route shuts the
            // app down.
            Closed += (s, e) => { App.Current.Shutdown(); };
            InitializeComponent();
            _licenseWindowViewModel = new LicenseWindowViewModel(this);
            DataContext = _licenseWindowViewModel;

            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.LicenseWindow);
        }

        private void linkPolicy_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackSimpleEvent("LicenseWindow", "NavigatePolicy");
            this.navigate("https://www.vendor.example/license/privacy.html");
        }

        private void linkLicense_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackSimpleEvent("LicenseWindow", "NavigateLicense");
            this.navigate("https://www.vendor.example/license/terms.html");
        }

        /// <summary>
        /// Opens the URL through the shell; any failure is swallowed, so the user gets no feedback.
        /// </summary>
        private void navigate(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch { }

        }

        /// <summary>
        /// Does nothing unless the checkbox is checked, and a null state counts as unchecked. This
        /// is the same handoff as App.LaunchByInstall, except that a failed release or a missing
        /// updater returns here and leaves the window open.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckBoxLicense.IsChecked ?? false)
            {
                return;
            }
            AnalyticsHelper.TrackSimpleEvent("LicenseWindow", "AgreeLicense");
            SettingManager.Instance.Data.IsAgreeLicense = true;
            SettingManager.Instance.Save();

            var currentAssembly = Assembly.GetExecutingAssembly();
            string releaseTemp = Path.Combine(ConstantValues.AppDataTemp, "Embedded");
            try
            {
                AssemblyHelper.ReleaseFiles(currentAssembly, releaseTemp, "GarroTra.Resources.Embedded.");
            }
            catch (Exception ex)
            {
                _log.E(ex);
                return;
            }

            string path = currentAssembly.Location;
            string updater = Path.Combine(releaseTemp, "GarroTra.Updater.exe");
            if (!File.Exists(updater)) return;
            var psi = new ProcessStartInfo(updater);
            psi.Verb = "runas";
            psi.CreateNoWindow = true;
            psi.Arguments = $"-l \"{path}\"";
            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
            App.Current.Shutdown();

        }


       

        private void close_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackSimpleEvent("LicenseWindow", "CloseWindow");
            // The app quits only when the dialog returns true; cancelling leaves the license
            // window up.
            CloseDialog closeDialog = new CloseDialog("");

            closeDialog.Owner = this;
            closeDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (closeDialog.ShowDialog() == true)
            {
                Close();
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// Lets the window be dragged by its surface while the left button is held.
        /// </summary>
        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackSimpleEvent("MainWindow", "MinWindow");
            this.WindowState = WindowState.Minimized;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(ConstantValues.ShortDownloadUrl);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the view model's IsStartBtnEnable in step with the checkbox, where a null state
        /// disables the button.
        /// </summary>
        private void CheckBoxLicense_Click(object sender, RoutedEventArgs e)
        {
            _licenseWindowViewModel.IsStartBtnEnable = CheckBoxLicense.IsChecked ?? false;
        }
    }
}
