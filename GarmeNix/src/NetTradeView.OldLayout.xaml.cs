/*
 * Binds the search bar, two empty-state views and the trades list to view-model properties by
 * name, so they follow whatever BindingContext the view has.
 */
using Syncfusion.ListView.XForms;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class NetTradeView : ContentView
    {
        private void BindToViewModel(VisualElement firstEmptyStateView, VisualElement secondEmptyStateView)
        {
            searchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(NetTradeViewModel.SearchCommand));
            // Both empty-state views follow the same IsListEmpty flag, so they always show and
            // hide together.
            firstEmptyStateView.SetBinding(IsVisibleProperty, nameof(NetTradeViewModel.IsListEmpty));
            secondEmptyStateView.SetBinding(IsVisibleProperty, nameof(NetTradeViewModel.IsListEmpty));
            TradesView.SetBinding(SfListView.ItemsSourceProperty, nameof(NetTradeViewModel.NetTrades));
        }
    }
}
