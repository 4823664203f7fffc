/*
 * Builds the quote view by loading its compiled XAML in the constructor; no other setup happens
 * here.
 */
using Syncfusion.SfNavigationDrawer.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuoteView : ContentView
    {
        public QuoteView()
        {
            InitializeComponent();
        }
    }
}
