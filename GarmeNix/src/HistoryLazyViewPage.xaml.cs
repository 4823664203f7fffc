/*
 * Hosts the lazy history view: appearing loads it unless it is already loaded and ReloadHistory is
 * clear, while LoadPage loads only when nothing is loaded yet.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryLazyViewPage : ContentPage
    {

        public HistoryLazyViewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (lazyView.IsLoaded && !VertexAppManager.Instance.ReloadHistory)
            {
                var view = (HistoryView)lazyView.Content;
                return;
            }

            lazyView.LoadViewAsync();
            // The load is started without waiting, and the flag is cleared at once, so one request
            // forces exactly one reload.
            VertexAppManager.Instance.ReloadHistory = false;
        }
        public void LoadPage()
        {
            if (lazyView.IsLoaded)
            {
                var view = (HistoryView)lazyView.Content;
                return;
            }

            lazyView.LoadViewAsync();
        }

    }



}
