/*
 * Resource dictionary whose entries come from its compiled XAML markup.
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
            // Loads the XAML-defined resources into this dictionary when it is constructed.
            InitializeComponent();
        }
    }
}
