/*
 * Code-behind for the silent login page; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SilentLoginPage : ContentPage
    {
        public SilentLoginPage()
        {
            InitializeComponent();
        }
    }
}
