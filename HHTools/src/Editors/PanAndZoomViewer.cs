/*
 * A ContentControl that applies a scale followed by a translation to its first visual child, with
 * both transforms held in dependency properties. Input comes from whatever element is passed to
 * SetControl: a middle-button drag pans, the wheel zooms around the cursor by DefaultZoomFactor,
 * and Escape resets the view. Setup runs from OnApplyTemplate and must happen before any handler
 * fires, because the handlers use source and transformGroup. Every zoom change goes through the
 * CurrentZoom setter, which writes the scale and then notifies ZoomChangedHandler and
 * PropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;

namespace HHTools.Editors
{
    public class PanAndZoomViewer : ContentControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region DependencyProperties

        #region ScaleTransforms DependencyProperty

        public ScaleTransform ScaleTransforms
        {
            get { return (ScaleTransform)GetValue(ScaleTransformsProperty); }
            set { SetValue(ScaleTransformsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ScaleTransforms.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ScaleTransformsProperty =
            DependencyProperty.Register("ScaleTransforms", typeof(ScaleTransform), typeof(PanAndZoomViewer), new UIPropertyMetadata(new ScaleTransform()));

        #endregion ScaleTransforms DependencyProperty

        #region TranslateTransforms DependencyProperty

        public TranslateTransform TranslateTransforms
        {
            get { return (TranslateTransform)GetValue(TranslateTransformsProperty); }
            set { SetValue(TranslateTransformsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TranslateTransforms.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TranslateTransformsProperty =
            DependencyProperty.Register("TranslateTransforms", typeof(TranslateTransform), typeof(PanAndZoomViewer), new UIPropertyMetadata(new TranslateTransform()));


        #endregion TranslateTransforms DependencyProperty

        #endregion DependencyProperties

        //hold where see the world is relative to screen right now
        private Point ScreenStartPoint = new Point(0, 0);

        /// <summary>
        /// Translation at the moment a pan began; the mouse delta is added to it.
        /// </summary>
        private Point startOffset = new Point(0, 0);

        /// <summary>
        /// Scale comes first and translation second, so a content point p appears at p * zoom +
        /// translation.
        /// </summary>
        public TransformGroup transformGroup;

        private FrameworkElement source;
        /// <summary>
        /// control_MouseMove pans only while this is true; DoZoom sets it back to true.
        /// </summary>
        private bool m_CanTranslate = true;

        public delegate void ZoomChanged(double zoomFactor);

        /// <summary>
        /// Called with the new zoom value every time CurrentZoom is set.
        /// </summary>
        public ZoomChanged ZoomChangedHandler;

        public PanAndZoomViewer()
        {
            // Each wheel step multiplies the zoom by 1.8 or by 1/1.8 (about 0.556); the extreme
            // limits below mean no clamping happens unless the caller sets tighter ones.
            DefaultZoomFactor = 1.8;
            ZoomFactor = DefaultZoomFactor;
            MaximumZoom = double.MaxValue;
            MinimumZoom = double.MinValue;
        }

        public double DefaultZoomFactor
        {
            get;
            set;
        }

        public double MaximumZoom
        {
            get;
            set;
        }

        public double MinimumZoom
        {
            get;
            set;
        }

        /// <summary>
        /// The last step factor applied; CenterView reuses it.
        /// </summary>
        double ZoomFactor;
        double _CurrentZoom = 1;
        /// <summary>
        /// Writing this sets both ScaleX and ScaleY, so zoom is always uniform; Reset and DoZoom
        /// both go through this setter.
        /// </summary>
        public double CurrentZoom
        {
            set
            {
                _CurrentZoom = value;

                ScaleTransforms.ScaleX = value;
                ScaleTransforms.ScaleY = value;
                if (ZoomChangedHandler != null)
                {
                    ZoomChangedHandler(_CurrentZoom);
                }

                OnPropertyChanged("CurrentZoom");
            }

            get
            {
                return _CurrentZoom;
            }
        }

        /// <summary>
        /// return the transformed point by actual zoom
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public Point TransformPoint(Point pt)
        {
            // Applies only the scale, without the current translation.
            return ScaleTransforms.Transform(pt);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Setup();
        }

        private void Setup()
        {
            // The first visual child of this control (the root of its applied template) is the
            // element that gets transformed.
            source = VisualTreeHelper.GetChild(this, 0) as FrameworkElement;
            transformGroup = new TransformGroup();
            // A default transform taken from property metadata can be frozen, and writes to a
            // frozen one throw; cloning gives this instance its own writable copy.
            if (ScaleTransforms.IsFrozen)
            {
                ScaleTransforms = ScaleTransforms.CloneCurrentValue();
            }
            if (TranslateTransforms.IsFrozen)
            {
                TranslateTransforms = TranslateTransforms.CloneCurrentValue();
            }

            transformGroup.Children.Add(ScaleTransforms);
            transformGroup.Children.Add(TranslateTransforms);

            // Replaces any RenderTransform the element already had.
            source.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Handlers go on e, while mouse capture is taken on source; each call adds another set of
        /// handlers, and it needs Setup to have run first.
        /// </summary>
        public void SetControl(UIElement e)
        {
            e.KeyDown += new KeyEventHandler(source_KeyDown);
            e.MouseMove += new MouseEventHandler(control_MouseMove);
            e.MouseDown += new MouseButtonEventHandler(source_MouseDown);
            e.MouseUp += new MouseButtonEventHandler(source_MouseUp);
            e.MouseWheel += new MouseWheelEventHandler(source_MouseWheel);
        }

        private void source_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Reset();
            }
        }

        private void source_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            bool bResume = false;

            // Capture is dropped during the zoom and retaken afterwards with fresh start points,
            // so a pan in progress continues from the new translation instead of jumping back.
            if (source.IsMouseCaptured)
            {
                source.ReleaseMouseCapture();
                bResume = true;
            }

            ZoomFactor = DefaultZoomFactor;
            // A zero delta also counts as zooming out.
            if (e.Delta <= 0)
            {
                //we're zooming out
                ZoomFactor = 1f / DefaultZoomFactor;
            }

            Point pos = e.GetPosition(this);
            // The inverse transform turns the cursor's screen point into content coordinates, so
            // that content point stays under the cursor after the zoom.
            DoZoom(ZoomFactor, transformGroup.Inverse.Transform(pos), pos);
            if (bResume)
            {
                ScreenStartPoint = e.GetPosition(this);
                startOffset = new Point(TranslateTransforms.X, TranslateTransforms.Y);
                source.CaptureMouse();
            }
        }

        private void source_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (source.IsMouseCaptured)
            {
                this.Cursor = Cursors.Arrow;
                source.ReleaseMouseCapture();
            }
        }

        private void source_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the middle button starts a pan.
            if (e.ChangedButton == MouseButton.Middle)
            {
                ScreenStartPoint = e.GetPosition(this);
                startOffset = new Point(TranslateTransforms.X, TranslateTransforms.Y);
                source.CaptureMouse();
                this.Cursor = Cursors.ScrollAll;
            }
        }

        private void control_MouseMove(object sender, MouseEventArgs e)
        {
            if (!source.IsMouseCaptured || !m_CanTranslate)
            {
                return;
            }

            Point TargetPosition = e.GetPosition(this);
            // Translation equals the start offset plus the mouse movement since the press; for
            // example, offset 10, press at 100 and move to 130 give X = 40.
            TranslateTransforms.X = (TargetPosition.X - ScreenStartPoint.X) + startOffset.X;
            TranslateTransforms.Y = (TargetPosition.Y - ScreenStartPoint.Y) + startOffset.Y;
        }

        /// <summary>
        /// Zooms around the middle of the viewer by the last ZoomFactor (1.8 until the wheel is
        /// used), so this also changes the zoom level.
        /// </summary>
        public void CenterView()
        {
            Point pos = new Point((this.ActualWidth / 2), (this.ActualHeight / 2));
            DoZoom(ZoomFactor, transformGroup.Inverse.Transform(pos), pos);
        }

        /// <summary>
        /// mousePosition is in content coordinates and physicalPosition in viewer coordinates. The
        /// translation is physicalPosition - mousePosition * zoom, so that content point lands back
        /// on physicalPosition. For example, content X 50 and screen X 200, going from zoom 1 to
        /// 1.8, give X = 200 - 90 = 110, and 50 * 1.8 + 110 = 200.
        /// </summary>
        public void DoZoom(double deltaZoom, Point mousePosition, Point physicalPosition)
        {
            double tempZoom = CurrentZoom;
            tempZoom *= deltaZoom;

            if (tempZoom < MinimumZoom)
            {
                tempZoom = MinimumZoom;
            }
            else if (tempZoom > MaximumZoom)
            {
                tempZoom = MaximumZoom;
            }
            //CanTranslate needs to be true, so that new translation offsets are calculated
            m_CanTranslate = true;
            TranslateTransforms.X = -1 * ((mousePosition.X * tempZoom) - physicalPosition.X);
            TranslateTransforms.Y = -1 * ((mousePosition.Y * tempZoom) - physicalPosition.Y);

            // Set after the translation, so ZoomChangedHandler and PropertyChanged see the final
            // view.
            CurrentZoom = tempZoom;
        }

        /// <summary>
        /// Returns to the identity view: no offset and a zoom of 1.
        /// </summary>
        public void Reset()
        {
            TranslateTransforms.X = 0;
            TranslateTransforms.Y = 0;
            CurrentZoom = 1;
        }
    }
}
