/*
 * Loads the theme resource dictionary, then at runtime picks the active theme from the saved
 * day/dark setting. It also writes fixed color entries for both palettes under the BlackThm and
 * NormalThm prefixes. These entries are written whichever theme is active, so views can reference
 * either palette directly.
 */
using GarmeNix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThemesResources : ResourceDictionary
    {
        public ThemesResources()
        {
            InitializeComponent();

            // In the designer, setup stops after the XAML is loaded, so CustomerSettings is not
            // touched there.
            if (Xamarin.Forms.Xaml.DesignMode.IsDesignModeEnabled) return;

            if (CustomerSettings.IsDayTheme)
            {
                //Normal theme
                //Colors
                CustomerSettings.SetActivityTheme(CustomerSettings.NormalTheme);
            }
            else
            {
                //Dark theme
                //Colors
                CustomerSettings.SetActivityTheme(CustomerSettings.DarkTheme);
            }

            /***==== STATIC COLORS =======***/
            //Black theme
            StaticResources["BlackThmPrimryColor"] = Color.FromHex(CustomerSettings.DarkTheme.PrimaryColor);
            // Each palette value is a hex string on the theme object, parsed with Color.FromHex.
            StaticResources["BlackThmFrmBgColor"] = Color.FromHex(CustomerSettings.DarkTheme.FormBgColor);
            StaticResources["BlackThmFrmBorderColor"] = Color.FromHex(CustomerSettings.DarkTheme.FormBorderColor);
            StaticResources["BlackThmHeadingColor"] = Color.FromHex(CustomerSettings.DarkTheme.HeadingTextColor);
            StaticResources["BlackThmTransparentColor"] = Color.Transparent;

            //Normal theme
            StaticResources["NormalThmPrimryColor"] = Color.FromHex(CustomerSettings.NormalTheme.PrimaryColor);
            StaticResources["NormalThmFrmBgColor"] = Color.FromHex(CustomerSettings.NormalTheme.FormBgColor);
            StaticResources["NormalThmFrmBorderColor"] = Color.FromHex(CustomerSettings.NormalTheme.FormBorderColor);
            StaticResources["NormalThmHeadingColor"] = Color.FromHex(CustomerSettings.NormalTheme.HeadingTextColor);
            StaticResources["NormalThmTransparentColor"] = Color.Transparent;
        }
    }
}
