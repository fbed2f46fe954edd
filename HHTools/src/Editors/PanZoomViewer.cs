/*
 * Lets the user pan and zoom the content's first visual child by giving it a render transform
 * built from the scale transform followed by the translate transform. Input comes from whatever
 * element is passed to SetControl: the middle button drags, the wheel zooms about the cursor and
 * Escape resets. Every change is applied as a short eased animation rather than by setting the
 * transform values directly. The m_CanTranslate flag blocks dragging while a zoom animation runs,
 * and the zoom's completion updates the drag offset so that a drag still in progress continues
 * from the zoomed position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HHTools.Editors
{
    /// <summary>
    /// This element allows you to pan and zoom a FrameworkElement.  
    /// </summary>
    public class PanZoomViewer : ContentControl
    {
        /// <summary>
        /// The ScaleTransforms dependency property's name.
        /// </summary>
        public static readonly DependencyProperty ScaleTransformsProperty =
            DependencyProperty.Register(
                "ScaleTransforms",
                typeof(ScaleTransform),
                typeof(PanZoomViewer),
                new UIPropertyMetadata(new ScaleTransform()) { IsAnimationProhibited = false });
        /// <summary>
        /// The TranslateTransforms dependency property's name.
        /// </summary>
        public static readonly DependencyProperty TranslateTransformsProperty =
            DependencyProperty.Register(
                "TranslateTransforms",
                typeof(TranslateTransform),
                typeof(PanZoomViewer),
                new UIPropertyMetadata(new TranslateTransform()) { IsAnimationProhibited = false });

        /// <summary>
        /// Gets or sets the ScaleTransforms property.
        /// </summary>
        public ScaleTransform ScaleTransforms
        {
            get { return (ScaleTransform)GetValue(ScaleTransformsProperty); }
            set { SetValue(ScaleTransformsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TranslateTransforms property.
        /// </summary>
        public TranslateTransform TranslateTransforms
        {
            get { return (TranslateTransform)GetValue(TranslateTransformsProperty); }
            set { SetValue(TranslateTransformsProperty, value); }
        }

        /// <summary>
        /// ScreenStartPoint is the cursor position in viewer coordinates when the middle button
        /// went down, and startOffset is the translation at that moment; a drag moves the content
        /// to startOffset plus the cursor's displacement since then.
        /// </summary>
        private Point ScreenStartPoint = new Point(0, 0);
        private Point startOffset = new Point(0, 0);
        /// <summary>
        /// Cleared by DoZoom and set again by ZoomAnimation_Completed, so mouse moves do not fight
        /// a running zoom animation.
        /// </summary>
        private bool m_CanTranslate = true;

        private FrameworkElement source;
        private TransformGroup transformGroup;
        private double ZoomFactor;

        public PanZoomViewer()
        {
            DefaultZoomFactor = 1.8;
            MaximumZoom = Double.MaxValue;
            // Double.MinValue is the most negative double, so by default neither bound limits the
            // zoom.
            MinimumZoom = Double.MinValue;
        }

        public double DefaultZoomFactor { get; set; }
        public double MaximumZoom { get; set; }
        public double MinimumZoom { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Setup();  // don't use Loaded, it is unreliable
        }

        private void Setup()
        {
            // The transform is applied to the first visual child. This needs the template to be
            // applied, which is why Setup runs from OnApplyTemplate.
            source       = VisualTreeHelper.GetChild(this, 0) as FrameworkElement;
            transformGroup = new TransformGroup();
            // A frozen transform cannot be animated, so an unfrozen copy holding its current
            // values replaces it before it is used.
            if (ScaleTransforms.IsFrozen)
            {
                ScaleTransforms = ScaleTransforms.CloneCurrentValue();
            }
            if (TranslateTransforms.IsFrozen)
            {
                TranslateTransforms = TranslateTransforms.CloneCurrentValue();
            }
            // Scale comes first, so a content point p is drawn at p * scale + translate; DoZoom's
            // translation formula depends on this order.
            transformGroup.Children.Add(ScaleTransforms);
            transformGroup.Children.Add(TranslateTransforms);
            source.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Until this is called, no input reaches the handlers. Wheel events also need Setup to
        /// have run, because they use transformGroup.
        /// </summary>
        public void SetControl(UIElement e)
        {
            e.KeyDown += source_KeyDown;
            e.MouseMove += control_MouseMove;

            e.MouseDown += source_MouseDown;
            e.MouseUp += source_MouseUp;
            e.MouseWheel += source_MouseWheel;
        }

        private void  source_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Reset();
            }
        }

        private void source_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ZoomFactor = DefaultZoomFactor;
            // A zero or downward delta zooms out by the reciprocal, so with the default of 1.8
            // each notch scales by about 0.556.
            if (e.Delta <= 0)
            {
                ZoomFactor = 1.0 / DefaultZoomFactor;
            }

            Point physicalPosition = e.GetPosition(this);

            // The inverse transform turns the cursor position into content coordinates. DoZoom
            // needs that content point to keep it under the cursor.
            DoZoom(ZoomFactor, transformGroup.Inverse.Transform(physicalPosition), physicalPosition);
        }

        private void source_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button released while the viewer holds capture ends the drag, not only the
            // middle button.
            if (IsMouseCaptured)
            {
                Cursor = Cursors.Arrow;
                ReleaseMouseCapture();
            }
        }

        private void source_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                ScreenStartPoint = e.GetPosition(this);
                startOffset = new Point(TranslateTransforms.X, TranslateTransforms.Y);

                CaptureMouse();
                Cursor = Cursors.ScrollAll;
            }
        }

        private void control_MouseMove(object sender, MouseEventArgs e)
        {
            // This handler moves the content only during a middle-button drag and only when no
            // zoom animation is running.
            if (!IsMouseCaptured || !m_CanTranslate)
            {
                return;
            }

            Point physicalPosition = e.GetPosition(this);

            DoubleAnimation animationX = CreateAnimation(physicalPosition.X - ScreenStartPoint.X + startOffset.X);
            animationX.Freeze();
            DoubleAnimation animationY = CreateAnimation(physicalPosition.Y - ScreenStartPoint.Y + startOffset.Y);
            animationY.Freeze();

            // Compose lets each new target blend with the animation still running from the
            // previous mouse move, so fast moves stay smooth.
            TranslateTransforms.BeginAnimation(TranslateTransform.XProperty, animationX, HandoffBehavior.Compose);
            TranslateTransforms.BeginAnimation(TranslateTransform.YProperty, animationY, HandoffBehavior.Compose);
            e.Handled = true;
        }

        private static DoubleAnimation CreateAnimation(double toValue)
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(250));

            // HoldEnd keeps the target value after the 250 ms have passed, so the transform stays
            // where it was moved.
            var animation = new DoubleAnimation(toValue, duration)
            {
                AccelerationRatio = 0.1,
                DecelerationRatio = 0.9,
                FillBehavior      = FillBehavior.HoldEnd
            };
            return animation;
        }

        public void DoZoom(double deltaZoom, Point mousePosition, Point physicalPosition)
        {
            Vector vector = new Vector(ScaleTransforms.ScaleX, ScaleTransforms.ScaleY);
            vector = vector * deltaZoom;

            // Each axis is clamped on its own, so a non-uniform scale is clamped per axis.
            if (vector.X < MinimumZoom)
            {
                vector.X = MinimumZoom;
            }
            else if (vector.X > MaximumZoom)
            {
                vector.X = MaximumZoom;
            }
            if (vector.Y < MinimumZoom)
            {
                vector.Y = MinimumZoom;
            }
            else if (vector.Y > MaximumZoom)
            {
                vector.Y = MaximumZoom;
            }

            // This is the translation that keeps the content point under the cursor: physical
            // minus content times the new scale. For example, at scale 1 and offset 0 with the
            // cursor at x = 100, a factor of 1.8 gives -(100 * 1.8 - 100) = -80, and 100 * 1.8 -
            // 80 = 100.
            DoubleAnimation animationX = CreateAnimation(-1 * (mousePosition.X * vector.X - physicalPosition.X));
            // The handler has to be attached before Freeze, because a frozen animation cannot be
            // changed. Only X reports completion; Y has the same duration.
            animationX.Completed += ZoomAnimation_Completed;
            animationX.Freeze();

            DoubleAnimation animationY = CreateAnimation(-1 * (mousePosition.Y * vector.Y - physicalPosition.Y));
            animationY.Freeze();

            m_CanTranslate = false;
           
            // SnapshotAndReplace starts from the current animated value and replaces any running
            // pan animation.
            TranslateTransforms.BeginAnimation(TranslateTransform.XProperty, animationX, HandoffBehavior.SnapshotAndReplace);
            TranslateTransforms.BeginAnimation(TranslateTransform.YProperty, animationY, HandoffBehavior.SnapshotAndReplace);

            DoubleAnimation animationX2 = CreateAnimation(vector.X);
            animationX2.Freeze();
            DoubleAnimation animationY2 = CreateAnimation(vector.Y);
            animationY2.Freeze();

            ScaleTransforms.BeginAnimation(ScaleTransform.ScaleXProperty, animationX2, HandoffBehavior.SnapshotAndReplace);
            ScaleTransforms.BeginAnimation(ScaleTransform.ScaleYProperty, animationY2, HandoffBehavior.SnapshotAndReplace);
        }

        private void ZoomAnimation_Completed(object sender, EventArgs e)
        {
            // The drag base becomes the post-zoom translation, because a drag in progress measured
            // its offset from before the zoom.
            startOffset = new Point(TranslateTransforms.X, TranslateTransforms.Y);
            m_CanTranslate = true;
        }

        public void Reset()
        {
            // This animates back to the identity transform, with no translation and a scale of 1.
            TranslateTransforms.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0));
            TranslateTransforms.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0));

            ScaleTransforms.BeginAnimation(ScaleTransform.ScaleXProperty, CreateAnimation(1));
            ScaleTransforms.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1));
        }
    }
}
