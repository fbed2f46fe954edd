/*
 * Converts a block's minification mode into a visibility for binding: Minimized collapses the
 * element and any other mode shows it. Converting back is not supported and throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace HHTools.Editors
{
    public class BlockMinimizedToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (HHBaseObject.EMinificationMode)value == HHBaseObject.EMinificationMode.Minimized ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception();
        }
    }
}
