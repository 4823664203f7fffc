using Syncfusion.XForms.DataGrid;
using GarmeNix.CustomControls;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.ViewModels.TradePageViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.AddTradesPage
{
    public partial class MarketView : ContentView
    {
    }
}
