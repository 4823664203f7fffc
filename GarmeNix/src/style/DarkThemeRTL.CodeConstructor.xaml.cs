/*
 * Defines a compiled XAML resource dictionary whose constructor fills it from its XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkThemeRTL : ResourceDictionary {
        public DarkThemeRTL() {
            // Loads the XAML-declared entries, so the dictionary is empty if this call is skipped.
            this.InitializeComponent();
        }
    }
}
