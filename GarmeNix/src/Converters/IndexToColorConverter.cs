/*
 * Gives alternating row background colours, as hex strings, from an item's position in the
 * `SfListView` passed as the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;

namespace GarmeNix.Converters
{
    public class IndexToColorConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			SfListView listView = parameter as SfListView;
			// Even positions, starting at 0, are white. An item not found has index -1, whose
			// remainder is odd.
			if (listView.DataSource.DisplayItems.IndexOf(value) % 2 == 0)
				return "#ffffff";
			else
				return "#e8edf7";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
