/*
 * Maps a block's minification mode to a string key for binding: one key for Maximized, one for
 * Minimized, and a fallback key for any other value. The reverse conversion throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace HHTools.Editors
{
    public class MinificationModeToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((HHBaseObject.EMinificationMode)value == HHBaseObject.EMinificationMode.Maximized)
                return "MinificationMode_Maximized";
            else if ((HHBaseObject.EMinificationMode)value == HHBaseObject.EMinificationMode.Minimized)
                return "MinificationMode_Minimized";

            // Reached for Normal or any mode other than the two checked above.
            return "MinificationMode_Normal";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception();
        }
    }
}
