using System.Windows;
using System.Windows.Input;

namespace HHTools
{
    /// <summary>
    /// A strip of the colour dialog (hue, alpha): a click, or a drag with the button held, picks
    /// the value under the pointer.
    /// </summary>
    public abstract class StripChooser : FrameworkElement
    {
        protected abstract void Pick(MouseEventArgs e);

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            Pick(e);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                Pick(e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            base.OnMouseUp(e);
        }
    }
}
