using Syncfusion.ListView.XForms;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class SymbolsDetailsPage : ContentPage
    {
        
    }
}
