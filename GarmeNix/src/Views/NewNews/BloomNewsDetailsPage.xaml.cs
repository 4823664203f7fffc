/*
 * Shows one MarketNews item bound to the page, closes by popping the main page's navigation stack,
 * and opens a read-more page only when the item has a link.
 */
using System;
using GarmeNix;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloomNewsDetailsPage : ContentPage
    {
        MarketNews _news;
        public MarketNews News { get { return _news; } }
        public BloomNewsDetailsPage(MarketNews news)
        {
            _news = news;
            InitializeComponent();
            this.BindingContext = News;
        }

        /// <summary>
        /// Set on the first close tap and never reset, so repeated taps during the pop issue only
        /// one PopAsync.
        /// </summary>
        private bool isClosing;

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (isClosing)
                return;
            isClosing = true;
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void Readmore_Tapped(object sender, EventArgs e)
        {
            // A null or empty link makes the read-more tap do nothing.
            if (!string.IsNullOrEmpty(News.Link))
            {
                VertexAppManager.Instance.Navigation.PushAsync(new NewsReadMorePage(News));
            }
        }
    }
}
