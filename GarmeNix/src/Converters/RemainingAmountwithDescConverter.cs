/*
 * Prefixes a bound value with the localized "RemainingAmount" text for display only. Unlike the
 * Amount converter, it adds no colon or space.
 */
using System;
using System.Globalization;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class RemainingAmountwithDescConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any separator has to come from the resource string itself. A null value leaves just
            // the resource text.
            return LocalizationResourceManager.Current.GetValue("RemainingAmount") + value?.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
