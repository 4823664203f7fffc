/*
 * Shows a loading indicator while the page's web view navigates and hides it once navigation
 * finishes; a tap pops this page from the main page's navigation stack, at most once.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        void webOnNavigating(System.Object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            UserDialogs.Instance.ShowLoading("");
        }

        void webOnEndNavigating(System.Object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Set by the first tap and never cleared, so repeated taps cannot pop a second page.
        /// </summary>
        private bool isClosing;

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            if (isClosing)
                return;
            isClosing = true;
            Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
