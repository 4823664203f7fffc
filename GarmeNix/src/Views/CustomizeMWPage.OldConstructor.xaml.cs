/*
 * A parameterless page constructor that only loads the XAML-defined layout and assigns no view
 * model.
 */
using GarmeNix.Helpers;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomizeMWPage : ContentPage
    {
        public CustomizeMWPage()
        {
            // Creates the XAML elements and their named fields, so it must run before anything
            // uses them.
            InitializeComponent();
        }
    }
}
