using System;
using System.Windows;
using System.Windows.Controls;
using GarroTra.ViewModel;

namespace GarroTra.View.SingleMirror
{
    /// <summary>Phone to PC: the pairing QR code, the network name and this PC's address.</summary>
    public partial class WiFiModeGuide : Page
    {
        public static Action ShowHomePageAction;

        public WiFiModeGuide()
        {
            InitializeComponent();
            DataContext = new WiFiModeViewModel();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ShowHomePageAction?.Invoke();
        }
    }
}
