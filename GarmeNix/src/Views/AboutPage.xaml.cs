/*
 * Shows the about page, hiding social links the selected server leaves empty, and pops the page
 * once when tapped.
 */
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Syncfusion.ListView.XForms.SelectionController;
using GarmeNix.ViewModels;


namespace GarmeNix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage
	{
		public AboutPage()
		{
			InitializeComponent();
            // Only an empty string hides a link; a null value leaves it visible.
            FB.IsVisible = VertexAppManager.Instance.SelectedServer.Facebook != "";
            YT.IsVisible = VertexAppManager.Instance.SelectedServer.Youtube != "";
            TW.IsVisible = VertexAppManager.Instance.SelectedServer.Twitter != "";
            LI.IsVisible = VertexAppManager.Instance.SelectedServer.Linkedin != "";
        }

        private bool isClosing;

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // The flag is never reset, so repeated taps pop at most one page.
            if (isClosing)
                return;
            isClosing = true;
            Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
