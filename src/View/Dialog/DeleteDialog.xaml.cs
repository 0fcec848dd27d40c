/*
 * Delete confirmation dialog that returns true for OK, false for Cancel and null for the close
 * button through DialogResult, sends no analytics and activates its owner once closed.
 */
using System;
using System.Windows;
using GarroTra.Utility;
using GarroTra.View.Dialogs;

namespace GarroTra.View.Dialog
{
    /// <summary>
    /// DeleteDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteDialog 
    {
        public DeleteDialog(string content = "")
        {
            InitializeComponent();
            // Only the exact empty string keeps the markup text, so the default argument is
            // skipped, but a null argument is still assigned.
            if (content != string.Empty)
            {
                dialogContent.Text = content;
            }
            OkButton.Focus();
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

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = null;
            Close();
        }
    }
}
