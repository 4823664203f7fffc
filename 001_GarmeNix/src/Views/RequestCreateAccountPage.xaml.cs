using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Opened instead of the account-opening web page when the selected broker has none
    /// (empty CreateRealAccountURL); shows the broker's contact details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestCreateAccountPage : ContentPage
    {
        public RequestCreateAccountPage()
        {
            BindingContext = VertexAppManager.Instance.SelectedServer;
            InitializeComponent();
        }
    }
}
