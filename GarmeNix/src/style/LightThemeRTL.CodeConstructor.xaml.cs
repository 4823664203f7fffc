/*
 * Resource dictionary whose entries come from its paired XAML, compiled at build time and loaded
 * when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightThemeRTL : ResourceDictionary {
        public LightThemeRTL() {
            // Fills this dictionary with the resources declared in the compiled XAML.
            InitializeComponent();
        }
    }
}
