/*
 * Draws highlights behind AvalonEdit text. WordHighlightRenderer paints rounded boxes around
 * character ranges, and LineHighlightRenderer paints full-width rectangles behind whole document
 * lines, each with its own brush and pen. Each renderer adds itself to the given TextView's
 * BackgroundRenderers when constructed and draws in the Selection layer. Callers pass lists of
 * descriptors through SetHighlight or SetHighlightWords, which store the list reference and
 * invalidate that layer so Draw runs again with the new list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace HHTools.Controls
{
    public class LineHighlightDesc
    {
        public DocumentLine Line;
        public Pen BorderPen;
        public Brush BackgroundBrush;
        /// <summary>
        /// The line is stored before the null check, but a null line still throws
        /// ArgumentNullException. The brush and pen stay null until set, and LineHighlightRenderer
        /// passes them straight to DrawRectangle.
        /// </summary>
        public LineHighlightDesc(DocumentLine line)
        {
            Line = line;
            if (line == null)
                throw new ArgumentNullException("Line");
        }
    }
    public class WordHighlightDesc
    {
        /// <summary>
        /// These are document character offsets, and Draw turns each pair into a TextSegment.
        /// </summary>
        public int BeginOffset;
        public int Length;
        public WordHighlightDesc(int beginOffset, int length)
        {
            BeginOffset = beginOffset;
            Length = length;
        }
    }
    public class WordHighlightRenderer : IBackgroundRenderer
    {
        List<WordHighlightDesc> result;
        TextView textView;

        public Pen BorderPen;
        public Brush BackgroundBrush;

        public void SetHighlight(List<WordHighlightDesc> result)
        {
            // Only a different list reference triggers a redraw, so changing the contents of the
            // current list and passing it again does not invalidate the layer.
            if (this.result != result)
            {
                this.result = result;
                textView.InvalidateLayer(this.Layer);
            }
        }

        public WordHighlightRenderer(TextView textView)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            this.textView = textView;

            // initialize color
            BackgroundBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(90, 255, 255, 0));

            // Freezing makes the brush immutable so WPF can reuse it across renders without change
            // tracking.
            BackgroundBrush.Freeze();

            BorderPen = new Pen(System.Windows.Media.Brushes.Red, 0.0d);
            BorderPen.Freeze();

            this.textView.BackgroundRenderers.Add(this);
        }

        public KnownLayer Layer
        {
            get { return KnownLayer.Selection; }
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (result == null)
                return;

            // All words go into one builder, so the result is drawn as a single geometry in one
            // call. CloseFigure after each segment keeps each word a separate rounded shape.
            BackgroundGeometryBuilder builder = new BackgroundGeometryBuilder();
            builder.CornerRadius = 2;
            builder.AlignToMiddleOfPixels = true;

            foreach (var word in result)
            {
                builder.AddSegment(textView, new TextSegment { StartOffset = word.BeginOffset, Length = word.Length });
                builder.CloseFigure();
            }
            builder.AlignToWholePixels = true;
            var geometry = builder.CreateGeometry();
            // CreateGeometry yields null when no segment produced a shape, such as an empty list
            // or words outside the visible lines.
            if (geometry != null)
            {
                drawingContext.DrawGeometry(BackgroundBrush, BorderPen, geometry);
            }
        }
    }
    public class LineHighlightRenderer : IBackgroundRenderer
    {
        List<LineHighlightDesc> result;
        List<WordHighlightDesc> words;
        TextView textView;

        public void SetHighlightWords(List<LineHighlightDesc> result)
        {
        }
        /// <summary>
        /// Unlike the word renderer, this always invalidates, even when the same list is passed
        /// again.
        /// </summary>
        public void SetHighlight(List<LineHighlightDesc> result)
        {
            this.result = result;
            textView.InvalidateLayer(this.Layer);
        }
        public void SetHighlightWords(List<WordHighlightDesc> newWords)
        {
            words = newWords;
            textView.InvalidateLayer(this.Layer);
        }
        public LineHighlightRenderer(TextView textView)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            this.textView = textView;

            this.textView.BackgroundRenderers.Add(this);
        }
        public KnownLayer Layer
        {
            get { return KnownLayer.Selection; }
        }
        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (result == null)
                return;

            foreach (var line in result)
            {
                // The visual line is built if it does not exist yet, and a null result skips that
                // line.
                VisualLine l = textView.GetOrConstructVisualLine(line.Line);
                if (l != null)
                {
                    // The top of the first text row is converted to viewport coordinates by
                    // subtracting the vertical scroll. For example, a line at document y 400 with
                    // a scroll of 350 is drawn at 50.
                    var y = l.GetTextLineVisualYPosition(l.TextLines[0], VisualYPosition.LineTop) - textView.ScrollOffset.Y;

                    // The rectangle spans the whole view width and the full visual line height,
                    // which covers all wrapped rows.
                    drawingContext.DrawRectangle(line.BackgroundBrush, line.BorderPen, new System.Windows.Rect(0.0, y, textView.ActualWidth, l.Height));
                }
            }
        }
    }
}
