/*
 * Supplies either the label or the value for a chart data marker. The converter parameter "Label"
 * selects the name. A `List<object>` of `KeyPair` items is treated as a grouped "Others" slice,
 * and a single `KeyPair` uses its own fields. Null input returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarmeNix.ViewModels;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class DataMarkerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any parameter other than "Label", including null, takes the value branch below.
            if (parameter != null && parameter.ToString() == "Label")
            {
                if (value is List<object>)
                {
                    return "Others";
                }
                else
                {
                    if (value != null)
                    {
                        return (value as KeyPair).Name;
                    }
                }
            }
            else
            {
                if (value is List<object>)
                {
                    // For example, grouped items with values 3 and 4.5 give "7.5%". Every item
                    // must be a `KeyPair`, otherwise the cast gives null and dereferencing it
                    // throws. A single item's value is returned as is, without the percent sign.
                    return (value as List<object>).Sum(item => (item as KeyPair).Value).ToString()+ "%";
                }
                else
                {
                    if (value != null)
                    {
                        return (value as KeyPair).Value;
                    }
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
