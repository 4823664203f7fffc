/*
 * Backs a resource dictionary whose entries are declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Loads the XAML-declared resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
