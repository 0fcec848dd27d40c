/*
 * Shows a message box titled with the product name on the UI thread, owned by the main window
 * while that window is visible; Instance is the shared object callers use.
 */
using System.Windows;

namespace GarroTra.Service
{
    public class MessageBoxService
    {
        public static MessageBoxService Instance { get; } = new MessageBoxService();

        /// <summary>Shows the message over the main window, from any thread.</summary>
        public void Show(string message)
        {
            // Invoke is synchronous, so the calling thread waits until the box is closed.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var owner = Application.Current.MainWindow;
                if (owner != null && owner.IsVisible)
                {
                    MessageBox.Show(owner, message, ConstantValues.ProductName);
                }
                else
                {
                    MessageBox.Show(message, ConstantValues.ProductName);
                }
            });
        }
    }
}
