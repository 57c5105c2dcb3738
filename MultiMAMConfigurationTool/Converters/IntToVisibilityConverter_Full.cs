/*
 * Shows an element only when the bound integer is 0 or 1 and collapses it otherwise; converting
 * back always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MultiMAMConfigurationTool.Converters
{
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntToVisibilityConverter_Full : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Equals matches only a boxed int, so a long or string 0 gives Collapsed.
            if (value.Equals(0))
                return Visibility.Visible;

            if (value.Equals(1))
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Converter is OneWay only");
        }
    }
}
