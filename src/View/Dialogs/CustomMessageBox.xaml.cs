/*
 * Code-behind of a yes/no dialog with settable text; only OK sets DialogResult, so closing any
 * other way makes ShowDialog return false.
 */
using System.Windows;

namespace GarroTra.View.Dialogs
{
    /// <summary>Asks a yes/no question: OK gives true, Cancel false.</summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => tbText.Text;
            set => tbText.Text = value;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes a window opened with ShowDialog.
            DialogResult = true;
        }
    }
}
