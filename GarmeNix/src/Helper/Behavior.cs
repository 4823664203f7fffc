/*
 * The list is found on the page's first Appearing. That one time, the behaviour adds grouping by
 * GroupHeader and subscribes to taps. Later appearances return at once. Detaching removes both
 * event handlers.
 */
using GarmeNix.Responses;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace GarmeNix.Helper
{
    /// <summary>
    /// The customize page's list behaviour: once the page appears, its list ("listView") is grouped
    /// by each symbol's GroupHeader, and tapping a symbol ticks or unticks it (TempIsDisplay).
    /// </summary>
    public class Behavior : Behavior<ContentPage>
    {
        private ContentPage page;
        private SfListView listView;

        protected override void OnAttachedTo(ContentPage bindable)
        {
            base.OnAttachedTo(bindable);
            page = bindable;
            page.Appearing += Page_Appearing;
        }

        protected override void OnDetachingFrom(ContentPage bindable)
        {
            page.Appearing -= Page_Appearing;
            if (listView != null)
            {
                listView.ItemTapped -= ListView_ItemTapped;
            }
            base.OnDetachingFrom(bindable);
        }

        private void Page_Appearing(object sender, System.EventArgs e)
        {
            // Without this guard, each appearance would add another GroupHeader descriptor and
            // another tap handler. With two handlers, a tap would toggle twice and change nothing.
            if (listView != null)
            {
                return;
            }
            // If the page has no element named "listView", FindByName gives null and the next line
            // throws.
            listView = page.FindByName<SfListView>("listView");
            listView.DataSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "GroupHeader" });
            listView.ItemTapped += ListView_ItemTapped;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.ItemData is MWSymbol symbol)
            {
                symbol.TempIsDisplay = !symbol.TempIsDisplay;
                // The rows are redrawn after the toggle so the ticks show the new TempIsDisplay.
                listView.RefreshView();
            }
        }
    }
}
