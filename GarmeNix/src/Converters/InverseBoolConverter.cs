/*
 * Negates a boolean binding in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    internal class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, including null, converts to true. `ConvertBack`
            // returns true only for an actual false.
            return !(value is bool) || (bool)value == false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value == false;
        }
    }
}
