using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Shown before one-click trading is first turned on: OK accepts it once the box is ticked,
    /// Cancel turns one-click trading off.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneClickTradingDisclaimerPage : ContentPage
    {
        public OneClickTradingDisclaimerPage()
        {
            BindingContext = new OneClickTradingDisclaimerViewModel();
            InitializeComponent();
        }
    }
}
