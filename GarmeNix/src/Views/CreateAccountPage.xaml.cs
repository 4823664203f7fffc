/*
 * Loads the given URL into a WebView, shows a loading overlay while each navigation runs, and pops
 * the page from the main navigation stack on tap.
 */
using Xamarin.Forms;

namespace GarmeNix.Views {
    
    
    public partial class CreateAccountPage : global::Xamarin.Forms.ContentPage {
        
        public CreateAccountPage(string URL) {
            this.InitializeComponent();

            WebView.Source = URL;
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // The overlay stays up until webOnEndNavigating hides it.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("");

        }

        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

        }

        private bool isClosing;

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // isClosing is never reset, so only the first tap pops the page and later taps are
            // ignored.
            if (isClosing)
                return;
            isClosing = true;
            Application.Current.MainPage.Navigation.PopAsync();

        }
    }
}
