/*
 * Resizes a window from a drag offset, clamping each dimension so it never goes below the window's
 * MinWidth or MinHeight.
 */
using System;
using System.Windows;

namespace HHTools
{
    class ControlsHelper
    {
        /// <summary>
        /// pLeftTop holds left and top edge offsets, which move the window and shrink it by the
        /// same amount. pWidthHeight holds right and bottom offsets, which change only the size.
        /// Zero components are skipped.
        /// </summary>
        public static void ResizeWindow(Point pLeftTop, Point pWidthHeight, Window pWindow)
        {
            pWindow.BeginInit();

            Console.WriteLine("before : " + pWindow.ActualWidth.ToString());
            Console.WriteLine("drag : " + pWidthHeight.X);
            if (pLeftTop.X != 0)
            {
                // Example: with ActualWidth 300 and MinWidth 200, a drag of +40 moves Left by 40
                // and sets Width to 260. A drag of +150 would give 150, so Width snaps to 200 and
                // Left does not move.
                if (pWindow.ActualWidth - pLeftTop.X >= pWindow.MinWidth)
                {
                    pWindow.Left += pLeftTop.X;
                    pWindow.Width = pWindow.ActualWidth - pLeftTop.X;
                }
                else
                {
                    pWindow.Width = pWindow.MinWidth;
                }
            }
            if (pLeftTop.Y != 0)
            {
                if (pWindow.ActualHeight - pLeftTop.Y >= pWindow.MinHeight)
                {
                    pWindow.Top += pLeftTop.Y;
                    pWindow.Height = pWindow.ActualHeight - pLeftTop.Y;
                }
                else
                {
                    pWindow.Height = pWindow.MinHeight;
                }
            }
            if (pWidthHeight.X != 0)
            {
                // Example: ActualWidth 300 with a drag of -120 gives 180, which is below MinWidth
                // 200, so Width becomes 200.
                pWindow.Width = pWindow.ActualWidth + pWidthHeight.X >= pWindow.MinWidth ? pWindow.ActualWidth + pWidthHeight.X : pWindow.MinWidth;
            }
            if (pWidthHeight.Y != 0)
            {
                pWindow.Height = pWindow.ActualHeight + pWidthHeight.Y >= pWindow.MinHeight ? pWindow.ActualHeight + pWidthHeight.Y : pWindow.MinHeight;
            }

            Console.WriteLine("after : " + pWindow.ActualWidth.ToString());
            pWindow.EndInit();
        }
    }
}
