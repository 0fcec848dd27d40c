/*
 * A TextBox that inserts a line break at the caret when Enter is pressed with exactly Ctrl or
 * exactly Alt held. It also carries placeholder text, margin and brush settings plus an
 * AcceptReturn flag as dependency properties for bindings to use. Other keys and modifier
 * combinations go to the normal TextBox handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class PlaceHolderTextBox : TextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var mods = e.KeyboardDevice.Modifiers;

            // Modifiers is compared for equality, so Ctrl+Shift+Enter or Ctrl+Alt+Enter falls
            // through to the base handling.
            if (mods == ModifierKeys.Control || mods == ModifierKeys.Alt)
            {
                // Under Alt, Enter arrives as Key.System with the key itself in SystemKey.
                if (e.Key == Key.Enter || e.Key == Key.Return || e.SystemKey == Key.Enter)
                {
                    // Example with the Windows newline "\r\n": Text "ab" with the caret at 1
                    // becomes "a\r\nb", and the caret moves to 1 + 2 = 3, just after the break.
                    var idx = this.CaretIndex;
                    var newText = this.Text.Substring(0, idx) + Environment.NewLine + this.Text.Substring(idx);
                    this.Text = newText;
                    this.CaretIndex = idx + Environment.NewLine.Length;
                    // Marking the event handled and returning skips the base handler, so the
                    // TextBox does not process the same Enter again.
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        #region dependency properties
        public static readonly DependencyProperty PlaceHolderMarginProperty =
            DependencyProperty.Register("PlaceHolderMargin", typeof(Thickness), typeof(PlaceHolderTextBox),
            new PropertyMetadata(new Thickness(0)));
        public Thickness PlaceHolderMargin
        {
            get { return (Thickness)GetValue(PlaceHolderMarginProperty); }
            set { SetValue(PlaceHolderMarginProperty, value); }
        }

        /// <summary>
        /// This is separate from the inherited TextBox.AcceptsReturn; setting one leaves the other
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty AcceptReturnProperty =
            DependencyProperty.Register("AcceptReturn", typeof(bool), typeof(PlaceHolderTextBox),
            new PropertyMetadata(false));
        public bool AcceptReturn
        {
            get { return (bool)GetValue(AcceptReturnProperty); }
            set { SetValue(AcceptReturnProperty, value); }
        }

        public static readonly DependencyProperty PlaceHolderProperty =
            DependencyProperty.Register("PlaceHolder", typeof(string), typeof(PlaceHolderTextBox),
            new PropertyMetadata(string.Empty));
        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        public static readonly DependencyProperty PlaceHolderForegroundProperty =
            DependencyProperty.Register("PlaceHolderForeground", typeof(Brush), typeof(PlaceHolderTextBox));
        public Brush PlaceHolderForeground
        {
            get { return (Brush)GetValue(PlaceHolderForegroundProperty); }
            set { SetValue(PlaceHolderForegroundProperty, value); }
        }
        #endregion
    }
}
