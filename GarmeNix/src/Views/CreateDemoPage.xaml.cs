using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Opens a demo account on the chosen broker's web service; on success the view model puts
    /// the new user name into the login form.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateDemoPage : ContentPage
    {
        public CreateDemoViewModel ViewModel;

        /// <summary>
        /// Opened from the menu; the login form is the app's own LoginViewModel.
        /// </summary>
        public CreateDemoPage(Server server, bool fromLogin) : this(server, VertexAppManager.Instance.LoginViewModel, fromLogin)
        {
        }

        /// <summary>
        /// Opened from the login page, which passes its view model.
        /// </summary>
        public CreateDemoPage(Server server, LoginViewModel loginViewModel) : this(server, loginViewModel, true)
        {
        }

        private CreateDemoPage(Server server, LoginViewModel loginViewModel, bool fromLogin)
        {
            ViewModel = new CreateDemoViewModel
            {
                SelectedServer = server,
                LoginViewModel = loginViewModel,
                FromLogin = fromLogin
            };
            BindingContext = ViewModel;
            InitializeComponent();
        }
    }
}
