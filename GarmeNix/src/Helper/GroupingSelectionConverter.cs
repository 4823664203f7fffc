using System;
using System.Globalization;
using System.Linq;
using GarmeNix.Responses;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace GarmeNix.Helper
{
    /// <summary>
    /// Shows a symbol group's tick on the customize page from its symbols' TempIsDisplay:
    /// "Selected" when all are ticked, "Intermediate" when some are, "NotSelected" when none are.
    /// The page's header tap reads these names back.
    /// </summary>
    public class GroupingSelectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var symbols = (value as GroupResult)?.Items?.OfType<MWSymbol>().ToList();
            if (symbols == null || symbols.Count == 0 || symbols.All(x => !x.TempIsDisplay))
            {
                return (ImageSource)"NotSelected";
            }
            return (ImageSource)(symbols.All(x => x.TempIsDisplay) ? "Selected" : "Intermediate");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
