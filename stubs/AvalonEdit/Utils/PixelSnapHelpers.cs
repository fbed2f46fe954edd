// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// Helpers for drawing lines that fall on device pixels.
using System;
using System.Windows;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Utils
{
    public static class PixelSnapHelpers
    {
        /// <summary>Size of one device pixel in device-independent units (1 x 1 at 96 dpi, or when
        /// the visual is not on screen).</summary>
        public static Size GetPixelSize(Visual visual)
        {
            if (visual == null)
                throw new ArgumentNullException("visual");
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source != null && source.CompositionTarget != null)
            {
                Matrix toDevice = source.CompositionTarget.TransformToDevice;
                if (toDevice.M11 > 0 && toDevice.M22 > 0)
                    return new Size(1 / toDevice.M11, 1 / toDevice.M22);
            }
            return new Size(1, 1);
        }

        /// <summary>The middle of the pixel that holds the value, so that a one-pixel pen drawn
        /// there covers exactly one pixel row or column.</summary>
        public static double PixelAlign(double value, double pixelSize)
        {
            if (pixelSize <= 0)
                return value;
            return (Math.Floor(value / pixelSize) + 0.5) * pixelSize;
        }
    }
}
