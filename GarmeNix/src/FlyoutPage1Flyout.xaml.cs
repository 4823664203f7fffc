/*
 * The menu page of the flyout, bound to the view model held by the shared manager and registered
 * with that manager so other code can reach it. Menu buttons send their ClassId as an integer to
 * the view model's navigate command, and tapping the logo or company name pushes the about page.
 * Account details arrive through SetUsername.
 */
using System;
using System.Collections.ObjectModel;
using GarmeNix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutPage1Flyout : ContentPage
    {

        #region Property

        public new Image CompanyLogo => companyLogo;
        public new Label CompanyName => companyName;
        public new Label Username => userName;        

        public ObservableCollection<FlyoutPage1FlyoutMenuItem> MenuItems { get; set; }

        public Syncfusion.ListView.XForms.SfListView ListView;

        /// <summary>
        /// Field initializers run before the constructor body, so this takes the manager's current
        /// view model before BindingContext is set to it.
        /// </summary>
        private FlyoutPage1FlyoutViewModel ViewModel = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel;

        public UserInfo UserInfo;

        #endregion Property

        #region Constructor

        public FlyoutPage1Flyout()
        {
            InitializeComponent();


            IconImageSource = (ImageSource)"list.png";
            Title = "Menu Page";
            BindingContext = ViewModel;

            // Registers this page with the shared manager so other code can reach it; a new
            // instance replaces the earlier one. The view model is the manager's own, so the menu
            // the symbols handler built stays.
            VertexAppManager.Instance.FlyoutPage1Flyout = this;
            VertexAppManager.Instance.FlyoutPage1FlyoutViewModel = ViewModel;


        }

        #endregion Constructor

        #region Control event

        private void btnMenu_clicked(object sender, EventArgs e)
        {
            try
            {

                Syncfusion.XForms.EffectsView.SfEffectsView a = (Syncfusion.XForms.EffectsView.SfEffectsView)sender;

                // A ClassId of "3" runs the command with 3; a sender of another type or a
                // non-numeric ClassId throws, is caught below, and the tap does nothing.
                VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.NavigateCommand.Execute(int.Parse(a.ClassId));

            }
            catch (Exception)
            {

            }



        }

        #endregion Control event
        #region Method
        public void SetUsername(Responses.Account account)
        {
            // Queues the update on the UI thread and returns before the labels change.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                demoFrame.IsVisible = account.IsDemo;
                // FirstName "Ann", LastName "Lee" and AccountId 42 show as "Ann Lee : 42".
                this.Username.Text = account.FirstName + " " + account.LastName + " : " + account.AccountId.ToString();
            });
        }
        #endregion


        private void LogoAndCompanyNameTapped(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before the page is shown.
            VertexAppManager.Instance.Navigation.PushAsync(new AboutPage());

        }
    }
}
