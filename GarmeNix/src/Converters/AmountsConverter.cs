/*
 * Formats numeric binding values as text, with the number of decimal places chosen by the shared
 * `ValidLotsLocation` setting held in `VertexAppManager.Instance.DataBuffer.GlobalsBuffer`.
 * `Convert` turns the bound value into a string, parses it as a double and passes it to
 * `FormatNumber`. `FormatNumber` reads the setting on every call, so a change to the setting
 * affects later conversions. `ConvertBack` parses the edited text back into a decimal.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class AmountsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing uses the current culture, because `double.Parse` is called without a
            // provider. A null value throws here, before `FormatNumber`'s try block is reached.
            return FormatNumber(double.Parse(value.ToString()));

        }

        /// <summary>
        /// For example, with the setting at 3 and an amount of 1.5, the result is "1.500". A
        /// setting of 0 uses the default double formatting. Settings 1 and 2 both give two
        /// decimals, and any value outside 0–9 gives eight decimals.
        /// </summary>
        public string FormatNumber(double amount)
        {
            try
            {
                if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 0)
                    return amount.ToString();
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 1)
                    return amount.ToString("0.00");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 2)
                    return amount.ToString("0.00");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 3)
                    return amount.ToString("0.000");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 4)
                    return amount.ToString("0.0000");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 5)
                    return amount.ToString("0.00000");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 6)
                    return amount.ToString("0.000000");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 7)
                    return amount.ToString("0.0000000");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 8)
                    return amount.ToString("0.00000000");
                else if (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation == 9)
                    return amount.ToString("0.000000000");
                else return amount.ToString("0.00000000");
            }
            catch (Exception e)
            {
                // If reading the shared setting fails, the error is logged and the amount falls
                // back to default formatting, so the binding still shows something.
                VertexAppManager.Instance.TrackError(e);
                return amount.ToString();
            }
        }

        /// <summary>
        /// The edited text is returned as a decimal, not a double. The call throws if the text is
        /// not a number.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return decimal.Parse((string)value);
        }
    }
}
