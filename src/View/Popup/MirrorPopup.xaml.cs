/*
 * Shows a quality popup while the pointer hovers over the quality button, and records a page view
 * when the control is created. Leaving the button closes the popup unless the pointer has moved
 * into the popup itself, and leaving the popup always closes it. This lets the user move from the
 * button into the popup without it disappearing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarroTra.Core.Remote;
using System.Windows.Threading;

namespace GarroTra.View.Popup
{
    /// <summary>
    /// MirrorPopup.xaml 的交互逻辑
    /// </summary>
    public partial class MirrorPopup : UserControl
    {
        #region Constructors
        public MirrorPopup()
        {
            InitializeComponent();
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.MirrorPopup);

            this.btnQuality.MouseEnter += BtnQuality_MouseEnter;
            this.btnQuality.MouseLeave += BtnQuality_MouseLeave;
            this.popQuality.MouseLeave += PopQuality_MouseLeave;
        }

        private void PopQuality_MouseLeave(object sender, MouseEventArgs e)
        {
            this.popQuality.IsOpen = false;
        }

        private void BtnQuality_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.popQuality.IsMouseOver)
                this.popQuality.IsOpen = false;
        }

        private void BtnQuality_MouseEnter(object sender, MouseEventArgs e)
        {
            this.popQuality.IsOpen = true;
            // Focus moves to the button each time the popup opens.
            this.btnQuality.Focus();
        }
        #endregion
    }
}
