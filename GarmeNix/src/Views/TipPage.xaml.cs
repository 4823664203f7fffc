/*
 * Content view showing an image whose source can be named at construction.
 */
using Plugin.FirebasePushNotification;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipPage : ContentView
    {
        public TipPage()
        {
            InitializeComponent();
        }
        public TipPage( string ImageName)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates img; the string converts implicitly
            // to an ImageSource.
            img.Source = ImageName;
        }
    }
}
