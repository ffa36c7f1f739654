/*
 * Text controls: MagTextBlock (a TextBlock with letter spacing, which knows when its text does
 * not fit), MagSearchText (text with every match of Emphasis highlighted, drawn once Ready) and
 * MagHelpText (help text with its markup: [MAGO]bold[/MAGO], [MAGN]accent[/MAGN] and
 * [HYPER]label[LINK]target[/HYPER], a link that raises Navigate with its target in LinkAddr).
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MagRes
{
    public class MagTextBlock : TextBlock
    {
        private double letterSpacing;

        /// <summary>
        /// Tracking in thousandths of an em; a negative value draws the text narrower.
        /// </summary>
        public double LetterSpacing
        {
            get { return letterSpacing; }
            set
            {
                letterSpacing = value;
                // The spacing is applied as a horizontal stretch of the whole block, not per
                // letter. A value of -50 gives a scale of 0.95, and 20 gives 1.02.
                LayoutTransform = new ScaleTransform(1 + value / 1000, 1);
            }
        }

        /// <summary>
        /// True when the whole text is wider than the space the block has.
        /// </summary>
        public bool IsToolTipRequired
        {
            get
            {
                // The text is measured on one line in the block's font, with no wrapping or
                // trimming. The layout transform is left out of both sides, since ActualWidth is
                // also the untransformed width.
                FormattedText full = new FormattedText(Text ?? "", CultureInfo.CurrentCulture, FlowDirection,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                // Before layout ActualWidth is zero, so any non-empty text counts as not fitting.
                return full.Width > ActualWidth;
            }
        }
    }

    public class MagSearchText : ContentControl
    {
        /// <summary>
        /// Changing Text or Emphasis runs Compose, which rebuilds all the inlines. The empty
        /// defaults themselves do not trigger it.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(MagSearchText), new PropertyMetadata("", Compose));

        public static readonly DependencyProperty EmphasisProperty = DependencyProperty.Register(
            "Emphasis", typeof(string), typeof(MagSearchText), new PropertyMetadata("", Compose));

        protected readonly TextBlock block = new TextBlock { TextWrapping = TextWrapping.Wrap };
        /// <summary>
        /// Ready starts true, so the text shows until something sets Ready to false.
        /// </summary>
        private bool ready = true;

        public MagSearchText()
        {
            Content = block;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Emphasis
        {
            get { return (string)GetValue(EmphasisProperty); }
            set { SetValue(EmphasisProperty, value); }
        }

        /// <summary>
        /// The text shows only while Ready; Drawn tells that it has been drawn.
        /// </summary>
        public bool Ready
        {
            get { return ready; }
            set
            {
                ready = value;
                // Hidden keeps the block's space in the layout, so toggling Ready does not shift
                // other elements.
                block.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool Drawn { get; private set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Drawn takes the value Ready had at the last render, so it turns true only after a
            // render made while Ready was set.
            Drawn = ready;
        }

        private static void Compose(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MagSearchText text = (MagSearchText)d;
            text.block.Inlines.Clear();
            // AddInlines is virtual, so a MagHelpText parses its markup here, while a plain
            // MagSearchText only highlights.
            text.AddInlines(text.Text ?? "");
        }

        protected virtual void AddInlines(string text)
        {
            AddEmphasized(block.Inlines, text);
        }

        /// <summary>
        /// Adds text, with each match of Emphasis (ignoring case) in bold on a highlight.
        /// </summary>
        protected void AddEmphasized(InlineCollection inlines, string text)
        {
            int start = 0;
            // With no Emphasis, found starts at -1, the loop is skipped and the whole text becomes
            // one run.
            int found = string.IsNullOrEmpty(Emphasis) ? -1 : text.IndexOf(Emphasis, StringComparison.CurrentCultureIgnoreCase);
            while (found >= 0)
            {
                inlines.Add(new Run(text.Substring(start, found - start)));
                // The highlighted run copies the text's own characters, keeping their case, over
                // Emphasis.Length characters from the match.
                inlines.Add(new Run(text.Substring(found, Emphasis.Length)) { FontWeight = FontWeights.Bold, Background = Brushes.Yellow });
                // Example: text "Drive drive" with Emphasis "drive" gives the runs "", bold
                // "Drive", " " and bold "drive", then "" after the loop. The search resumes after
                // each match, so matches never overlap.
                start = found + Emphasis.Length;
                found = text.IndexOf(Emphasis, start, StringComparison.CurrentCultureIgnoreCase);
            }
            // The tail after the last match is always added, even when it is empty.
            inlines.Add(new Run(text.Substring(start)));
        }
    }

    public class MagHelpText : MagSearchText
    {
        public static readonly RoutedEvent NavigateEvent = EventManager.RegisterRoutedEvent(
            "Navigate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MagHelpText));

        public event RoutedEventHandler Navigate
        {
            add { AddHandler(NavigateEvent, value); }
            remove { RemoveHandler(NavigateEvent, value); }
        }

        /// <summary>
        /// Each HYPER part overwrites LinkAddr, so with several links it holds the last one's
        /// target, and every link raises the same event.
        /// </summary>
        public string LinkAddr { get; private set; }

        public bool Drawable()
        {
            return IsVisible;
        }

        protected override void AddInlines(string text)
        {
            // The capture group makes Regex.Split keep each tagged part as its own element between
            // the plain pieces. The lazy .*? ends a part at the first closing tag, and Singleline
            // lets a part span lines. Plain pieces can be empty strings.
            foreach (string part in Regex.Split(text, @"(\[MAGO\].*?\[/MAGO\]|\[MAGN\].*?\[/MAGN\]|\[HYPER\].*?\[/HYPER\])", RegexOptions.Singleline))
            {
                if (part.StartsWith("[MAGO]"))
                {
                    Span span = new Bold();
                    // 6 strips "[MAGO]", and 13 is that length plus the 7 of "[/MAGO]". For
                    // example, "[MAGO]Note[/MAGO]" (17 characters) yields "Note", which still gets
                    // the search highlight.
                    AddEmphasized(span.Inlines, part.Substring(6, part.Length - 13));
                    block.Inlines.Add(span);
                }
                else if (part.StartsWith("[MAGN]"))
                {
                    Span span = new Span { Foreground = Brushes.SteelBlue };
                    AddEmphasized(span.Inlines, part.Substring(6, part.Length - 13));
                    block.Inlines.Add(span);
                }
                else if (part.StartsWith("[HYPER]"))
                {
                    // 7 and 15 strip "[HYPER]" and "[/HYPER]". The rest splits at the first
                    // "[LINK]" into a label and a target.
                    string[] link = part.Substring(7, part.Length - 15).Split(new[] { "[LINK]" }, 2, StringSplitOptions.None);
                    // Without "[LINK]" the label serves as the target too.
                    LinkAddr = link.Length > 1 ? link[1] : link[0];
                    Hyperlink hyperlink = new Hyperlink();
                    AddEmphasized(hyperlink.Inlines, link[0]);
                    // The event carries no target; handlers read it from LinkAddr.
                    hyperlink.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(NavigateEvent, this));
                    block.Inlines.Add(hyperlink);
                }
                else
                {
                    AddEmphasized(block.Inlines, part);
                }
            }
        }
    }
}
