using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeNix.Helper
{
    /// <summary>
    /// Shows a symbol's tick on the customize page: "Selected" when the bound flag is true,
    /// "NotSelected" otherwise (anything that is not true, null included).
    /// </summary>
    public class SelectionBoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (ImageSource)(value is bool selected && selected ? "Selected" : "NotSelected");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
