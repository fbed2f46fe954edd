using System.Windows.Controls;

namespace HHTools
{
    /// <summary>
    /// The element a CursorAdorner adorns.
    /// </summary>
    public class ElementCursorDecorator : Decorator
    {
    }
}
