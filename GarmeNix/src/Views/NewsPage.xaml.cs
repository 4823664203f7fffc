using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// The broker's news headlines from the trading server, searchable by title; a tap opens
    /// NewsDetailsPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        /// <summary>
        /// Filtered by NewsViewModel's search and refreshed when headlines arrive.
        /// </summary>
        public Syncfusion.DataSource.DataSource DataSource => listView.DataSource;

        public NewsViewModel ViewModel => BindingContext as NewsViewModel;

        public NewsPage()
        {
            BindingContext = new NewsViewModel { NewsPage = this };
            InitializeComponent();
            VertexAppManager.Instance.NewsPage = this;
        }

        /// <summary>
        /// Opens the market-news feeds (NewsOptionPage), which show their disclaimer first.
        /// </summary>
        private async void MarketNews_Clicked(object sender, System.EventArgs e)
        {
            await VertexAppManager.Instance.Navigation.PushAsync(new NewNews.NewsOptionPage());
        }
    }
}
