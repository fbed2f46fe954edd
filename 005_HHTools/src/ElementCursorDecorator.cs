using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace HHTools
{
    /// <summary>
    /// Shows CursorElement in place of the mouse pointer while the pointer is over the decorated
    /// child, drawn in the adorner layer by a CursorAdorner that follows the pointer.
    /// </summary>
    public class ElementCursorDecorator : Decorator
    {
        CursorAdorner m_Adorner;

        public UIElement CursorElement { get; set; }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (CursorElement == null || layer == null || m_Adorner != null)
                return;
            CursorElement.IsHitTestVisible = false;
            CursorElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            m_Adorner = new CursorAdorner(this, CursorElement) { IsHitTestVisible = false, Offset = e.GetPosition(this) };
            layer.Add(m_Adorner);
            Cursor = Cursors.None;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_Adorner != null)
                m_Adorner.Offset = e.GetPosition(this);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_Adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(this).Remove(m_Adorner);
            m_Adorner = null;
            ClearValue(CursorProperty);
        }
    }
}
