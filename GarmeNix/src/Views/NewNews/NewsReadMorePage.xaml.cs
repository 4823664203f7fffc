/*
 * Shows one MarketNews item: the constructor binds the page to it, each appearance points a new
 * WebView at its link, and a tap pops the app's main navigation stack.
 */
using System;
using Syncfusion.XForms.EffectsView;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsReadMorePage : ContentPage
    {
        private MarketNews _news;

        public MarketNews News => _news;


        public NewsReadMorePage(MarketNews news)
        {
            InitializeComponent();

            _news = news;
            // XAML bindings resolve against the MarketNews item itself.
            this.BindingContext = News;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, replacing the WebView each time.
            wvBloomNews = new WebView
            {
                Source = News.Link
            };

            wvBloomNews.Reload();
        }

        private bool isClosing;

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The flag is never cleared, so only the first tap pops a page.
            if (isClosing)
                return;
            isClosing = true;
            // Uses the app's MainPage navigation; the task is not awaited.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
