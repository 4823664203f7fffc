/*
 * Code-behind for a users page that registers itself and its view model with the shared app
 * manager, shows a loading overlay during a pending user switch, and toggles demo and read-only
 * frames from the current user's flags. When the page appears it syncs the view model's user with
 * the manager's; when it disappears without a live login it returns the app to a login page.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.ListView.XForms;
using System;
using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        public UsersPage()
        {
            InitializeComponent();
            // ViewModel casts BindingContext, so these registrations come after
            // InitializeComponent.
            VertexAppManager.Instance.UsersPage = this;
            ViewModel.UsersPage = this;
            VertexAppManager.Instance.UsersViewModel = ViewModel;
            if (VertexAppManager.Instance.ClientService.WaitForSwitchUser)
            {
                UserDialogs.Instance.ShowLoading();
            }
            SetDemoAndReadOnlyView();
        }


        void SetDemoAndReadOnlyView()
        {
            demoFrame.IsVisible = ViewModel.CurrentUser.IsDemo;
            readOnlyFrame.IsVisible = ViewModel.CurrentUser.IsReadOnly;
        }

        public bool IsDemoVisible
        {
            get => demoFrame.IsVisible;
            set => demoFrame.IsVisible = value;
        }
        public bool IsReadOnlyVisible
        {
            get => readOnlyFrame.IsVisible;
            set => readOnlyFrame.IsVisible = value;
        }

        /// <summary>
        /// Yields null when BindingContext is not a UsersViewModel, so the members that dereference
        /// it would then throw.
        /// </summary>
        public UsersViewModel ViewModel => BindingContext as UsersViewModel;

        protected override void OnAppearing()
        {
            // The stored user is replaced when either the full name or the account ID differs
            // from the app manager's current user.
            if (ViewModel.CurrentUser.FullName != VertexAppManager.Instance.CurrentUserData.FullName
                || ViewModel.CurrentUser.AccountID != VertexAppManager.Instance.CurrentUserData.AccountID)
            {
                ViewModel.CurrentUser = VertexAppManager.Instance.CurrentUserData;
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Resets when the client service is null, or when LoginClientID is negative (for
            // example -1) while no login is in progress.
            if (VertexAppManager.Instance?.ClientService == null || (VertexAppManager.Instance?.ClientService?.LoginClientID < 0 && !VertexAppManager.Instance.ClientService.IsLogining))
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
                // Shared state is cleared only after the login page has replaced MainPage.
                VertexAppManager.Instance.ClientService = null;
                VertexAppManager.Instance.QuoteViewModel = null;
            }

            base.OnDisappearing();
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
           ViewModel.ReloginUser();
        }

        void ImageButton_Clicked(object sender, System.EventArgs e)
        {
        }
    }
}
