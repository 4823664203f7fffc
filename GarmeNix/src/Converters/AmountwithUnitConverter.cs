/*
 * Appends the converter parameter, such as a unit, to the bound value's text, separated by a
 * space.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class AmountwithUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be non-null. A null value leaves only the space and the
            // parameter.
            return value?.ToString()+" "+parameter.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (decimal)value;
        }
    }
}
