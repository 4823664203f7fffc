/*
 * Ties the login view to the LoginViewModel held in BindingContext and registers the page's
 * navigation and that view model with the VertexAppManager singleton. The default constructor also
 * loads stored users from the database; the other constructor skips that step. Picking a stored
 * user copies its credentials and may start the login command. On appearing, the navigation bar
 * follows the app theme, and an existing server connection skips straight to the home page.
 */
using System;
using System.ComponentModel;
using Syncfusion.XForms.ComboBox;
using GarmeNix.Views;
using GarmeNix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Syncfusion.XForms.TextInputLayout;
namespace GarmeNix.Views
{
    [DesignTimeVisible(false)]
    public partial class LoginPage : ContentPage
    {
        public LoginViewModel LoginViewModel
        {
            // Yields null when BindingContext is not a LoginViewModel, so the constructors depend
            // on it being set once InitializeComponent has run.
            get { return BindingContext as LoginViewModel; }
        }
        public LoginPage()
        {
            InitializeComponent();
            VertexAppManager.Instance.Navigation = Navigation;
            VertexAppManager.Instance.LoginViewModel = LoginViewModel;
            // The flag is set through the manager, so the view model must be registered on the
            // line above first.
            VertexAppManager.Instance.LoginViewModel.LoginClicked = true;
            FillData();
            LoginViewModel.page = this;
        }
        /// <summary>
        /// The witherror argument is not read; this overload differs only in not calling FillData.
        /// </summary>
        public LoginPage(bool witherror)
        {
            InitializeComponent();
            VertexAppManager.Instance.Navigation = Navigation;
            VertexAppManager.Instance.LoginViewModel = LoginViewModel;
            VertexAppManager.Instance.LoginViewModel.LoginClicked = true;
            LoginViewModel.page = this;
        }
        private void OnSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // Selections are ignored unless auto-login is on, no load is running and UserInfo is
            // set.
            if (!LoginViewModel.AutoLogin || LoginViewModel.Loading || LoginViewModel.UserInfo == null)
            {
                return;
            }
            UserInfo selecteduser = (UserInfo)e.Value;
            if (selecteduser != null)
            {
                LoginViewModel.UsernameString = selecteduser.Username;
                LoginViewModel.PasswordString = selecteduser.Password;
                // Example: a user with a non-empty password and AutoLogin true runs the login
                // command with LoginClicked false; otherwise AutoLogin is cleared, so the guard
                // above ignores later selections.
                if (!string.IsNullOrEmpty(selecteduser.Password) && selecteduser.AutoLogin)
                {
                    LoginViewModel.AutoLogin = true;
                    VertexAppManager.Instance.LoginViewModel.LoginClicked = false;
                    LoginViewModel.LoginButtonCommand.Execute(null);
                }
                else
                {
                    LoginViewModel.AutoLogin = false;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {            
            base.OnSizeAllocated(width, height);            
        }

        protected override void OnDisappearing()
        {
        }
        protected override void OnAppearing()
        {
            var page1 = Application.Current.MainPage as NavigationPage;
            // Dark colours apply when the user chose Dark, or left it unspecified while the system
            // requests Dark.
            if (Application.Current.UserAppTheme == OSAppTheme.Dark || (Application.Current.UserAppTheme == OSAppTheme.Unspecified && AppInfo.RequestedTheme== AppTheme.Dark))
            {
                page1.BarBackgroundColor = Color.Black;
                page1.BarTextColor = Color.White;
            }
            else
            {
                page1.BarBackgroundColor = Color.FromHex("#00a1f1");
                page1.BarTextColor = Color.White;
            }           
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.SetHideNavigationBarSeparator(page1.On<iOS>(), true);
            // A live connection means the user is already logged in, so the home page replaces
            // this one.
            if (VertexAppManager.Instance.ClientService != null && VertexAppManager.Instance.ClientService.IsConnectedToServer)
            {
                App.NavigateToHomePage(false);
            }
            base.OnAppearing();

        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Unfocusing afterwards lets a later focus raise this event again.
            LoginViewModel.SelectServerCommand.Execute(null);
            (sender as Entry).Unfocus();
        }

        public async void FillData()
        {
            // Replaces the whole list with the usernames stored in the local database.
            LoginViewModel.AllUsersInfoList = VertexAppManager.Instance.DBConn.SelectUsernames();
        }

        private void Label_Focused(object sender, FocusEventArgs e)
        {
            LoginViewModel.CreateDemoClicked();
        }
        private void Label_Focused_1(object sender, FocusEventArgs e)
        {
            LoginViewModel.RealAccountClicked();
        }

        private void ServerName_Focused(object sender, FocusEventArgs e)
        {
              
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            LoginViewModel.SelectServerCommand.Execute(null);

        }
    }
}
