/*
 * Code-behind for a XAML resource dictionary whose constructor loads its declared resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style
{
    [XamlCompilation(XamlCompilationOptions.Compile)]    
    public partial class DarkThemeRTL : ResourceDictionary
    {
        public DarkThemeRTL()
        {            
            // Without this call, the dictionary holds none of its XAML resources.
            InitializeComponent();
        }
    }

}
