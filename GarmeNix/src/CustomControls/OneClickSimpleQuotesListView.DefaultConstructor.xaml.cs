/*
 * Provides the parameterless constructor for a partial ContentView whose layout is declared in
 * XAML.
 */
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace GarmeNix.CustomControls
{
    public partial class OneClickSimpleQuotesListView : ContentView
    {
        public OneClickSimpleQuotesListView()
        {
            // Builds the XAML-declared child controls; without this call the view would have no
            // content.
            InitializeComponent();
        }
    }
}
