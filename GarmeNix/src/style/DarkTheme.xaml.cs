/*
 * Resource dictionary whose entries come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.style
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary
    {
        /// <summary>
        /// InitializeComponent loads the XAML-declared resources into this dictionary.
        /// </summary>
        public DarkTheme() { InitializeComponent(); }
    }
}
