/*
 * Pairing confirmation dialog showing caller-supplied text, returning true, false or null through
 * DialogResult for OK, Cancel or the close button. Opening and each choice are reported to
 * analytics, and the owner window is activated again on close.
 */
using System;
using System.Windows;
using GarroTra.Core.Remote;
using GarroTra.CustomControl;
using GarroTra.Utility;
using GarroTra.View.Dialogs;

namespace GarroTra.View.Dialog
{
    /// <summary>
    /// PairDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PairDeviceDialog
    {
       
        public PairDeviceDialog(string content)
        {
            InitializeComponent();
            OkButton.Focus();
            // The text is assigned without a check, so the caller's string replaces the markup
            // text even when it is empty.
            pairDevice.Text = content;
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.PairDeviceDialog);
        }

        protected override void OnClosed(EventArgs e)
        {
            Owner?.Activate();
            base.OnClosed(e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent("Dialog", "CloseWindow",true);
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent("Dialog", "CloseWindow", false);
            DialogResult = false;
            Close();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent("Dialog", "CloseWindow", false);
            DialogResult = null;
            Close();
        }
    }
}
