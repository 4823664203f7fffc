/*
 * Loads its compiled XAML and binds it to the AddTradesViewModel supplied by the caller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.AddTradesPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryView : ContentView
    {
        AddTradesViewModel ViewModel;
        public EntryView(AddTradesViewModel viewModel)
        {
            InitializeComponent();

            // Bindings declared in the XAML resolve against this view model.
            BindingContext = viewModel;
            ViewModel = viewModel;
        }
    }
}
