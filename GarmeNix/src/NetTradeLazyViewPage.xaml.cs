/*
 * Hosts the lazily loaded net-trade view, and each time the page appears either refreshes the
 * figures of the buffered positions or starts building the view. The shared VertexAppManager
 * instance holds the state: its ReloadNetTrade flag forces a rebuild and is cleared as soon as the
 * load starts, and its DataBuffer holds the positions, which are updated in place.
 */
using Syncfusion.Data.Extensions;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetTradeLazyViewPage : ContentPage
    {
        public NetTradeLazyViewPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // A rebuild happens on the first appearance or whenever ReloadNetTrade is set;
            // otherwise only the existing positions are recalculated.
            if (lazyView.IsLoaded && !VertexAppManager.Instance.ReloadNetTrade)
            {
                var view = (NetTradeView)lazyView.Content;

                // The recalculation runs on a thread-pool task that is not awaited, so OnAppearing
                // returns before any position is updated.
                _ = Task.Run(() =>
                {

                    VertexAppManager.Instance.DataBuffer.NetTradeBuffer.ForEach(pos =>
                    {
                        // A BuySell of -1 is priced against the ask with spread and 1 against the
                        // bid with spread; any other value leaves the position unchanged.
                        if (pos.BuySell == -1)
                        {
                            pos.ProfitLoss = pos.PosSymbol.DealProfit(
                                   pos.OpenPrice, pos.PosSymbol.AskWithSpread, pos.Amount, pos.BuySell, pos.Interest, pos.Commission, true);
                            pos.FormattedCurrrentPrice = pos.PosSymbol.FormattedAskWithSpread;
                            // If FormattedOpenPrice is "1.1000" and the current price is "1.1050",
                            // this gives "1.1000-->1.1050".
                            pos.FormattedOpenAndCurrent = pos.FormattedOpenPrice + "-->" + pos.FormattedCurrrentPrice;
                        }
                        else if (pos.BuySell == 1)
                        {
                            pos.ProfitLoss = pos.PosSymbol.DealProfit(
                                   pos.OpenPrice, pos.PosSymbol.BidWithSpread, pos.Amount, pos.BuySell, pos.Interest, pos.Commission, true);
                            pos.FormattedCurrrentPrice = pos.PosSymbol.FormattedBidWithSpread;
                            pos.FormattedOpenAndCurrent = pos.FormattedOpenPrice + "-->" + pos.FormattedCurrrentPrice;
                        }
                    });
                });
            }
            else

            {
                // The load is started but not awaited, so the flag is cleared right away, before
                // the view exists.
                lazyView.LoadViewAsync();
                VertexAppManager.Instance.ReloadNetTrade = false;
            }
        }

        public void LoadPage()
        {
            if (lazyView.IsLoaded)
            {
                var view = (NetTradeView)lazyView.Content;
            }
            else
            {
                // The view is built only when it has not been loaded yet.
                lazyView.LoadViewAsync();
            }
        }
    }
}
