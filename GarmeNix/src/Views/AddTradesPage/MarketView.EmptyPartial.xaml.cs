using GarmeNix.CustomControls;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.AddTradesPage
{
    public partial class MarketView : ContentView
    {
    }
}
