/*
 * Turns markup in a TextBlock's Text into formatted inlines: coloured segments in triple braces,
 * hyperlinks in triple square brackets, and a centring style in triple angle brackets.
 * ApplyStyling runs the passes in a fixed order. The colour pass splits Text into Runs, the link
 * pass reworks those Runs, and the style pass reads Text again. A pass that finds its markup
 * clears the text and rebuilds the inlines, and a pass that finds none leaves the TextBlock
 * untouched.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace AltaBex.Extensions
{
    public static class TextBlockExtensions
    {
        public static void ApplyStyling(this TextBlock textBlock)
        {
            textBlock.ApplyColorScheme();
            textBlock.ApplyHyperlinks();
            textBlock.ApplyTextStyle();
        }
        /// <summary>
        /// Example: "{{{red:Error}}} in {{{gray:file}}}" splits into "red:Error", " in " and
        /// "gray:file". The first and last become coloured Runs, and the middle one has no colon,
        /// so it stays plain.
        /// </summary>
        public static void ApplyColorScheme(this TextBlock textBlock)
        {
            string[] colorSchemeArray = textBlock.Text.Split(new[] { "{{{", "}}}" }, StringSplitOptions.RemoveEmptyEntries);

            // At least two parts are required, so text that is a single segment such as
            // "{{{red:x}}}" produces one part and is left unstyled.
            if (colorSchemeArray.Count() > 1)
            {
                textBlock.Text = string.Empty;
                foreach (var colorSchema in colorSchemeArray)
                {
                    // Any colon counts here, so plain text such as "Time: 5" is read as colour
                    // name "Time". That name is unknown, so the text is kept whole.
                    var schemaParts = colorSchema.Split(':');

                    if (schemaParts.Length > 1)
                    {
                        string colorName = schemaParts[0].Trim();
                        // Rejoining the rest keeps colons inside the text: "red:a:b" gives red
                        // text "a:b".
                        string text = string.Join(":", schemaParts.Skip(1));

                        var schemaBrush = FindBrushByName(colorName);

                        if (schemaBrush != null)
                        {
                            var run = new Run(text) { Foreground = schemaBrush };
                            textBlock.Inlines.Add(run);
                        }
                        else
                        {
                            // For an unknown colour name the whole segment is kept, name included:
                            // "blue:x" shows as "blue:x".
                            var run = new Run(colorSchema);
                            textBlock.Inlines.Add(run);
                        }

                    }
                    else
                    {
                        var run = new Run(colorSchema);
                        textBlock.Inlines.Add(run);
                    }
                }
            }

        }

        /// <summary>
        /// Markup "[[[link(URL):label]]]" splits on "[[[", "):" and "]]]" into "link(URL" and
        /// "label"; text around the markup stays plain. Only Run inlines are looked at, the others
        /// are kept as they are.
        /// </summary>
        public static void ApplyHyperlinks(this TextBlock textBlock)
        {
            var newInlines = new System.Collections.Generic.List<Inline>();

            foreach (var inline in textBlock.Inlines)
            {
                if (inline is Run run)
                {
                    string[] hyperlinkParts = run.Text.Split(new[] { "[[[", "):", "]]]" }, StringSplitOptions.RemoveEmptyEntries);

                    // A Run that splits into one part, or has no "link(" part, is kept as the same
                    // object.
                    if (hyperlinkParts.Length == 1 || !hyperlinkParts.Any(part => part.StartsWith("link(")))
                    {
                        newInlines.Add(run);
                        continue;
                    }

                    for (int i = 0; i < hyperlinkParts.Length; i++)
                    {
                        // A part that is not "link(URL" followed by its label is plain text.
                        if (!hyperlinkParts[i].StartsWith("link(") || i + 1 == hyperlinkParts.Length)
                        {
                            newInlines.Add(new Run(hyperlinkParts[i]) { Foreground = run.Foreground });
                            continue;
                        }

                        // Strips the five characters of "link(", leaving the URL. The URL must be
                        // absolute, or the Uri constructor throws.
                        string url = hyperlinkParts[i].Substring(5);
                        // The ++i consumes the label part, so the loop resumes after it. Example:
                        // parts "See ", "link(URL", "here", " now" give plain text, a hyperlink
                        // labelled "here", then plain text.
                        var linkRun = new Run(hyperlinkParts[++i])
                        {
                            Foreground = run.Foreground
                        };
                        var hyperlink = new Hyperlink(linkRun)
                        {
                            NavigateUri = new Uri(url)
                        };
                        hyperlink.RequestNavigate += Hyperlink_RequestNavigate;

                        // Draws the underline with a pen one unit wide in the link text's own
                        // colour.
                        if (linkRun.Foreground != null)
                        {
                            var textPen = new Pen(linkRun.Foreground, 1);
                            var underlineDecoration = new TextDecoration(TextDecorationLocation.Underline, textPen, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended);
                            hyperlink.TextDecorations = new TextDecorationCollection { underlineDecoration };
                        }

                        newInlines.Add(hyperlink);
                    }
                }
                else
                {
                    newInlines.Add(inline);
                }
            }

            // The inlines are replaced only after the loop, because the collection cannot be
            // changed while it is being enumerated.
            textBlock.Inlines.Clear();
            foreach (var inline in newInlines)
            {
                textBlock.Inlines.Add(inline);
            }
        }

        /// <summary>
        /// "&lt;&lt;&lt;Center:text&gt;&gt;&gt;" centres the whole TextBlock, not only that
        /// segment. Other style names keep the text and ignore the style. Text without this markup
        /// is left as it is, with its colours and links.
        /// </summary>
        public static void ApplyTextStyle(this TextBlock textBlock)
        {
            string sourceText = textBlock.Text;
            string[] textStyleArray = sourceText.Split(new[] { "<<<", ">>>" }, StringSplitOptions.RemoveEmptyEntries);

            // Setting Text to empty also drops every inline, including coloured Runs and
            // hyperlinks from earlier passes. Example: "<<<Center:Title>>> body" gives a Run
            // "Title", centres the block, and adds " body" as plain text.
            if (sourceText.Contains("<<<"))
            {
                textBlock.Text = string.Empty;
                foreach (var textStyleText in textStyleArray)
                {
                    var schemaParts = textStyleText.Split(':');

                    // Only a segment inside the markup has a style name before its colon.
                    if (schemaParts.Length > 1 && sourceText.Contains("<<<" + textStyleText + ">>>"))
                    {
                        string style = schemaParts[0].Trim();
                        // Rejoining keeps colons in the styled text, as in the colour pass.
                        var run = new Run(string.Join(":", schemaParts.Skip(1)));

                        if (style == "Center")
                        {
                            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                            textBlock.TextAlignment = TextAlignment.Center;
                        }

                        textBlock.Inlines.Add(run);
                    }
                    else
                    {
                        var run = new Run(textStyleText);

                        textBlock.Inlines.Add(run);
                    }
                }
            }
        }

        /// <summary>
        /// The name is lower-cased first, so "Red" and "RED" both give Brushes.Red. The purple
        /// brush is built anew from its hex string on each call. Null tells ApplyColorScheme that
        /// the name is unknown.
        /// </summary>
        private static Brush FindBrushByName(string colorName)
        {
            switch (colorName.ToLower())
            {
                case "red":
                    return Brushes.Red;
                case "purple":
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#90287C"));
                case "lightgray":
                    return Brushes.LightGray;
                case "gray":
                    return Brushes.Gray;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Starts a process with the link's absolute URI, then marks the navigation event handled.
        /// </summary>
        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
