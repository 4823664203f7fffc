using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;

namespace GarmeNix.Tests
{
    /// <summary>
    /// What a finger does on the phone stand-in: finds a page's views and taps them. Call on the main thread.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// The first view under root (root included) of type T that matches.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            if (root is T found && (match == null || match(found)))
            {
                return found;
            }
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                var inner = Find(child, match);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }

        /// <summary>
        /// The items the list shows, in order.
        /// </summary>
        public static List<object> Rows(SfListView list)
        {
            return SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().Select(item => item.BindingContext).ToList();
        }

        /// <summary>
        /// Taps the list's row whose item matches, as a finger does.
        /// </summary>
        public static void TapRow(SfListView list, Func<object, bool> match)
        {
            var row = SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().First(item => match(item.BindingContext));
            Tap(row);
        }

        /// <summary>
        /// Fires the view's tap gesture, or clicks it if it is a button.
        /// </summary>
        public static void Tap(View view)
        {
            if (view is Button button)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        }
    }
}
