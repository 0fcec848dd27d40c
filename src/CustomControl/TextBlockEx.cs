/*
 * Provides an attached FormattedText property that rebuilds a TextBlock's inlines from a string
 * and turns URL-like substrings into clickable hyperlinks. The change callback scans the text with
 * UrlRegex. CreateRunElement emits plain runs for the text between matches, and CreateUrlElement
 * emits a Hyperlink or plain run for each match. Every link shares NavigatingCommand, which hands
 * the target string to Process.Start. If matching exceeds the regex timeout, the block falls back
 * to showing the whole string as plain text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Documents;

using GarroTra.Utility;

namespace GarroTra.CustomControl
{
    public static class TextBlockEx
    {
        public const string RelativeUriDefaultPrefix = "http://";
        private static readonly Regex UrlRegex = new Regex(@"((?<withProtocolHeader>(https?:\/\/([A-Za-z0-9]+\.)))|(?<withoutProtocolHeader>www\.))(?<content>(?<domain>[A-Za-z0-9\-]+\.))?(?<name>([A-Za-z]+))(?<suffix>(?<path>(\/[\+~%\/\.\w\-]*)?)(?<querystring>\??([\-\+=&;%@\.\w]*)+)(?<anchor>\#?(?:[\.\!\/\\\w\-]*)?))", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace, TimeSpan.FromSeconds(1));
        /// <summary>
        /// Shared by all hyperlinks; exceptions from starting the process are discarded, so a
        /// failed launch does nothing visible.
        /// </summary>
        private static RelayCommand<string> NavigatingCommand = new RelayCommand<string>((uri) =>
        {
            try
            {
                System.Diagnostics.Process.Start(uri.ToString());
            }
            catch (Exception)
            {
            }
        });

        /// <summary>
        /// 格式化的文本
        /// </summary>
        public static readonly DependencyProperty FormattedText =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockEx),
                new PropertyMetadata(string.Empty, new PropertyChangedCallback((s, e) =>
                    {
                        // Only TextBlock targets are handled; on anything else the value is stored
                        // and ignored.
                        if (s is TextBlock)
                        {
                            TextBlock tb = s as TextBlock;

                            // Old content is always cleared, so null or empty text leaves the
                            // block empty.
                            tb.Inlines.Clear();
                            string rawText = e.NewValue as string;
                            string paddedText = e.NewValue as string;
                            if (string.IsNullOrEmpty(paddedText))
                            {
                                return;
                            }
                            // The scan runs over a copy with one space added on each side, so a
                            // URL never ends exactly at the end of the string; pieces taken from
                            // this copy keep those spaces.
                            paddedText = " " + paddedText + " ";
                            int startPosition = 0;

                            try
                            {
                                do
                                {
                                    // Each search starts where the previous match ended; every
                                    // match has a non-zero length, so the loop always advances.
                                    Match urlMatch = UrlRegex.Match(paddedText, startPosition);

                                    if (urlMatch.Success)
                                    {
                                        CreateRunElement(tb, paddedText, startPosition, urlMatch.Index);
                                        startPosition = CreateUrlElement(tb, urlMatch);
                                    }
                                    else
                                    {
                                        Run run;
                                        // No URL anywhere in the text: show the original string
                                        // without the padding spaces.
                                        if (startPosition == 0)
                                        {
                                            run = new Run { Text = rawText };
                                        }
                                        else
                                        {
                                            // Tail after the last URL, taken from the padded copy.
                                            run = new Run { Text = paddedText.Substring(startPosition) };
                                        }
                                        tb.Inlines.Add(run);
                                        startPosition = paddedText.Length;
                                    }
                                } while (startPosition < paddedText.Length);
                            }

                            // 如果匹配超时, 则不使用正则表达式突出显示URL
                            catch (RegexMatchTimeoutException)
                            {
                                // On a timeout the partial inlines are dropped and the raw value
                                // is shown as plain Text.
                                tb.Inlines.Clear();
                                tb.Text = e.NewValue as string;
                            }
                        }
                    })));

        /// <summary>
        /// 获取格式化文本
        /// </summary>
        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedText);
        }

        /// <summary>
        /// 格式化文本
        /// </summary>
        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedText, value);
        }

        /// <summary>
        /// 匹配Url并建立Url元素
        /// </summary>
        /// <param name="urlMatch">Url匹配项</param>
        /// <returns>下一个匹配的开始位置</returns>
        private static int CreateUrlElement(TextBlock textBlock, Match urlMatch)
        {
            // Matches that start with a scheme must parse as absolute URIs and the rest as
            // relative ones; a match that fails to parse is kept as plain text.
            try
            {
                bool success;
                Uri uri;

                if (urlMatch.Value.StartsWith("http"))
                {
                    success = Uri.TryCreate(urlMatch.Value, UriKind.Absolute, out uri);
                }
                else
                {
                    success = Uri.TryCreate(urlMatch.Value, UriKind.Relative, out uri);
                }

                if (success)
                {
                    Hyperlink link = new Hyperlink(new Run() { Text = urlMatch.Value });
                    link.Command = NavigatingCommand;
                    if (uri.IsAbsoluteUri)
                    {
                        link.CommandParameter = uri.ToString();
                    }
                    else
                    {
                        Uri defaultPrefixUri = new Uri(RelativeUriDefaultPrefix + uri.OriginalString);
                        link.CommandParameter = defaultPrefixUri.ToString();
                    }
                    textBlock.Inlines.Add(link);
                }
                else
                {
                    textBlock.Inlines.Add(new Run() { Text = urlMatch.Value });
                }
            }
            catch (Exception)
            {

            }
            // Returns the index just past the match, e.g. Index 5 and Length 15 give 20, even if
            // building the link threw and nothing was added.
            return urlMatch.Index + urlMatch.Length;
        }

        /// <summary>
        /// 建立运行元素
        /// </summary>
        /// <param name="textBlock">文本块</param>
        /// <param name="rawText">产生Url之前的文本</param>
        /// <param name="startPosition">开始位置</param>
        /// <param name="endPosition">结束位置</param>
        private static void CreateRunElement(TextBlock textBlock, string rawText, int startPosition, int endPosition)
        {
            // Copies the text between the previous position and the start of the match from the
            // padded string passed in as rawText; equal positions add an empty run.
            string subText = rawText.Substring(startPosition, endPosition - startPosition);
            textBlock.Inlines.Add(new Run() { Text = subText });
        }
    }
}
