using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Trading analytics: profit and loss per symbol over the last day, week, month or all
    /// history, as the chosen filter asks the trading server for it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VertexAnalytics : ContentPage
    {
        public VertexAnalyticsViewModel ViewModel;

        public VertexAnalytics()
        {
            ViewModel = new VertexAnalyticsViewModel();
            BindingContext = ViewModel;
            InitializeComponent();
            // The view model's constructor spends LoadData's first, silent call; this one asks for
            // the history of the filter it starts on.
            ViewModel.LoadData(ViewModel.SelectedFilter);
        }
    }
}
