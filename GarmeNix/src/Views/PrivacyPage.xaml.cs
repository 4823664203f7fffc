using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrivacyPage : ContentPage
	{
		public PrivacyPage ()
		{
			InitializeComponent ();
		}

        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Each Navigating event shows the loading overlay; the Navigated handler below hides
            // it, so every page load, redirect or link inside the policy keeps the pair balanced.
            UserDialogs.Instance.ShowLoading("");
        }

        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            UserDialogs.Instance.HideLoading();
        }

        private bool isClosing;

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Both nested effects views attach this handler, so one tap may fire it twice; only
            // the first pops.
            if (isClosing)
                return;
            isClosing = true;
            App.Current.MainPage.Navigation.PopAsync();
        }
    }
}
