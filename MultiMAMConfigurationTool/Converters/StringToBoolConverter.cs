/*
 * Turns a numeric string into true when the number is negative and false otherwise, for one-way
 * WPF bindings; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MultiMAMConfigurationTool.Converters
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return false; }
            if (culture == null) { return false; }

            var temp = value as string;
            if (String.IsNullOrEmpty(temp)) { return false; }

            // Parsed with invariant rules, so "-1.5" gives true and "0" gives false; a non-numeric
            // string throws FormatException.
            var num = System.Convert.ToDouble(temp, CultureInfo.InvariantCulture.NumberFormat);
            return num < 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
