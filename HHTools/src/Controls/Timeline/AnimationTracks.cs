/*
 * A WPF canvas that draws a time ruler and one horizontal bar per item in Tracks, and lets the
 * mouse scrub, select, move and stretch those bars. Time maps to x as seconds * ScalingFactor +
 * ScrollingOffset in rendering and hit testing, so the two properties are pixels per second and a
 * pixel shift. OnRender draws the ruler, then rows numbered from 1 for items whose IsTrack() is
 * true, and OnMouseDown uses the same numbering and 26-pixel row pitch to pick a bar. A press
 * records the selection and action, each move applies the time delta since the last
 * m_CurrentPosition, and release ends capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Utils;

namespace HHTools.Controls.Timeline
{
    public class AnimationTracks : Canvas
    {

        ////////////////////////////////////////

        public event EventHandler CurrentPositionChanged;
        /// <summary>
        /// Backing store for m_CurrentPosition; written only through that property, so its change
        /// logic always runs.
        /// </summary>
        TimeSpan _currentPosition;
        
        /// <summary>
        /// When true, position changes still move the cursor and may recenter the view, but
        /// CurrentPositionChanged is not raised.
        /// </summary>
        public bool m_Freeze;

        /// <summary>
        /// Cursor time. Each assignment, even of an unchanged value, runs
        /// RaiseCurrentPositionChanged.
        /// </summary>
        public TimeSpan m_CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                _currentPosition = value;
                RaiseCurrentPositionChanged();
            }
        }

        /// <summary>
        /// Brushes read by the render methods; changing one shows on the next redraw, as these
        /// setters do not invalidate the visual.
        /// </summary>
        public SolidColorBrush m_LineColor { get; set; }
        public SolidColorBrush m_TrackColor { get; set; }
        public SolidColorBrush m_TrackColorSelected { get; set; }
        public SolidColorBrush m_TrackColorEvent { get; set; }
        public SolidColorBrush m_CursorColor { get; set; }
        public SolidColorBrush m_TextColor { get; set; }
        public SolidColorBrush m_SublineColor { get; set; }
        public SolidColorBrush m_OverlayColor1 { get; set; }
        public SolidColorBrush m_OverlayColor2 { get; set; }

        /// <summary>
        /// Optional; when its Duration has a TimeSpan, its span from BeginTime is shaded in the
        /// ruler header.
        /// </summary>
        public MediaTimeline m_Timeline { get; set; }

        /// <summary>
        /// Height of the ruler band in pixels; tick labels sit 12 pixels above its bottom and the
        /// cursor line spans it.
        /// </summary>
        public float HeaderHeight { get; set; }

        /// <summary>
        /// Pixels per second. The mouse wheel and Alt-drag clamp it to 15..1000, and OnRender draws
        /// nothing of its own below 0.15.
        /// </summary>
        public double ScalingFactor
        {
            get { return (double)GetValue(ScalingFactorProperty); }
            set { SetValue(ScalingFactorProperty, value); }
        }

        /// <summary>
        /// Values below 0.0001, including negatives, are undone by writing the old value back,
        /// which reenters this callback with that old value; this keeps the divisions by
        /// ScalingFactor in the mouse handlers away from zero.
        /// </summary>
        private static void OnScalingFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            AnimationTracks a = (AnimationTracks)d;

            double value = (double)(e.NewValue);
            if (value < 0.0001)
            {
                a.ScalingFactor = (double)e.OldValue;
            }

            a.InvalidateVisual();
            
        }
       
        /// <summary>
        /// Pixel shift added to every time-to-x conversion; time zero appears at x =
        /// ScrollingOffset.
        /// </summary>
        public double ScrollingOffset
        {
            get { return (double)GetValue(ScrollingOffsetProperty); }
            set { SetValue(ScrollingOffsetProperty, value); }
        }

        
        /// <summary>
        /// Pointer x at the middle-button press or the last pan step; panning adds only the
        /// movement since this point.
        /// </summary>
        double m_SaveOffsetX = 0;

        
        private static void OnScrollingOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            AnimationTracks a = d as AnimationTracks;


            // Every offset is kept; a negative one scrolls the ruler to later seconds.
            a.InvalidateVisual();
            
        }

        public AnimationTracks()
        {

            // A non-null transparent background makes the whole canvas hit-testable, so empty
            // areas still receive mouse events.
            Background = new SolidColorBrush(Colors.Transparent);

            m_Freeze = false;
            HeaderHeight = 20;
 
            SnapsToDevicePixels = true;

            m_LineColor = Brushes.Black;
            m_TrackColor = Brushes.Orange;
            m_TrackColorSelected = Brushes.OrangeRed;
            m_TrackColorEvent = Brushes.Purple;
            m_CursorColor = Brushes.DarkRed;
            m_TextColor = Brushes.DarkGray;
            m_SublineColor = Brushes.Gray;


            m_OverlayColor1 = new SolidColorBrush(Color.FromArgb(6, 255, 255, 255));
            m_OverlayColor2 = new SolidColorBrush(Color.FromArgb(12, 255, 255, 255));

            Tracks = new List<ITrack>();
            // Preview events reach this canvas before its child elements see them.
            PreviewMouseMove += new MouseEventHandler(OnMouseMove);
            PreviewMouseDown += new MouseButtonEventHandler(OnMouseDown);
            PreviewMouseUp += new MouseButtonEventHandler(OnMouseUp);
            PreviewMouseWheel += new MouseWheelEventHandler(OnMouseWheel);
            Loaded += OnLoaded;

            // Clipping hides ticks, labels and bars past the edges; the ruler loop draws up to two
            // seconds beyond the width.
            ClipToBounds = true;

        }

        /// <summary>
        /// Replaces the metadata defaults (10 pixels per second, offset 0) with 40 and 10 once the
        /// control is loaded.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            
            ScalingFactor = 40;
            ScrollingOffset = 10;
            
        }

        /// <summary>
        /// Draws the header: the optional timeline band, a top line, one tick and label per whole
        /// second, sub-second ticks when zoomed in, and the cursor.
        /// </summary>
        protected void OnRenderTimeline(DrawingContext dc)
        {

            Size pixelSize = PixelSnapHelpers.GetPixelSize(this);
            // The zero-thickness pen outlines rectangles as thinly as possible; the others are one
            // device pixel wide via pixelSize.
            Pen pen = new Pen(m_LineColor, 0); // Thin
            Pen penLine = new Pen(m_LineColor, pixelSize.Width);
            Pen penSubLine = new Pen(m_SublineColor, pixelSize.Width);
            Pen penCursorLine = new Pen(m_CursorColor, pixelSize.Width);

            double factor = ScalingFactor;

            if (m_Timeline != null && m_Timeline.Duration.HasTimeSpan)
            {
                // The band's left edge is clamped to 0 and its width to what is left of the
                // control; e.g. factor 40, offset 10, begin 2 s, duration 30 s and width 400 give
                // x = 90 and w = min(310, 1200) = 310.
                double x = Math.Max(0, PixelSnapHelpers.PixelAlign(m_Timeline.BeginTime.Value.TotalSeconds * factor + ScrollingOffset, pixelSize.Width));
                double w = Math.Min(Math.Max(0, ActualWidth - x), PixelSnapHelpers.PixelAlign(m_Timeline.Duration.TimeSpan.TotalSeconds * factor, pixelSize.Width));
                if (w > 0)
                {
                    dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(50, 0, 50, 255)), pen, new Rect(x, 1, w, HeaderHeight - 2));
                }
            }

            double y = PixelSnapHelpers.PixelAlign(0, pixelSize.Height);
            double endWidth = PixelSnapHelpers.PixelAlign(ActualWidth, pixelSize.Width);
            dc.DrawLine(penLine, new Point(0, y), new Point(endWidth, y));

            double second=60;
            double x2 = 0;
            // Starts at -1, or at the second just left of the edge once scrolled to later seconds,
            // and runs one past the visible count so partially visible seconds at both edges still
            // get a tick.
            int firstSecond = (int)Math.Max(-1, Math.Floor(-ScrollingOffset / factor));
            for (int i=firstSecond; i < firstSecond + ActualWidth / factor + 2; ++i)
            {
                // Time + Label Pos
                double x = PixelSnapHelpers.PixelAlign(i * factor + ScrollingOffset, pixelSize.Width);
                double w = PixelSnapHelpers.PixelAlign(factor, pixelSize.Width);


                // Whole-second ticks run from y = 2 (HeaderHeight - 18 with the default 20) to y =
                // 8.
                double yMin = PixelSnapHelpers.PixelAlign(HeaderHeight -18 , pixelSize.Height);
                double yMax = PixelSnapHelpers.PixelAlign(8, pixelSize.Height);

                if (x <= ActualWidth)
                {

                    dc.DrawLine(penLine, new Point(x, yMin), new Point(x, yMax));
                    // The label is the whole second, nudged 2.5 pixels left to sit roughly on its
                    // tick.
                    dc.DrawText(new FormattedText(i.ToString(), System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface("Consolas"), 10, m_TextColor), new Point(x - 2.5, HeaderHeight-12));

                    x2 %= second;
                    x2 += factor;
                }

                // Sub Seconds
                const int maxDigits = 40;
                double x3 = 0;

                // Sub-ticks split each second into divider - 1 parts, with divider forced odd.
                // Factor 200 gives divider 5, factor2 = 50 and ticks at i + 0.25, 0.5, 0.75;
                // factor 120 gives 3 and one tick at i + 0.5; below 120 the inner loop never runs.
                int divider = (int)(factor / maxDigits);
                if (divider % 2 == 0)
                    divider--;

                double factor2 = factor / (divider - 1);

                for (int i2 = 1; i2 < divider - 1; ++i2)
                {
                    double x3Pos = x + i2 * factor2;

                    x3Pos = PixelSnapHelpers.PixelAlign(x3Pos, pixelSize.Width);
                    yMin = PixelSnapHelpers.PixelAlign(2, pixelSize.Height);
                    yMax = PixelSnapHelpers.PixelAlign(2+8, pixelSize.Height);
 
                    if (x3Pos <= ActualWidth)
                    {
                        dc.DrawLine(penSubLine, new Point(x3Pos, yMin), new Point(x3Pos, yMax));
                        x3 += factor2;

                        // Label value in seconds, e.g. second 3 with i2 = 1 of 4 parts gives 3.25.
                        float pos = i + (float)i2 / (divider-1);


                        String posText = String.Format("{0:0.##}", pos);
                        // Shifts each label left by 2.5 pixels per character, so longer texts such
                        // as 3.25 stay centred under their tick.
                        float offset = posText.Length * 2.5f;

                        dc.DrawText(new FormattedText(String.Format("{0:0.##}", pos), System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface("Consolas"), 10, m_TextColor), new Point(x3Pos - offset, HeaderHeight - 12));

                        x3 %= second;
                    }
                }


            }

            // Adds the offset like track and tick positions, so the cursor line matches the ruler.
            double posCursor = PixelSnapHelpers.PixelAlign(m_CurrentPosition.TotalSeconds * factor + ScrollingOffset, pixelSize.Width);
            // The cursor is drawn only within the header band and only while it falls inside the
            // control width.
            if (posCursor >= 0 && posCursor <= ActualWidth)
            {
                dc.DrawLine(penCursorLine, new Point(posCursor, HeaderHeight), new Point(posCursor, 0));
            }

        }

        /// <summary>
        /// Draws row currentIndex: a full-width stripe 23 pixels tall from currentIndex * 26 - 5,
        /// then the bar 18 pixels tall from currentIndex * 26 - 2. Index 1 covers y 21..44, just
        /// below the 20-pixel header.
        /// </summary>
        protected void OnRenderTrack(DrawingContext dc, ITrack t, int currentIndex)
        {

            Size pixelSize = PixelSnapHelpers.GetPixelSize(this);
            Pen pen = new Pen(m_LineColor, 0); // Thin
            Pen penLine = new Pen(m_LineColor, pixelSize.Width);
            Pen penCursorLine = new Pen(m_CursorColor, pixelSize.Width);

            double factor = ScalingFactor;

            double trackX = PixelSnapHelpers.PixelAlign(t.GetStartTime() * factor + ScrollingOffset, pixelSize.Width);
            // Width is capped at the space left to the right edge, so a bar starting beyond the
            // width gets 0.
            double trackWidth = Math.Min(Math.Max(0, ActualWidth - trackX), PixelSnapHelpers.PixelAlign(t.GetDuration() * factor, pixelSize.Width));

            // Alternating row background
            if (currentIndex % 2 != 0)
            {
                dc.DrawRectangle(m_OverlayColor1, pen, new Rect(0, PixelSnapHelpers.PixelAlign(currentIndex * 26 - 5, pixelSize.Width), PixelSnapHelpers.PixelAlign(ActualWidth, pixelSize.Width), PixelSnapHelpers.PixelAlign(23, pixelSize.Width)));
            }
            else
            {
                dc.DrawRectangle(m_OverlayColor2, pen, new Rect(0, PixelSnapHelpers.PixelAlign(currentIndex * 26 - 5, pixelSize.Width), PixelSnapHelpers.PixelAlign(ActualWidth, pixelSize.Width), PixelSnapHelpers.PixelAlign(23, pixelSize.Width)));
               }

            SolidColorBrush cl = m_TrackColor;
            // Compared by reference with the bar picked in OnMouseDown.
            if (t==m_CurrentSelectedTrack)
            {
                cl = m_TrackColorSelected;
            }

            // Zero-duration items and bars with no visible width are drawn as a 4-pixel marker
            // centred on their start x, in the event colour.
            if (trackWidth > 0 && t.GetDuration() > 0)
            {
                dc.DrawRectangle(cl, pen, new Rect(trackX, currentIndex * 26 - 2, trackWidth, 18));
            }
            else
            {
                dc.DrawRectangle(m_TrackColorEvent, pen, new Rect(trackX - 2, currentIndex * 26 - 2, 4, 18));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // At scales this small only the background from base.OnRender is drawn.
            if (ScalingFactor < 0.15000000596046448)
                return;

            OnRenderTimeline(dc);

            if (Tracks != null)
            {
                // Starts at 1 and rises only for items whose IsTrack() is true, leaving row 0 to
                // the header and keeping drawn rows gapless.
                int idx = 1;
                foreach (ITrack t in Tracks)
                {
                    if (t.IsTrack())
                    {
                        OnRenderTrack(dc, t, idx++);
                    }
                }
            }
        }


        /// <summary>
        /// These helpers read the global keyboard and mouse state at call time rather than the
        /// event arguments.
        /// </summary>
        private bool AltKeyPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
        }

        private bool ButtonRightPressed()
        {
            return (Mouse.RightButton & MouseButtonState.Pressed) == MouseButtonState.Pressed;
        }

        private bool ButtonLeftPressed()
        {
            return (Mouse.LeftButton & MouseButtonState.Pressed) == MouseButtonState.Pressed;
        }

        private bool ButtonMiddlePressed()
        {
            return (Mouse.MiddleButton & MouseButtonState.Pressed) == MouseButtonState.Pressed;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // e.Delta / 10 is integer division, so one standard notch of 120 changes the scale by
            // 12 pixels per second before clamping to 15..1000.
            ScalingFactor = Math.Min(1000, Math.Max(15, ScalingFactor + e.Delta / 10));
        }

        /// <summary>
        /// Clears the selection on every press. A left press moves the cursor to the clicked time
        /// and hit-tests bars; a middle press records the pan start. The mouse is captured either
        /// way, so moves outside the control keep arriving until release.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            m_CurrentSelectedTrack = null;

            if (ButtonLeftPressed())
            {
                // Ziehen/Bewegen?

                Point p = e.GetPosition(this);


                // Inverse of the render mapping, seconds = (x - offset) / factor; e.g. x 170,
                // offset 10, factor 40 gives 4 s.
                double currentTime = p.X - ScrollingOffset;
                currentTime = currentTime / ScalingFactor;
                // This may recenter the view, but currentTime is already fixed, so the hit test
                // below still uses the clicked time.
                m_CurrentPosition = TimeSpan.FromSeconds(currentTime);


                // Select Tracks
                if (Tracks != null)
                {
                    Size pixelSize = PixelSnapHelpers.GetPixelSize(this);
                    // Like rendering, this index counts only items where IsTrack() is true, so
                    // rows match drawn rows.
                    int idx = 1;

                    foreach (ITrack t in Tracks)
                    {
                        if (!t.IsTrack())
                            continue;
                        // Same row bounds as the stripe drawn in OnRenderTrack.
                        double y1 = PixelSnapHelpers.PixelAlign(idx * 26 - 5, pixelSize.Width);
                        double y2 = y1 + PixelSnapHelpers.PixelAlign(23, pixelSize.Width);

                        // Within the row, the first 4 pixels of a bar (4 / ScalingFactor seconds)
                        // stretch its start, the last 4 stretch its end and the rest moves it; the
                        // start edge is tested first, so it wins on bars under 8 pixels. At 40
                        // px/s a bar from 2 s lasting 1 s gives 2..2.1 s start, 2.9..3 s end,
                        // moving in between. A click in the row but outside the bar selects
                        // nothing and the scan goes on.
                        if (p.Y <= y2 && p.Y >= y1)
                        {
                            // Start Streching?
                            if (currentTime >= t.GetStartTime() && currentTime <= t.GetStartTime() + 4 / ScalingFactor)
                            {

                                m_CurrentSelectedTrack = t;
                                m_CurrentAction = EAction.Action_StretchStartTime;
                                Cursor = Cursors.SizeWE;
                                break;

                            }
                            // End Streching?
                            else if (currentTime >= (t.GetStartTime() + t.GetDuration()) - 4 / ScalingFactor && currentTime <= t.GetStartTime() + t.GetDuration())
                            {
                                m_CurrentSelectedTrack = t;
                                m_CurrentAction = EAction.Action_StretchDuration;
                                Cursor = Cursors.SizeWE;
                                break;
                            }
                            // Move?
                            else if (currentTime >= t.GetStartTime() && currentTime <= t.GetStartTime() + t.GetDuration())
                            {
                                m_CurrentSelectedTrack = t;
                                m_CurrentAction = EAction.Action_Move;
                                break;
                            }
                        }
                        // Reached only for rows with no hit; a hit breaks out first.
                        idx = idx + 1;

                    }
                }
            }

            // Scrollen/Navigation?
            if (ButtonMiddlePressed())
            {
                // Baseline for the first pan or zoom step in OnMouseMove.
                m_SaveOffsetX = e.GetPosition(this).X;
            }

            CaptureMouse();
            InvalidateVisual();
        }

        /// <summary>
        /// Left-drag edits the selected bar or scrubs the cursor; middle-drag pans or, with Alt,
        /// zooms. The visual is redrawn after every move, even with no button down.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ButtonLeftPressed())
            {
                // Ziehen/Bewegen?
                {
                    if (m_CurrentSelectedTrack != null)
                    {
                        Point p = e.GetPosition(this);
                        double currentTime = p.X - ScrollingOffset;
                        currentTime = currentTime / ScalingFactor;
                        TimeSpan currentPosition = TimeSpan.FromSeconds(currentTime);
                        // Seconds moved since the last handled position; applying it and then
                        // updating m_CurrentPosition makes each event add only its own step, e.g.
                        // 4.0 s to 4.25 s adds 0.25 s.
                        double difference = currentPosition.TotalSeconds - m_CurrentPosition.TotalSeconds;


                            switch (m_CurrentAction)
                            {
                                case EAction.Action_StretchDuration:
                                    {
                                        m_CurrentSelectedTrack.SetDuration(m_CurrentSelectedTrack.GetDuration() + difference);
                                    }
                                    break;
                                case EAction.Action_StretchStartTime:
                                    {
                                        // The start moves by the delta and the duration shrinks by
                                        // the same amount, so the end time stays fixed.
                                        m_CurrentSelectedTrack.SetStartTime(m_CurrentSelectedTrack.GetStartTime() + difference);
                                        m_CurrentSelectedTrack.SetDuration(m_CurrentSelectedTrack.GetDuration() - difference);
                                    }
                                    break;
                                    case EAction.Action_Move:
                                    {
                                        m_CurrentSelectedTrack.SetStartTime(m_CurrentSelectedTrack.GetStartTime() + difference);
                                    }
                                    
                                    break;

                            }

                        m_CurrentPosition = currentPosition;

                    }
                    else
                    {
                        Point p = e.GetPosition(this);
                        double currentTime = p.X - ScrollingOffset;
                        currentTime = currentTime / ScalingFactor;
                        // With no bar selected, a left-drag just scrubs the cursor.
                        m_CurrentPosition = TimeSpan.FromSeconds(currentTime);

                    }
                }
            }
            // Scrollen/Navigation?
            else if (ButtonMiddlePressed())
            {
                Point p = e.GetPosition(this);

                double diffX = p.X - m_SaveOffsetX;

                if (AltKeyPressed())
                {
                    // Alt-drag changes the scale by diffX / 10 on every move; m_SaveOffsetX is not
                    // updated in this branch, so diffX is measured from the press point and the
                    // scale keeps changing while the pointer stays away from it.
                    ScalingFactor = Math.Min(1000, Math.Max(15, ScalingFactor + diffX / 10.0f));
                }
                else
                {
                    // Panning adds the movement since the previous event, then moves the baseline
                    // to the current pointer.
                    ScrollingOffset += diffX;
                    m_SaveOffsetX = e.GetPosition(this).X;
                }

            }

            InvalidateVisual();
        }

        /// <summary>
        /// Ends a drag. The selected bar is kept, so it stays highlighted until the next press
        /// clears it.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            Cursor = null;

            ReleaseMouseCapture();
            InvalidateVisual();
        }

        /// <summary>
        /// E.g. width 400, cursor at 5 s and factor 40 give posCursor 200, so the offset becomes 0.
        /// </summary>
        public void CenterViewOnCursor()
        {
            Size pixelSize = PixelSnapHelpers.GetPixelSize(this);

            double posCursor = PixelSnapHelpers.PixelAlign(m_CurrentPosition.TotalSeconds * ScalingFactor, pixelSize.Width);
            // Sets the offset to put the cursor mid-width; the ruler adds the offset.
            ScrollingOffset = ActualWidth / 2 - posCursor;
        }

        /// <summary>
        /// Recenters when the cursor is within 10 pixels of either edge or outside the view, so
        /// scrubbing past an edge pages the view; this happens even while m_Freeze holds back the
        /// event.
        /// </summary>
        private void RaiseCurrentPositionChanged()
        {
            Size pixelSize = PixelSnapHelpers.GetPixelSize(this);
            double posCursor = PixelSnapHelpers.PixelAlign(m_CurrentPosition.TotalSeconds * ScalingFactor + ScrollingOffset, pixelSize.Width);

            const double cursorOffset = 10;
            if (posCursor > ActualWidth - cursorOffset || posCursor < cursorOffset)
            {
                CenterViewOnCursor();
            }

            if (CurrentPositionChanged != null && m_Freeze == false)
            {
                CurrentPositionChanged(this, EventArgs.Empty);
            }
        }

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// Defaults are 10 pixels per second and offset 0, both replaced in OnLoaded; changes run
        /// the callbacks above, which redraw.
        /// </summary>
        public static readonly DependencyProperty ScalingFactorProperty =
            DependencyProperty.Register("ScalingFactor", typeof(double), typeof(AnimationTracks),
                new PropertyMetadata(10.0, OnScalingFactorChanged));

        public static readonly DependencyProperty ScrollingOffsetProperty =
            DependencyProperty.Register("ScrollingOffset", typeof(double), typeof(AnimationTracks),
                new PropertyMetadata(0.0, OnScrollingOffsetChanged));



        /// <summary>
        /// Items drawn as rows; null skips drawing rows and hit testing. Neither assigning it nor
        /// changing the list triggers a redraw here.
        /// </summary>
        public List<ITrack> Tracks
        {
            get { return (List<ITrack>)GetValue(TracksProperty); }
            set { SetValue(TracksProperty, value); }
        }

        public static readonly DependencyProperty TracksProperty =
            DependencyProperty.Register("Tracks", typeof(List<ITrack>), typeof(AnimationTracks), new PropertyMetadata(null));



        /// <summary>
        /// Bar picked by the last left press, or null; read by OnMouseMove and OnRenderTrack.
        /// </summary>
        public ITrack m_CurrentSelectedTrack;

        /// <summary>
        /// What a left-drag does to m_CurrentSelectedTrack; only acted on while a bar is selected.
        /// </summary>
        public EAction m_CurrentAction;

        #endregion

    }


}
