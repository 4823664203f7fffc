using GarmeNix.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// One news item: its headline and time, and its body, which the trading server sends on
    /// request into News.Details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailsPage : ContentPage
    {
        public NewsDetailsPage(News news)
        {
            BindingContext = news;
            InitializeComponent();
            news.LoadNewsDetails();
        }
    }
}
