/*
 * Hosts the trade screen inside a lazy view and refreshes it when the page appears. If the shared
 * data buffer exists and the view is loaded with no reload flagged, OnAppearing clears every
 * checkbox, toggles and rebinds the two information boxes, and then recalculates profit/loss and
 * price text for net trades and positions on a background task. Otherwise it starts loading the
 * lazy view. LoadPage does a similar reset, also collapsing both expanders, but without the
 * recalculation.
 */
using System;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TradesLazyViewPage : ContentPage
    {
        public TradesLazyViewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Returns before doing anything when the buffer is null, since every later step reads
            // its lists.
            if (VertexAppManager.Instance.DataBuffer == null)
                return;
            // If the content is not loaded yet, or ReloadTrade is true, the else branch calls
            // LoadViewAsync instead of refreshing.
            if (lazyView.IsLoaded && VertexAppManager.Instance.ReloadTrade == false)
            {
                // The labels are looked up by key in the current localization resources.
                VertexAppManager.Instance.TradeViewModel.SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                VertexAppManager.Instance.TradeViewModel.OrdersSelectUnselectText = LocalizationResourceManager.Current.GetValue("UnselectAll");
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(x => x.isChecked = false);
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.ForEach(x => x.isChecked = false);
#pragma warning disable XFIDE04 // The Dynamic resource is being found
                // The cast relies on the lazy view's content being a TradeView.
                var view = (TradeView)lazyView.Content;
#pragma warning restore XFIDE04 // The Dynamic resource is being found

                // Each box is hidden and then shown again, so it ends visible after two IsVisible
                // changes.
                view.informationBox1.IsVisible = false;
                view.informationBox1.IsVisible = true;

                view.informationBox2.IsVisible = false;
                view.informationBox2.IsVisible = true;

                // Derived from the positions count: zero positions gives true, one or more gives
                // false.
                VertexAppManager.Instance.TradeViewModel.IsTradeListEmpty = VertexAppManager.Instance.TradeViewModel.Positions.Count == 0;
                view.informationBox1.BindingContext = view.informationBox1.BindingContext;

                // Index 2 is not kept while fixing is disabled, so the selection falls back to
                // index 0.
                if (VertexAppManager.Instance.TradeViewModel.IsFixingEnabled is false && VertexAppManager.Instance.TradeViewModel.selectedIndex == 2)
                {
                    VertexAppManager.Instance.TradeViewModel.selectedIndex = 0;
                }
                // The task is not awaited, so OnAppearing returns before the recalculation
                // finishes. ReloadTrade is cleared at the start of the task.
                Task.Run(() =>
                 {
                     VertexAppManager.Instance.ReloadTrade = false;
                     VertexAppManager.Instance.DataBuffer.NetTradeBuffer.ForEach(pos =>

                     {
                         // A sell is priced at AskWithSpread and a buy at BidWithSpread. Any other
                         // BuySell value leaves the item unchanged.
                         if (pos.BuySell == (Int64)VertexAppManager.BUYSELL.SELL)
                         {
                             pos.ProfitLoss = pos.PosSymbol.DealProfit(pos.OpenPrice, pos.PosSymbol.AskWithSpread, pos.Amount, pos.BuySell, pos.Interest, pos.Commission, true);
                             pos.FormattedCurrrentPrice = pos.PosSymbol.FormattedAskWithSpread;
                             // Produces text such as "1.1000-->1.1050" from the two formatted
                             // prices.
                             pos.FormattedOpenAndCurrent = pos.FormattedOpenPrice + "-->" + pos.FormattedCurrrentPrice;
                         }
                         else if (pos.BuySell == (Int64)VertexAppManager.BUYSELL.BUY)
                         {
                             pos.ProfitLoss = pos.PosSymbol.DealProfit(pos.OpenPrice, pos.PosSymbol.BidWithSpread, pos.Amount, pos.BuySell, pos.Interest, pos.Commission, true);
                             pos.FormattedCurrrentPrice = pos.PosSymbol.FormattedBidWithSpread;
                             pos.FormattedOpenAndCurrent = pos.FormattedOpenPrice + "-->" + pos.FormattedCurrrentPrice;
                         }
                     });

                     // Repeats the same sell/buy calculation for each entry in the positions
                     // buffer.
                     VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(pos =>
                     {
                         if (pos.BuySell == (Int64)VertexAppManager.BUYSELL.SELL)
                         {
                             pos.ProfitLoss = pos.PosSymbol.DealProfit(pos.OpenPrice, pos.PosSymbol.AskWithSpread, pos.Amount, pos.BuySell, pos.Interest, pos.Commission, true);
                             pos.FormattedCurrrentPrice = pos.PosSymbol.FormattedAskWithSpread;

                             pos.FormattedOpenAndCurrent = pos.FormattedOpenPrice + "-->" + pos.FormattedCurrrentPrice;
                         }
                         else if (pos.BuySell == (Int64)VertexAppManager.BUYSELL.BUY)
                         {
                             pos.ProfitLoss = pos.PosSymbol.DealProfit(pos.OpenPrice, pos.PosSymbol.BidWithSpread, pos.Amount, pos.BuySell, pos.Interest, pos.Commission, true);
                             pos.FormattedCurrrentPrice = pos.PosSymbol.FormattedBidWithSpread;
                             pos.FormattedOpenAndCurrent = pos.FormattedOpenPrice + "-->" + pos.FormattedCurrrentPrice;
                         }
                     });
                 });


            }
            else
            {
                // Loading starts here and is not awaited, so the page continues before the content
                // exists.
                lazyView.LoadViewAsync();
            }
        }

        /// <summary>
        /// Unlike OnAppearing, this does not check DataBuffer for null before reading its lists,
        /// and it recalculates no prices.
        /// </summary>
        public void LoadPage()
        {
            if (lazyView.IsLoaded)
            {
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.ForEach(x => x.isChecked = false);
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.ForEach(x => x.isChecked = false);
#pragma warning disable XFIDE04 // The Dynamic resource is being found
                var view = (TradeView)lazyView.Content;
#pragma warning restore XFIDE04 // The Dynamic resource is being found

                view.informationBox1.IsVisible = false;
                view.informationBox1.IsVisible = true;

                view.informationBox2.IsVisible = false;
                view.informationBox2.IsVisible = true;

                // Both expanders are collapsed so the boxes start closed after the reset.
                view.informationBox1.MainExpander.IsExpanded = false;
                view.informationBox2.MainExpander.IsExpanded = false;


                view.informationBox1.BindingContext = view.informationBox1.BindingContext;
            }
            else
            {
                lazyView.LoadViewAsync();
            }
        }

        /// <summary>
        /// Exposes the lazy view's content through the same TradeView cast used above.
        /// </summary>
        public TradeView TradeView
        {
            get { return (TradeView)lazyView.Content; }
        }
    }
}
