using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MultiMAMConfigurationTool.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Either covert visibility into a boolean, or
        /// if the value is a boolean, defer to ConvertBack()
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                switch ((Visibility)value)
                {
                    case Visibility.Collapsed:
                        return false;
                    case Visibility.Hidden:
                        return false;
                    case Visibility.Visible:
                        return true;
                    default:
                        return true;
                }
            }

            else //value is boolean? just reverse the whole thing
            {
                if (value is bool)
                {
                    return ConvertBack(value, targetType, parameter, culture);
                }
                else
                {
                    // Any value that is neither Visibility nor bool, including null, gives true.
                    return true;
                }

            }
        }

        /// <summary>
        /// First check to make sure they passed in a boolean, then
        /// either return a Visibility based on the truthiness of the boolean, or
        /// call Convert() if it's really a Visibility
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else if (value is Visibility)
            {
                return Convert(value, targetType, parameter, culture);
            }
            else
                return Visibility.Visible;
        }
    }
}
