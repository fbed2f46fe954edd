using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace HHTools.Editors
{
    /// <summary>
    /// A link of the nodal editor: a curve from an output's connector to an input's connector,
    /// redrawn whenever one of the two blocks moves or resizes.
    /// </summary>
    public class VirtualLink : INodalEditorVirtualChild, IDisposable
    {
        private BlockLinkData m_Data;
        private Path m_Path;
        private Rect m_Bounds;

        public event EventHandler BoundsChanged;

        public VirtualLink(BlockLinkData data)
        {
            m_Data = data;
            Build();
        }

        public Rect Bounds { get { return m_Bounds; } }

        public UIElement Visual { get { return m_Path; } }

        public UIElement CreateVisual()
        {
            if (m_Path == null)
            {
                m_Path = new Path { Stroke = Brushes.WhiteSmoke, StrokeThickness = 2, IsHitTestVisible = false };
                m_Data.Input.OwnerVisualBlock.BoundsChanged += OnBlockBoundsChanged;
                m_Data.Output.OwnerVisualBlock.BoundsChanged += OnBlockBoundsChanged;
                Build();
            }
            return m_Path;
        }

        public void DisposeVisual()
        {
            if (m_Path == null)
                return;
            m_Data.Input.OwnerVisualBlock.BoundsChanged -= OnBlockBoundsChanged;
            m_Data.Output.OwnerVisualBlock.BoundsChanged -= OnBlockBoundsChanged;
            m_Path = null;
        }

        public void Move(Point at)
        {
            m_Bounds.Location = at;
            if (m_Path != null)
            {
                Canvas.SetLeft(m_Path, at.X);
                Canvas.SetTop(m_Path, at.Y);
            }
        }

        public void Dispose()
        {
            DisposeVisual();
        }

        private void OnBlockBoundsChanged(object sender, EventArgs e)
        {
            Build();
        }

        /// <summary>
        /// Where a field's connector is on the canvas: the block's position plus the connector's
        /// place inside the block, or the middle of the block's side while the block is not laid
        /// out yet.
        /// </summary>
        private static Point ConnectorPoint(BaseFieldData field, bool output)
        {
            VirtualBlock block = field.OwnerVisualBlock;
            Rect r = block.m_Rect;
            FrameworkElement c = field.FieldConnector;
            if (c != null && block.Visual != null && c.IsDescendantOf(block.Visual))
                return c.TranslatePoint(new Point(c.ActualWidth / 2, c.ActualHeight / 2), block.Visual) + (Vector)r.Location;
            return new Point(output ? r.Right : r.Left, r.Top + r.Height / 2);
        }

        private void Build()
        {
            Point from = ConnectorPoint(m_Data.Output, true);
            Point to = ConnectorPoint(m_Data.Input, false);
            m_Bounds = new Rect(from, to);
            if (m_Path == null)
                return;

            // A horizontal S-curve, drawn relative to the top-left corner of the bounds.
            Vector origin = (Vector)m_Bounds.Location;
            Point a = from - origin, b = to - origin;
            double bend = Math.Max(30, Math.Abs(b.X - a.X) / 2);
            PathFigure figure = new PathFigure { StartPoint = a };
            figure.Segments.Add(new BezierSegment(new Point(a.X + bend, a.Y), new Point(b.X - bend, b.Y), b, true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            m_Path.Data = geometry;
            Move(m_Bounds.Location);
            if (BoundsChanged != null)
                BoundsChanged(this, EventArgs.Empty);
        }
    }
}
