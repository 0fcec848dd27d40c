/*
 * Confirmation dialog whose DialogResult is true for OK, false for Cancel and null for the close
 * button. Opening and each choice are reported to analytics, and closing activates the owner
 * window again.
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
    /// CloseDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CloseDialog
    {
        public CloseDialog(string text = "")
        {
            InitializeComponent();
            OkButton.Focus();

            // A null or empty argument leaves the content element as defined in the markup; given
            // text is also repeated in full as the tooltip.
            if (!string.IsNullOrEmpty(text))
            {
                content.Text = text;
                content.ToolTip = text;
            }
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.CloseDialog);
        }
        protected override void OnClosed(EventArgs e)
        {
            Owner?.Activate();
            base.OnClosed(e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent("Dialog", "CloseWindow", true);
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackEvent("Dialog", "CloseWindow",false);
            DialogResult = false;
            Close();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            // Analytics records this the same way as Cancel, with a false flag, while DialogResult
            // is left null.
            AnalyticsHelper.TrackEvent("Dialog", "CloseWindow", false);
            DialogResult = null;
            Close();
        }
    }
}
