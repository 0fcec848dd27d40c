/*
 * A user control that wraps an inner textBox and a placeholder element. Typed text flows one way
 * here: textBox_TextChanged shows the placeholder only while the inner text is empty, copies the
 * inner text into the Text property and re-raises TextChanged. Ctrl+Enter or Shift+Enter inserts a
 * line break into Text at the inner caret, and MaxLength and AcceptsReturn read and write the
 * inner box directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GarroTra.CustomControl
{
    /// <summary>
    /// Interaction logic for TextBoxWithPlaceHolder.xaml
    /// </summary>
    public partial class TextBoxWithPlaceHolder : UserControl
    {
        public string PlaceHolder { get; set; } = string.Empty;

        public TextBoxWithPlaceHolder()
        {
            InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;

            // PreviewKeyDown tunnels, so this handler sees Enter before the inner textBox does and
            // can mark it handled.
            this.PreviewKeyDown += TextBoxWithPlaceHolder_PreviewKeyDown;
        }

        private void TextBoxWithPlaceHolder_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var mods = e.KeyboardDevice.Modifiers;

            if (mods == ModifierKeys.Control || mods == ModifierKeys.Shift)
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    var idx = this.textBox.CaretIndex;
                    var newText = this.Text.Substring(0, idx) + Environment.NewLine + this.Text.Substring(idx);
                    this.Text = newText;
                    this.textBox.CaretIndex = idx + Environment.NewLine.Length;
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        public event TextChangedEventHandler TextChanged;

        public static readonly DependencyProperty TextProperty
                     = DependencyProperty.Register("Text",
                                     typeof(string), typeof(TextBoxWithPlaceHolder), new PropertyMetadata(string.Empty, textPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void textPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
        }
        /// <summary>
        /// This is a plain CLR wrapper, not a dependency property, so it cannot be the target of a
        /// binding; the same holds for AcceptsReturn.
        /// </summary>
        public int MaxLength
        {
            get { return this.textBox.MaxLength; }
            set { this.textBox.MaxLength = value; }
        }

        public static readonly DependencyProperty TextWrappingProperty =
          DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBoxWithPlaceHolder), new PropertyMetadata(TextWrapping.Wrap));
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public bool AcceptsReturn
        {
            get { return this.textBox.AcceptsReturn; }
            set { this.textBox.AcceptsReturn = value; }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox.Text))
            {
                this.placeHolder.Visibility = Visibility.Visible;
            }
            else
            {
                this.placeHolder.Visibility = Visibility.Collapsed;
            }
            this.Text = this.textBox.Text;
            // Subscribers get the inner TextBox as sender, not this control.
            this.TextChanged?.Invoke(sender, e);
        }

        public void Clear()
        {
            // Clearing the inner box raises its TextChanged, which shows the placeholder and sets
            // Text to empty.
            this.textBox.Clear();
        }

        public void ScrollToEnd()
        {
            this.textBox.ScrollToEnd();
        }
    }
}
