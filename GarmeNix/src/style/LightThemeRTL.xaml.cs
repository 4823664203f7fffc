/*
 * A resource dictionary filled from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightThemeRTL : ResourceDictionary
    {

        public LightThemeRTL()
        {
            // Loads the XAML entries; skipping this leaves the dictionary empty.
            InitializeComponent();
        }   
    }
}
