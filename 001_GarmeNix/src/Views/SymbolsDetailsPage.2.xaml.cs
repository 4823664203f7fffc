using Syncfusion.ListView.XForms;
using GarmeNix.ViewModels;
using GarmeNix.ViewModels.DataRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SymbolsDetailsPage : ContentPage
    {
        
    }
}
