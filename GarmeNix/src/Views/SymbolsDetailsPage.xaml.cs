/*
 * Xamarin.Forms page for a symbol's details, bound to a view model built from the given symbol.
 */
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SymbolsDetailsPage : ContentPage
    {
        public SymbolsDetailsPage(MWSymbol symbol)
        {
            BindingContext = new SymbolsDetailsViewModel(symbol);
            InitializeComponent ();
        }
        /// <summary>
        /// Sets no BindingContext here, unlike the symbol constructor.
        /// </summary>
        public SymbolsDetailsPage()
        {
            InitializeComponent();
        }
    }
}
