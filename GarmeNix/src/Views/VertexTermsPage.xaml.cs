/*
 * A page whose web view navigation shows a loading indicator from start to finish, and whose tap
 * handler pops the page off the app's navigation stack only once.
 */
using System;

using GarmeNix.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VertexTermsPage : ContentPage
    {
        public VertexTermsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("");
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// This is set on the first tap and never reset, so later taps cannot pop a second page
        /// while the first pop is still running.
        /// </summary>
        private bool isClosing;

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (isClosing)
                return;
            isClosing = true;
            // The pop is not awaited and acts on the main page's navigation stack.
            Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
