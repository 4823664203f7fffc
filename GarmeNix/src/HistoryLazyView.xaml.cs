/*
 * Lazily builds a TView for history: after a 1.5 second wait it puts a new HistoryPageViewModel on
 * the shared VertexAppManager instance, then creates the view, fills it to its space, shows it and
 * marks it loaded.
 */
using System;
using System.Threading.Tasks;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{

    internal class HistoryLazyView<TView> : BaseLazyView where TView : View, new()
    {

        public override async ValueTask LoadViewAsync()
        {
            await Task.Delay(1500);
            // Set before the view is built, so a view reading the shared view model while
            // constructing sees the new one.
            VertexAppManager.Instance.HistoryPageViewModel = new HistoryPageViewModel();
            var view = new TView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var s = ((View)view);
            Content = s;
            SetIsLoaded(true);
            ((HistoryView)s).GetLastDayHistory();
        }
    }


}
