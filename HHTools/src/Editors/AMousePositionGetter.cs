/*
 * Wraps either mouse or drag event arguments so that one caller can ask for a pointer position
 * relative to any element without knowing which kind of event supplied it.
 */
using System.Windows;
using System.Windows.Input;

namespace HHTools.Editors
{
    public class AMousePositionGetter
    {
        public MouseEventArgs MouseEventArgs;
        public DragEventArgs DragEventArgs;

        public AMousePositionGetter(MouseEventArgs e)
        {
            MouseEventArgs = e;
        }

        public AMousePositionGetter(DragEventArgs e)
        {
            DragEventArgs = e;
        }

        public Point GetPosition(IInputElement el)
        {
            if (MouseEventArgs != null) return MouseEventArgs.GetPosition(el);
            return DragEventArgs.GetPosition(el);
        }
    }
}
