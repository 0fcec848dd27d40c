/*
 * Notice dialog that shows a device name and offers only OK (DialogResult true) and close (null).
 * It takes its title bar and buttons from CommonWindow and activates its owner once closed.
 */
using System;
using System.Windows;
using GarroTra.CustomControl;
using GarroTra.Utility;
using GarroTra.View.Dialogs;

namespace GarroTra.View.Dialog
{
    /// <summary>
    /// PairRefuseDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PairRefuseDialog  : CommonWindow
    {
        public PairRefuseDialog( string name)
        {
            InitializeComponent();
                OkButton.Focus();
                deviceName.Text = name;

        }
        protected override void OnClosed(EventArgs e)
        {
            Owner?.Activate();
            base.OnClosed(e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = null;
            Close();
        }
    }
}
