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
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source == null)
                return new Size(1, 1);
            Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
            return new Size(fromDevice.M11, fromDevice.M22);
        }

        /// <summary>The middle of the pixel that holds the value, so that a one-pixel pen drawn
        /// there covers exactly one pixel row or column.</summary>
        public static double PixelAlign(double value, double pixelSize)
        {
            return (Math.Floor(value / pixelSize) + 0.5) * pixelSize;
        }
    }
}
