/*
 * Renders OriginalText as inline runs, making the segments between "(b)" and "(/b)" markers bold.
 * The inlines are rebuilt when the control loads, and again whenever a binding target update on it
 * is reported.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace GarroTra.CustomControl
{
    public class BoldTextBlock : TextBlock
    {
        public static DependencyProperty OriginalTextProperty = DependencyProperty.Register("OriginalText", typeof(string), typeof(BoldTextBlock), new PropertyMetadata(""));

        public BoldTextBlock()
        {
            Loaded += BoldTextBlock_Loaded;
            // TargetUpdated is raised only for bindings that set NotifyOnTargetUpdated, so later
            // OriginalText changes redraw only through such a binding.
            TargetUpdated += BoldTextBlock_TargetUpdated;
        }

        private void BoldTextBlock_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            BoldTextBlock_Loaded(null, null);
        }

        private void BoldTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(OriginalText))
            {
                this.Inlines.Clear();
                return;
            }
            var texts = OriginalText?.Split(new string[] { "(b)", "(/b)" }, System.StringSplitOptions.None);
            if (texts == null)
            {
                return;
            }
            // Both markers split alike and boldness simply alternates by segment: "a(b)c(/b)d"
            // gives a, bold c, d, and a text starting with a marker gets an empty first plain run.
            bool isBold = false;
            this.Inlines.Clear();
            foreach (var item in texts)
            {
                if (isBold)
                {
                    this.Inlines.Add(new Bold(new Run(item)));
                }
                else
                {
                    this.Inlines.Add(new Run(item));
                }
                isBold = !isBold;
            }
        }

        public string OriginalText
        {
            get { return (string)GetValue(OriginalTextProperty); }
            set { SetValue(OriginalTextProperty, value); }
        }
    }
}
