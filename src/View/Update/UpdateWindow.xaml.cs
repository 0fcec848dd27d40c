/*
 * Runs the update window, derived from CommonWindow, which records a page view when it is built.
 * The window can be dragged by a grid and minimized by a button.
 */
using GarroTra.View.Dialogs;
using System.Windows;
using System.Windows.Input;
using GarroTra.Core.Remote;

namespace GarroTra.View.Update
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : CommonWindow
    {
        public UpdateWindow()
        {
            InitializeComponent();
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.UpdateWindow);
        }
        

        #region Event Handlers

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the button is pressed, because it throws otherwise.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        #endregion
    }
}
