/*
 * Prefixes a bound value with the localized "Amount" label and a colon, for display only, so
 * converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class AmountwithDescConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives just the label and the colon.
            return LocalizationResourceManager.Current.GetValue("Amount") + ":" + value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
