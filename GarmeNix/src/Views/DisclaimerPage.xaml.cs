/*
 * Shows the disclaimer in a web view with a loading overlay while it navigates, and lets the user
 * accept or leave. A checkbox gates the accept button. Accepting records the terms and then
 * fetches accounts. The other button pops the page and goes home.
 */
using System;
using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class DisclaimerPage : ContentPage
    {
        public DisclaimerPage()
        {
            InitializeComponent();
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Paired with webOnEndNavigating, which hides this overlay when navigation finishes.
            UserDialogs.Instance.ShowLoading("");
        }

        void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            UserDialogs.Instance.HideLoading();
        }

        void checkBox_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Tracks the checkbox on every property change, so accept is enabled only while it is
            // checked.
            AcceptButton.IsEnabled = checkBox.IsChecked.Value;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Removes this page from the shared navigation stack before going to the home
                    // page.
                    VertexAppManager.Instance.Navigation.PopAsync();
                    App.NavigateToHomePage(false);
                });
            }
            catch { }
        }

        private void AcceptButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                VertexAppManager.Instance.ClientService.AcceptTerms();

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Nothing in this page hides this overlay again.
                    UserDialogs.Instance.ShowLoading("");
                    VertexAppManager.Instance.ClientService.getAccounts();
                });
            }
            catch { }
        }
    }
}
