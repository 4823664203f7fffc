/*
 * Formats a bound number with exactly two decimals, and turns edited text back into a decimal.
 */
using System;
using System.Globalization;
using GarmeNix;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class CommisionToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormatNumber(double.Parse(value.ToString()));
        }

        public string FormatNumber(double amount)
        {
            try
            {
                // For example, 2.345 becomes "2.35". The try/catch logs any formatting error
                // through `VertexAppManager` and falls back to default formatting. The parse in
                // `Convert` runs outside this block.
                return amount.ToString("0.00");
            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
                return amount.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return decimal.Parse((string)value);
        }
    }
}
