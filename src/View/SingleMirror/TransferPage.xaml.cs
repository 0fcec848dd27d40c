using System;
using System.Windows;
using System.Windows.Controls;
using GarroTra.ViewModel;

namespace GarroTra.View.SingleMirror
{
    /// <summary>File transfer: paired phones, what they sent, and what is queued for them.</summary>
    public partial class TransferPage : Page
    {
        public static Action ShowHomePageAction;

        public TransferPage()
        {
            InitializeComponent();
            DataContext = new TransferPageViewModel();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ShowHomePageAction?.Invoke();
        }
    }
}
