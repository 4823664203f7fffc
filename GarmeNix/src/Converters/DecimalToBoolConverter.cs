using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    /// <summary>
    /// True for a number that is not below zero, so a gain shows in the long colour and a loss
    /// in the short colour; anything that is not a number gives false.
    /// </summary>
    public class DecimalToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && decimal.TryParse(value.ToString(), NumberStyles.Any, culture, out var number) && number >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
