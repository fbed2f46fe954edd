/*
 * Maps true to bold and false to normal font weight for WPF bindings; converting back tests for
 * bold.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace HHTools.Editors
{
    public class BoolToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-bool value throws instead of giving
            // Normal.
            if ((bool)value == true)
                return FontWeights.Bold;
            else
                return FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (FontWeight)value == FontWeights.Bold;
        }
    }
}
