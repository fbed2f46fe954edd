/*
 * Converts a bound value to its second semicolon-separated segment, so "a;b;c" shows as "b";
 * ConvertBack returns the value unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace HHTools.Editors
{
    public class StringToPublishedName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] name = (value.ToString()).Split(';');
            return name[1];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
