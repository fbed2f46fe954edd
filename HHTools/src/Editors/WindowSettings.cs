/*
 * Holds a window's size, location, state and screen index as plain auto-properties.
 */
using System.Windows;

namespace HHTools.Editors
{
    public class WindowSettings : DependencyObject
    {
        public Size WindowSize { get; set; }
        public Point WindowLocation { get; set; }
        public WindowState WindowState { get; set; }
        public int ScreenID { get; set; }
    }

}
