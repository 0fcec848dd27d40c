/*
 * Shows the about dialog. On construction it records an analytics page view and writes the calling
 * assembly's version into the version text; its hyperlink opens the short download address through
 * the shell.
 */
using System;
using System.Reflection;
using System.Windows;
using GarroTra.View.Dialogs;

namespace GarroTra.View
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : CommonWindow
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            Core.Remote.AnalyticsHelper.TrackPageView(Core.Remote.AnalyticsHelper.Screens.About);
            this.tbVersion.Text = Assembly.GetCallingAssembly().GetName().Version.ToString();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start hands the address to the shell's default handler, and the empty
                // catch stops a launch failure from escaping the click handler.
                System.Diagnostics.Process.Start(ConstantValues.ShortDownloadUrl);
            }
            catch
            {
            }
        }
    }
}
