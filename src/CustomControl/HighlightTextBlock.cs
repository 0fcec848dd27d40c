/*
 * TextBlock that, once loaded, rebuilds its inlines so that each literal occurrence of Pattern
 * becomes a separate run painted with HighlightColor, while the rest stays plain. Pattern has no
 * change callback and HighlightColor is a plain CLR property, so only values present when Loaded
 * fires are applied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class HighlightTextBlock : TextBlock
    {
        public static readonly DependencyProperty PatternProperty = DependencyProperty.Register(
            "Pattern", typeof(string), typeof(HighlightTextBlock), new PropertyMetadata(string.Empty));

        public string Pattern
        {
            get { return (string)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        public SolidColorBrush HighlightColor { get; set; }

        public HighlightTextBlock()
        {
            Loaded += HighlightTextBlock_Loaded;
        }

        private void HighlightTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            Regex reg = new Regex(Regex.Escape(Pattern ?? string.Empty), RegexOptions.CultureInvariant);

            // Only Run inlines are read back. Any other inline kind is dropped by the Clear below,
            // and the rebuilt runs carry no formatting except the highlight.
            List<string> runs = Inlines
                .OfType<Run>()
                .Select(r => r.Text)
                .ToList();
            var resultRuns = new List<Run>();
            Inlines.Clear();

            foreach (string run in runs)
            {
                int normalStartIndex = 0;
                var matches = reg.Matches(run);

                foreach (Match match in matches)
                {
                    // Zero-length matches, which an empty Pattern produces at every position, are
                    // skipped, so the text comes back as one plain run.
                    if (match.Length != 0)
                    {
                        // Example: "abcab" with pattern "ab" matches at 0 and 3, giving
                        // highlighted "ab", plain "c", then highlighted "ab", with nothing left
                        // after index 5.
                        if (normalStartIndex != match.Index)
                        {
                            resultRuns.Add(new Run { Text = run.Substring(normalStartIndex, match.Index - normalStartIndex) });
                            normalStartIndex = match.Index;
                        }
                        resultRuns.Add(new Run { Text = run.Substring(match.Index, match.Length), Foreground = HighlightColor });
                        normalStartIndex = normalStartIndex + match.Length;
                    }
                }

                if (normalStartIndex < run.Length)
                {
                    resultRuns.Add(new Run { Text = run.Substring(normalStartIndex, run.Length - normalStartIndex) });
                }
            }
            Inlines.AddRange(resultRuns);
        }
    }
}
