/*
 * Shows a price with thousands separators and two decimals. The edited text is parsed back into a
 * decimal.
 */
using System;
using System.Globalization;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class PriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            try
            {
                // For example, 1234.5 becomes "1,234.50", with separators taken from the current
                // culture. Null or unparsable input is caught and shown as "0".
                var price = System.Convert.ToDecimal(double.Parse(value.ToString())).ToString("#,##0.00");
                return price;
            }
            catch { return "0"; }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return decimal.Parse((string)value);
        }
    }
}
