using System;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    /// <summary>
    /// Canvas of the nodal editor. It measures to the area its children cover, so a scroll viewer
    /// can scroll it; StartOffset and CanvasSize are that area's top-left corner and size.
    /// </summary>
    public class HHCanvas : Canvas
    {
        public Point StartOffset { get; private set; }
        public Size CanvasSize { get; private set; }

        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            Rect area = Rect.Empty;
            foreach (UIElement child in InternalChildren)
            {
                double left = GetLeft(child), top = GetTop(child);
                area.Union(new Rect(new Point(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top), child.DesiredSize));
            }
            if (area.IsEmpty)
                area = new Rect();
            StartOffset = area.TopLeft;
            CanvasSize = area.Size;
            return new Size(Math.Max(0, area.Right), Math.Max(0, area.Bottom));
        }
    }
}
