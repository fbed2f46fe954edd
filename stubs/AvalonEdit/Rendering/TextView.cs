// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// The view under the text box: runs the background renderers and answers position questions.
// Positions come from the box's own layout (GetRectFromCharacterIndex / GetCharacterIndexFromPoint);
// when the box cannot answer, from a monospace model: every line one line-height high, every
// character one "x" wide. A line never wraps, so a visual line is one row.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The layer a background renderer asks for. The stand-in draws every renderer under
    /// the text.</summary>
    public enum KnownLayer
    {
        Selection
    }

    /// <summary>Which height within a row GetTextLineVisualYPosition answers.</summary>
    public enum VisualYPosition
    {
        LineTop
    }

    /// <summary>Draws behind the text of a TextView.</summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }
        void Draw(TextView textView, DrawingContext drawingContext);
    }

    public class TextView : FrameworkElement
    {
        // Where text starts inside the box in the monospace model: the box's text view keeps a
        // two-pixel margin for the caret.
        private const double OriginX = 2.0;

        private readonly TextArea m_Area;
        private readonly ObservableCollection<IBackgroundRenderer> m_BackgroundRenderers = new ObservableCollection<IBackgroundRenderer>();

        internal TextView(TextArea area)
        {
            m_Area = area;
            ClipToBounds = true;
            m_BackgroundRenderers.CollectionChanged += delegate { InvalidateVisual(); };
        }

        public IList<IBackgroundRenderer> BackgroundRenderers
        {
            get { return m_BackgroundRenderers; }
        }

        public TextDocument Document
        {
            get { return m_Area.Document; }
        }

        public double HorizontalOffset
        {
            get { return m_Area.Box.HorizontalOffset; }
        }

        public double VerticalOffset
        {
            get { return m_Area.Box.VerticalOffset; }
        }

        public Vector ScrollOffset
        {
            get { return new Vector(HorizontalOffset, VerticalOffset); }
        }

        /// <summary>Height of one line: the font's line spacing at the box's font size.</summary>
        public double DefaultLineHeight
        {
            get { return Math.Ceiling(m_Area.Box.FontFamily.LineSpacing * m_Area.Box.FontSize); }
        }

        /// <summary>Width of one character in the monospace model.</summary>
        public double WideSpaceWidth
        {
            get
            {
                TextBox box = m_Area.Box;
                FormattedText x = new FormattedText("x", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch), box.FontSize,
                    Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                return x.WidthIncludingTrailingWhitespace;
            }
        }

        /// <summary>Redraws the background renderers.</summary>
        public void InvalidateLayer(KnownLayer knownLayer)
        {
            InvalidateVisual();
        }

        /// <summary>The visual line of a document line, or null when the line is no longer in the
        /// document. A line given from before an edit is looked up again by its number.</summary>
        public VisualLine GetOrConstructVisualLine(DocumentLine documentLine)
        {
            TextDocument document = Document;
            if (documentLine.LineNumber > document.LineCount)
                return null;
            DocumentLine line = document.GetLineByNumber(documentLine.LineNumber);
            Rect start = GetCharRect(line.Offset);
            double height = start.Height > 0 ? start.Height : DefaultLineHeight;
            return new VisualLine(line.Offset, document.GetText(line.Offset, line.Length), start.Top + VerticalOffset, height);
        }

        /// <summary>The document offset nearest to a point given in document coordinates (view
        /// coordinates plus the scroll offset).</summary>
        public int GetDocumentPositionOffset(Point documentPosition)
        {
            TextDocument document = Document;
            Point viewPoint = new Point(documentPosition.X - HorizontalOffset, documentPosition.Y - VerticalOffset);
            int index = -1;
            try
            {
                index = m_Area.Box.GetCharacterIndexFromPoint(viewPoint, true);
            }
            catch (InvalidOperationException)
            {
            }
            if (index >= 0)
                return Math.Min(index, document.TextLength);

            int lineNumber = (int)Math.Floor(documentPosition.Y / DefaultLineHeight) + 1;
            lineNumber = Math.Min(Math.Max(lineNumber, 1), document.LineCount);
            DocumentLine line = document.GetLineByNumber(lineNumber);
            int column = (int)Math.Round((documentPosition.X - OriginX) / WideSpaceWidth);
            return line.Offset + Math.Min(Math.Max(column, 0), line.Length);
        }

        /// <summary>Leading edge of the character at an offset, in view coordinates, one line high.</summary>
        internal Rect GetCharRect(int offset)
        {
            TextBox box = m_Area.Box;
            offset = Math.Min(Math.Max(offset, 0), box.Text.Length);
            try
            {
                Rect rect = box.GetRectFromCharacterIndex(offset);
                if (!rect.IsEmpty)
                    return rect;
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            DocumentLine line = Document.GetLineByOffset(offset);
            return new Rect(OriginX + (offset - line.Offset) * WideSpaceWidth - HorizontalOffset,
                (line.LineNumber - 1) * DefaultLineHeight - VerticalOffset, 0, DefaultLineHeight);
        }

        /// <summary>Bottom-left corner of the caret, in view coordinates.</summary>
        internal Point GetCaretBottom()
        {
            Rect rect = GetCharRect(m_Area.Caret.Offset);
            return new Point(rect.Left, rect.Top + (rect.Height > 0 ? rect.Height : DefaultLineHeight));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            foreach (IBackgroundRenderer renderer in m_BackgroundRenderers)
                renderer.Draw(this, drawingContext);
        }
    }

    /// <summary>One row of a visual line. Lines do not wrap, so a visual line has exactly one.</summary>
    public sealed class VisualLineRow
    {
        internal VisualLineRow()
        {
        }
    }

    /// <summary>A document line as shown: where it starts in the document and where it sits on screen.</summary>
    public class VisualLine
    {
        private readonly string m_Text;
        // Top of the line in document coordinates (view coordinates plus the scroll offset).
        private readonly double m_VisualTop;

        internal VisualLine(int startOffset, string text, double visualTop, double height)
        {
            StartOffset = startOffset;
            m_Text = text;
            m_VisualTop = visualTop;
            Height = height;
            TextLines = new ReadOnlyCollection<VisualLineRow>(new[] { new VisualLineRow() });
        }

        public int StartOffset { get; private set; }

        public double Height { get; private set; }

        public ReadOnlyCollection<VisualLineRow> TextLines { get; private set; }

        /// <summary>The top of the row, in document coordinates.</summary>
        public double GetTextLineVisualYPosition(VisualLineRow textLine, VisualYPosition yPositionMode)
        {
            return m_VisualTop;
        }

        /// <summary>The next column from visualColumn in the given direction where the caret may stop
        /// under the given mode, or -1 when there is none on this line. The line's start and end are
        /// stops in every mode.</summary>
        public int GetNextCaretPosition(int visualColumn, LogicalDirection direction, CaretPositioningMode mode)
        {
            int step = direction == LogicalDirection.Forward ? 1 : -1;
            int position = Math.Min(Math.Max(visualColumn, -1), m_Text.Length + 1);
            while (true)
            {
                position += step;
                if (position < 0 || position > m_Text.Length)
                    return -1;
                if (position == 0 || position == m_Text.Length)
                    return position;
                CharKind before = KindOf(m_Text[position - 1]);
                CharKind after = KindOf(m_Text[position]);
                if (mode == CaretPositioningMode.WordStart)
                {
                    if (after == CharKind.Word && before != CharKind.Word)
                        return position;
                }
                else if (before != after && (before == CharKind.Word || after == CharKind.Word))
                {
                    return position;
                }
            }
        }

        private enum CharKind
        {
            Word,
            Space,
            Other
        }

        private static CharKind KindOf(char c)
        {
            if (char.IsLetterOrDigit(c) || c == '_')
                return CharKind.Word;
            if (char.IsWhiteSpace(c))
                return CharKind.Space;
            return CharKind.Other;
        }
    }

    /// <summary>Builds the outline of document segments, one rectangle per line part, for a renderer to fill.</summary>
    public sealed class BackgroundGeometryBuilder
    {
        private readonly List<Rect> m_Rects = new List<Rect>();
        private TextView m_TextView;

        public double CornerRadius { get; set; }

        /// <summary>Moves edges onto whole device pixels.</summary>
        public bool AlignToWholePixels { get; set; }

        /// <summary>Moves edges onto the middle of device pixels, for a crisp one-pixel outline.</summary>
        public bool AlignToMiddleOfPixels { get; set; }

        /// <summary>Adds the rectangles covering a segment; a segment that runs past a line's end
        /// also covers the line break, one character wide.</summary>
        public void AddSegment(TextView textView, ISegment segment)
        {
            m_TextView = textView;
            TextDocument document = textView.Document;
            int start = Math.Min(Math.Max(segment.Offset, 0), document.TextLength);
            int end = Math.Min(Math.Max(segment.EndOffset, start), document.TextLength);
            int firstLine = document.GetLineByOffset(start).LineNumber;
            int lastLine = document.GetLineByOffset(end).LineNumber;
            for (int number = firstLine; number <= lastLine; number++)
            {
                DocumentLine line = document.GetLineByNumber(number);
                Rect left = textView.GetCharRect(Math.Max(start, line.Offset));
                Rect right = textView.GetCharRect(Math.Min(end, line.EndOffset));
                double rightX = right.Left;
                if (number < lastLine)
                    rightX += textView.WideSpaceWidth;
                double height = left.Height > 0 ? left.Height : textView.DefaultLineHeight;
                if (rightX > left.Left)
                    m_Rects.Add(new Rect(left.Left, left.Top, rightX - left.Left, height));
            }
        }

        /// <summary>Ends the current figure. Every rectangle is already a figure of its own.</summary>
        public void CloseFigure()
        {
        }

        /// <summary>The added rectangles as one geometry, or null when nothing was added.</summary>
        public Geometry CreateGeometry()
        {
            if (m_Rects.Count == 0)
                return null;
            Size pixel = Utils.PixelSnapHelpers.GetPixelSize(m_TextView);
            GeometryGroup group = new GeometryGroup();
            foreach (Rect rect in m_Rects)
            {
                double x1 = rect.Left, y1 = rect.Top, x2 = rect.Right, y2 = rect.Bottom;
                if (AlignToWholePixels)
                {
                    x1 = Math.Round(x1 / pixel.Width) * pixel.Width;
                    x2 = Math.Round(x2 / pixel.Width) * pixel.Width;
                    y1 = Math.Round(y1 / pixel.Height) * pixel.Height;
                    y2 = Math.Round(y2 / pixel.Height) * pixel.Height;
                }
                if (AlignToMiddleOfPixels)
                {
                    x1 = Utils.PixelSnapHelpers.PixelAlign(x1, pixel.Width);
                    x2 = Utils.PixelSnapHelpers.PixelAlign(x2, pixel.Width);
                    y1 = Utils.PixelSnapHelpers.PixelAlign(y1, pixel.Height);
                    y2 = Utils.PixelSnapHelpers.PixelAlign(y2, pixel.Height);
                }
                group.Children.Add(new RectangleGeometry(new Rect(new Point(x1, y1), new Point(x2, y2)), CornerRadius, CornerRadius));
            }
            group.Freeze();
            return group;
        }
    }

    /// <summary>Paints the visible lines over the (then transparent) text box in the colours of the
    /// editor's highlighting definition. Each run starts where the box itself places its first
    /// character, so the painted text sits on the box's caret and selection.</summary>
    internal sealed class HighlightedTextLayer : FrameworkElement
    {
        private readonly TextArea m_Area;

        public HighlightedTextLayer(TextArea area)
        {
            m_Area = area;
            IsHitTestVisible = false;
            ClipToBounds = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            LineHighlighter highlighter = m_Area.Highlighter;
            TextDocument document = m_Area.Document;
            TextBox box = m_Area.Box;
            if (highlighter == null)
                return;
            int first = box.GetFirstVisibleLineIndex();
            int last = Math.Min(box.GetLastVisibleLineIndex(), document.LineCount - 1);
            if (first < 0)
                return;

            double clipWidth = box.ViewportWidth > 0 ? box.ViewportWidth : ActualWidth;
            double clipHeight = box.ViewportHeight > 0 ? box.ViewportHeight : ActualHeight;
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, clipWidth, clipHeight)));

            Brush defaultBrush = m_Area.Foreground ?? Brushes.Black;
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            TextFormattingMode formattingMode = TextOptions.GetTextFormattingMode(box);
            for (int i = first; i <= last; i++)
            {
                DocumentLine line = document.GetLineByNumber(i + 1);
                string text = document.GetText(line.Offset, line.Length);
                foreach (HighlightedSection section in highlighter.HighlightLine(line.LineNumber))
                {
                    HighlightingColor color = section.Color;
                    Brush brush = color != null ? color.Foreground : defaultBrush;
                    Typeface typeface = new Typeface(box.FontFamily, box.FontStyle,
                        (color != null && color.FontWeight.HasValue) ? color.FontWeight.Value : box.FontWeight,
                        box.FontStretch);
                    int end = section.Offset + section.Length;
                    int p = section.Offset;
                    while (p < end)
                    {
                        // Tabs are left to the box's layout: each run between tabs is placed on its own.
                        if (text[p] == '\t')
                        {
                            p++;
                            continue;
                        }
                        int q = p;
                        while (q < end && text[q] != '\t')
                            q++;
                        Rect at = m_Area.TextView.GetCharRect(line.Offset + p);
                        FormattedText run = new FormattedText(text.Substring(p, q - p), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            typeface, box.FontSize, brush, null, formattingMode, pixelsPerDip);
                        drawingContext.DrawText(run, at.TopLeft);
                        p = q;
                    }
                }
            }
            drawingContext.Pop();
        }
    }
}
