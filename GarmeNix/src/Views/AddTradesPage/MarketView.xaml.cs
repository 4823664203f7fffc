/*
 * Loads the compiled XAML layout and binds it to the AddTradesViewModel passed in, also keeping
 * that model in a field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.AddTradesPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketView : ContentView
    {
        AddTradesViewModel ViewModel;
        public MarketView(AddTradesViewModel viewModel)
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this view model instance.
            BindingContext = viewModel;
            this.ViewModel = viewModel;
        }
    }
}
