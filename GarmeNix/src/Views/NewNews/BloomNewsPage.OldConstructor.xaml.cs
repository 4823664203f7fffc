/*
 * Constructs the news page and loads its XAML layout, which is compiled at build time.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views.NewNews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloomNewsPage : ContentPage
    {
        public BloomNewsPage()
        {
            // Named XAML elements stay null until this call assigns them.
            InitializeComponent();
        }
    }
}
