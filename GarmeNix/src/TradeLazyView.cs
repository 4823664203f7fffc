/*
 * Creates a TView lazily when loading is requested: after a one-second delay, main-thread work
 * puts a new trade view model on the shared app manager, binds a new TView to it, shows it, marks
 * it loaded and sets the model's empty-list flags.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public class TradeLazyView<TView> : BaseLazyView where TView : View, new()
    {
        public override async ValueTask LoadViewAsync()
        {
            await Task.Delay(1000);

            // The returned task completes once this work is queued, before the view exists.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Each load replaces the shared model, so views bound earlier keep the old
                // instance.
                VertexAppManager.Instance.TradeViewModel = new ViewModels.TradeViewModel();

                var vView = new TView()
                {
                    BindingContext = VertexAppManager.Instance.TradeViewModel,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                Content = vView;
                SetIsLoaded(true);
                VertexAppManager.Instance.TradeViewModel.IsTradeListEmpty = VertexAppManager.Instance.TradeViewModel.Positions.Count == 0;
                VertexAppManager.Instance.TradeViewModel.IsOrderListEmpty = VertexAppManager.Instance.TradeViewModel.PendingOrders.Count == 0;
            });

        }

        public TradeLazyView() : base()
        { }
    }
}
