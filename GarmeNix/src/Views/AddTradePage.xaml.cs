using System;
using GarmeNix.Responses;
using GarmeNix.Views.AddTradesPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// The trade ticket: a symbol picker and the Trade / Entry segments, showing MarketView
    /// (market buy and sell) or EntryView (pending orders) on one AddTradesViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTradePage : ContentPage
    {
        public AddTradesViewModel tradesViewModel;

        public AddTradePage(MWSymbol symbol)
        {
            tradesViewModel = new AddTradesViewModel(symbol);
            tradesViewModel.NewTradePage = this;
            // MarketView takes the page's BindingContext, so it is set before the layout is built.
            BindingContext = tradesViewModel;
            InitializeComponent();
            views.Children.Add(new EntryView(tradesViewModel));
            tradesViewModel.ChangeHistoryView();
        }

        /// <summary>
        /// Index 0 shows the market view, index 1 the entry view.
        /// </summary>
        private void segments_SelectedIndexChanged(object sender, EventArgs e)
        {
            tradesViewModel.ChangeHistoryView();
        }
    }
}
