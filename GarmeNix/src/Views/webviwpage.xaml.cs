/*
 * Page whose web view shows a local HTML page bundled in the Android app's assets, with chart
 * settings passed in the query string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class webviwpage : ContentPage
    {
        public webviwpage()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates web1; the query supplies symbol,
            // timezone, theme and language.
            web1.Source = @"file:///android_asset/Content/charting_library/index.html?symbol=AUD/CAD&timezone=Asia/Riyadh&theme=light&lang=en";
        }

        private void web1_Focused(object sender, FocusEventArgs e)
        {
        }
    }
}
