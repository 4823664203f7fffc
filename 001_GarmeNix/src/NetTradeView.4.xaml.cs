using GarmeNix.DataSources.ListViews;
using GarmeNix.Interfaces.UI;
using GarmeNix.ProcessModal;
using GarmeNix.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetTradeView : ContentView
    {
    }
}
