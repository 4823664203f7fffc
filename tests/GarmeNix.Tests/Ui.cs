using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;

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
        /// Every view of type T under root (root included), in the order a reader meets them.
        /// </summary>
        public static List<T> All<T>(Element root) where T : Element
        {
            var found = new List<T>();
            if (root is T view)
            {
                found.Add(view);
            }
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                found.AddRange(All<T>(child));
            }
            return found;
        }

        /// <summary>
        /// The texts of the labels under root, spans included, a line each.
        /// </summary>
        public static string Texts(Element root)
        {
            return string.Join("\n", All<Label>(root).Select(l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text));
        }

        /// <summary>
        /// The app's text for this resource key, in the language it shows.
        /// </summary>
        public static string Text(string key)
        {
            return Phone.InvokeOnMainThread(() => LocalizationResourceManager.Current.GetValue(key));
        }

        /// <summary>
        /// Picks the menu entry labelled with this resource key (the command its tap runs).
        /// </summary>
        public static void OpenMenu(string key)
        {
            var name = Text(key);
            Phone.InvokeOnMainThread(() =>
            {
                var menu = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel;
                var item = menu.MenuItems.FirstOrDefault(x => x.Name == name);
                Assert.True(item != null, key + " not in the menu: " + string.Join(", ", menu.MenuItems.Select(x => x.Index + " " + x.Name)));
                menu.NavigateCommand.Execute(item.Index);
            });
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

    /// <summary>
    /// Records what the phone prints (toasts, opened links) while it lives, still printing it.
    /// </summary>
    public sealed class Printed : TextWriter
    {
        private readonly TextWriter inner = Phone.Out;
        private readonly StringBuilder text = new StringBuilder();

        public Printed()
        {
            Phone.Out = this;
        }

        public override Encoding Encoding => inner.Encoding;

        public override void Write(char value)
        {
            lock (text)
            {
                text.Append(value);
            }
            inner.Write(value);
        }

        public override void Flush() => inner.Flush();

        public bool Has(string part)
        {
            lock (text)
            {
                return text.ToString().Contains(part);
            }
        }

        protected override void Dispose(bool disposing)
        {
            Phone.Out = inner;
            base.Dispose(disposing);
        }
    }
}
