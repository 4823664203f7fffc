/*
 * Shows an empty-state view while a bound collection has no items. It returns true when the
 * collection is empty and false once it has items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Forms;

namespace GarmeNix.Converters
{
    public class VisibleOnEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isVisible = true;
            try
            {
                // `KeyPair` collections are checked directly. Any other value is treated as a
                // `PendingOrder` collection.
                if (value is System.Collections.ObjectModel.ObservableCollection<KeyPair>)
                {
                    if (((value as System.Collections.ObjectModel.ObservableCollection<KeyPair>) as ICollection).Count > 0)
                        isVisible = false;
                }
                else
                {
                    // For a null value, or a type that is not a `PendingOrder` collection, the
                    // cast gives null. The Count access then throws, the empty catch swallows it,
                    // and the result stays true.
                    if (((value as System.Collections.ObjectModel.ObservableCollection<PendingOrder>) as ICollection).Count > 0)
                        isVisible = false;
                }
            }
            catch { }
            return isVisible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
