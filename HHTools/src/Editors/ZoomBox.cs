/*
 * A minimap for a PanAndZoomViewer whose Content is an HHCanvas. It holds the viewer's own scale
 * and translate transforms, so changing them here moves the viewer directly. When either transform
 * changes, the slider (in percent) and the thumb rectangle are refreshed. Moving the slider
 * rescales, and dragging the thumb or clicking and dragging on the minimap translates. ZoomViewer
 * must already be set when the template is applied, and the PART_ZoomThumb, PART_ZoomCanvas and
 * PART_ZoomSlider parts are required; OnApplyTemplate throws if any is missing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace HHTools.Editors
{
    public class ZoomBox : Control
    {
        public static readonly DependencyProperty ZoomViewerProperty =
            DependencyProperty.Register("ZoomViewer", typeof(PanAndZoomViewer), typeof(ZoomBox));

        public PanAndZoomViewer ZoomViewer
        {
            get { return (PanAndZoomViewer)GetValue(ZoomViewerProperty); }
            set { SetValue(ZoomViewerProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            designerCanvas = ZoomViewer.Content as HHCanvas;

            if (designerCanvas == null)
            {
                throw new Exception("DesignerCanvas must not be null!");
            }

            zoomThumb = Template.FindName("PART_ZoomThumb", this) as Thumb;
            if (zoomThumb == null)
            {
                throw new Exception("PART_ZoomThumb template is missing!");
            }

            zoomCanvas = Template.FindName("PART_ZoomCanvas", this) as Canvas;
            if (zoomCanvas == null)
            {
                throw new Exception("PART_ZoomCanvas template is missing!");
            }

            zoomSlider = Template.FindName("PART_ZoomSlider", this) as Slider;
            if (zoomSlider == null)
            {
                throw new Exception("PART_ZoomSlider template is missing!");
            }
            // LayoutUpdated repositions the thumb on every layout pass of the canvas.
            designerCanvas.LayoutUpdated += DesignerCanvas_LayoutUpdated;
            zoomThumb.DragDelta += Thumb_DragDelta;
            zoomCanvas.MouseDown += OnMouseDown;
            zoomCanvas.MouseUp += OnMouseUp;
            zoomCanvas.MouseMove += OnMouseMove;
            zoomSlider.ValueChanged += ZoomSlider_ValueChanged;

            // These are the viewer's current transform objects, not copies, so writes made here
            // move the viewer's content.
            scaleTransform = ZoomViewer.ScaleTransforms;
            translationTransform = ZoomViewer.TranslateTransforms;

            translationTransform.Changed += TransformsChanged;
            scaleTransform.Changed += TransformsChanged;
        }

        void TransformsChanged(object sender, EventArgs e)
        {
            // The flag stops ZoomSlider_ValueChanged from applying the programmatic slider change
            // back onto the scale.
            UpdatingSlider = true;
            // The slider shows the zoom in percent; for example, ScaleX 1.5 shows as 150.
            zoomSlider.Value = scaleTransform.ScaleX * 100;
            UpdateZoomThumb();
            UpdatingSlider = false;
        }

        void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!UpdatingSlider)
            {
                // Applies the ratio of new to old, so a slider move from 100 to 150 multiplies the
                // scale by 1.5; the translation is left as it is.
                double scale = e.NewValue / e.OldValue;
                scaleTransform.ScaleX *= scale;
                scaleTransform.ScaleY *= scale;
            }
        }

        public void CenterViewOnPosition(Point center)
        {
            // Chooses the translation so that content point center * scale + translation lands at
            // half the viewer size; for example, center X 400, scale 2 and width 800 give -800 +
            // 400 = -400.
            translationTransform.X = -center.X * scaleTransform.ScaleX + ZoomViewer.ActualWidth / 2;
            translationTransform.Y = -center.Y * scaleTransform.ScaleY + ZoomViewer.ActualHeight / 2;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (zoomCanvas.IsMouseCaptured)
            {
                Point position = e.GetPosition(zoomCanvas);
                // Converts the minimap point to a 0..1 fraction of the minimap, then to canvas
                // coordinates using CanvasSize and StartOffset.
                position = new Point(position.X / zoomCanvas.ActualWidth, position.Y / zoomCanvas.ActualHeight);
                position.X = position.X * designerCanvas.CanvasSize.Width + designerCanvas.StartOffset.X;
                position.Y = position.Y * designerCanvas.CanvasSize.Height + designerCanvas.StartOffset.Y;
                CenterViewOnPosition(position);
            }
            e.Handled = true;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (zoomCanvas.IsMouseCaptured)
            {
                zoomCanvas.ReleaseMouseCapture();
            }
            e.Handled = true;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Point position = e.GetPosition(zoomCanvas);
                position = new Point(position.X / zoomCanvas.ActualWidth, position.Y / zoomCanvas.ActualHeight);
                position.X = position.X * designerCanvas.CanvasSize.Width + designerCanvas.StartOffset.X;
                position.Y = position.Y * designerCanvas.CanvasSize.Height + designerCanvas.StartOffset.Y;
                CenterViewOnPosition(position);
                // Capture makes later moves keep re-centring until the button is released.
                zoomCanvas.CaptureMouse();
            }
            e.Handled = true;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double scale, xOffset, yOffset;
            InvalidateScale(out scale, out xOffset, out yOffset);
            // One minimap pixel is 1/scale content units, and one content unit is ScaleX viewer
            // pixels; for example, scale 0.1, ScaleX 2 and a 10-pixel drag move the translation by
            // -200.
            double x = translationTransform.X - e.HorizontalChange / (scale / scaleTransform.ScaleX);
            double y = translationTransform.Y - e.VerticalChange / (scale / scaleTransform.ScaleY);

            // lowerBound is the highest translation allowed (canvas start at the viewer's edge)
            // and upperBound the lowest (canvas end at the far edge). The upper clamp runs first,
            // so when the canvas is smaller than the viewer the lower bound wins.
            double lowerBoundX = -designerCanvas.StartOffset.X * scaleTransform.ScaleX;
            double lowerBoundY = -designerCanvas.StartOffset.Y * scaleTransform.ScaleY;
            double upperBoundY = -(designerCanvas.CanvasSize.Height * scaleTransform.ScaleY -
                                   ZoomViewer.ActualHeight + designerCanvas.StartOffset.Y * scaleTransform.ScaleY);
            double upperBoundX = -(designerCanvas.CanvasSize.Width * scaleTransform.ScaleX -
                                   ZoomViewer.ActualWidth + designerCanvas.StartOffset.X * scaleTransform.ScaleX);

            x = x < upperBoundX ? upperBoundX : x;
            x = x > lowerBoundX ? lowerBoundX : x;
            y = y < upperBoundY ? upperBoundY : y;
            y = y > lowerBoundY ? lowerBoundY : y;

            translationTransform.X = x;
            translationTransform.Y = y;
        }

        private void UpdateZoomThumb()
        {
            double scale, xOffset, yOffset;
            InvalidateScale(out scale, out xOffset, out yOffset);
            // The thumb covers the part of the canvas currently visible: viewer size divided by
            // zoom gives content units, and multiplying by scale gives minimap pixels.
            zoomThumb.Width = ZoomViewer.ActualWidth * scale / scaleTransform.ScaleX;
            zoomThumb.Height = ZoomViewer.ActualHeight * scale / scaleTransform.ScaleY;
            // The content coordinate shown at the viewer's top-left corner.
            double x = -translationTransform.X / scaleTransform.ScaleX;
            double y = -translationTransform.Y / scaleTransform.ScaleY;
            Canvas.SetLeft(zoomThumb, (xOffset + (x - designerCanvas.StartOffset.X) * scale));
            Canvas.SetTop(zoomThumb, yOffset + ((y - designerCanvas.StartOffset.Y) * scale));
        }

        private void DesignerCanvas_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateZoomThumb();
        }

        /// <summary>
        /// Fits the whole canvas into the minimap while keeping its aspect ratio, and centres it.
        /// For example, a 2000x1000 canvas in a 200x200 minimap gives scale 0.1, xOffset 0 and
        /// yOffset 50.
        /// </summary>
        private void InvalidateScale(out double scale, out double xOffset, out double yOffset)
        {
            double w = designerCanvas.CanvasSize.Width;
            double h = designerCanvas.CanvasSize.Height;

            double actualWidth = zoomCanvas.ActualWidth;
            double actualHeight = zoomCanvas.ActualHeight;
            double scaleX = actualWidth / w;
            double scaleY = actualHeight / h;
            scale = scaleX < scaleY ? scaleX : scaleY;
            xOffset = (actualWidth - scale * w) / 2f;
            yOffset = (actualHeight - scale * h) / 2f;
        }

        private Thumb zoomThumb;
        private Canvas zoomCanvas;
        private Slider zoomSlider;
        private ScaleTransform scaleTransform;
        private TranslateTransform translationTransform;
        private HHCanvas designerCanvas;
        /// <summary>
        /// True while TransformsChanged is writing the slider.
        /// </summary>
        private bool UpdatingSlider;
    }
}
