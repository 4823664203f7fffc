using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Sets a new price alert on a symbol: the symbol, the condition and the price, sent by the
    /// view model's CreateAlertCommand. EditAlertPage is its counterpart for an existing alert.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPage : ContentPage
    {
        public AlertViewModel AlertViewModel;

        /// <summary>
        /// Starts on the first visible symbol.
        /// </summary>
        public AlertPage() : this(new AlertViewModel())
        {
        }

        public AlertPage(MWSymbol symbol) : this(new AlertViewModel(symbol))
        {
        }

        private AlertPage(AlertViewModel alertViewModel)
        {
            AlertViewModel = alertViewModel;
            BindingContext = AlertViewModel;
            InitializeComponent();
        }
    }
}
