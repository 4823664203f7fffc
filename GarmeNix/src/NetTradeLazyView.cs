/*
 * Builds a TView lazily: after a one-second delay, it gives the shared VertexAppManager a fresh
 * NetTradeViewModel, shows the view filling its space, marks itself loaded and sets the model's
 * empty-list flag.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix
{
    internal class NetTradeLazyView<TView> : BaseLazyView where TView : View, new()
    {
        public override async ValueTask LoadViewAsync()
        {
            await Task.Delay(1000);

            // The work is queued to the main thread without waiting, so the returned task
            // completes before Content is set.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The model is replaced before TView is constructed, so a constructor that reads
                // it sees the new instance.
                VertexAppManager.Instance.NetTradeViewModel = new ViewModels.NetTradeViewModel();
                var view = new TView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                Content = view;
                SetIsLoaded(true);
                VertexAppManager.Instance.NetTradeViewModel.IsListEmpty = VertexAppManager.Instance.NetTradeViewModel.NetTrades.Count == 0;

            });

        }
    }
}
