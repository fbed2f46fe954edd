/*
 * Converts a bound double by subtracting 20 (300 becomes 280) and returns values unchanged on the
 * way back; a non-double input makes the cast throw.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace HHTools.Preferences
{
    public class ListviewConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double ivalue = (double)value;
            return ivalue - 20;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
