using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Modifies a pending limit or stop order: amount, entry price, SL, TP and comment, sent by
    /// the view model's ModifyOrderComand.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyOrderPage : ContentPage
    {
        public ModifyOrderViewModel ModifyOrderViewModel;

        public ModifyOrderPage(PendingOrder order)
        {
            ModifyOrderViewModel = new ModifyOrderViewModel(order);
            // The view model's order constructor leaves it empty; FillData loads the order.
            ModifyOrderViewModel.FillData(order);
            BindingContext = ModifyOrderViewModel;
            InitializeComponent();
            Title = $"{LocalizationResourceManager.Current.GetValue("ModifyOrder")} #{order.Id}";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the quote handler so the symbol stops updating this view model.
            ModifyOrderViewModel.Order.OrderSymbol.PropertyChanged -= ModifyOrderViewModel.OrderSymbol_PropertyChanged;
        }
    }
}
