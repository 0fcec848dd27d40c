/*
 * Shows a QR code image whose path is bound through a small view model. It closes on a left mouse
 * press or when QRCodeScanControlRouteHandler raises its static PairDevicePopup event. Moving the
 * dialog moves its owner to the same position. The static subscription is removed on Unloaded so
 * the event does not keep holding this dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GarroTra.Core.LocalServer;
using GarroTra.ViewModel;
using Application = System.Windows.Application;
using WpfMouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using WpfMouseButtonState = System.Windows.Input.MouseButtonState;

namespace GarroTra.View.Dialogs
{
    /// <summary>
    ///     QRCodeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class QRCodeDialog
    {
        private QRCodeDialogViewModel _viewModel;

        public QRCodeDialog(string imagePath)
        {
            InitializeComponent();
            _viewModel = new QRCodeDialogViewModel(imagePath);
            DataContext = _viewModel;
            Loaded += QRCodeDialog_Loaded;
            Unloaded += QRCodeDialog_Unloaded;
        }


        private void QRCodeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            MouseLeftButtonDown += QRCodeDialog_MouseLeftButtonDown;
            LocationChanged += QRCodeDialog_LocationChanged;
            QRCodeScanControlRouteHandler.PairDevicePopup += QRCodePairDevice;
        }

       

        private void QRCodeDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            QRCodeScanControlRouteHandler.PairDevicePopup -= QRCodePairDevice;
        }

        private void QRCodeDialog_LocationChanged(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                // This copies the dialog's top-left corner onto the owner; with no owner, nothing
                // moves.
                Owner.Left = Left;
                Owner.Top = Top;
            }
        }

        private void QRCodeDialog_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == WpfMouseButtonState.Pressed)
            {
                Close();
            }
        }

        private void QRCodePairDevice()
        {
            // Close runs through the dialog's dispatcher, so the event may be raised from any
            // thread. Invoke blocks that thread until the close has finished.
            Dispatcher.Invoke(() =>
            {
                Close();
            });
        }
    }

    /// <summary>
    /// This view model exposes the image path as QRCode and stores it through the base SetProperty.
    /// </summary>
    public class QRCodeDialogViewModel:ViewModelBase
    {
        private string _qrCode;
        public string QRCode
        {
            get { return _qrCode; }
            set { SetProperty(ref _qrCode, value); }
        }

        public QRCodeDialogViewModel(string imagePath)
        {
            QRCode = imagePath;
        }
    }
}
