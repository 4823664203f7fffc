using System;
using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Confirms the login with the one-time code the broker sent. Submit is enabled while the
    /// three-minute countdown runs, Resend once it has run out.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPPage : ContentPage
    {
        public OTPViewModel ViewModel;

        public OTPPage()
        {
            ViewModel = new OTPViewModel();
            BindingContext = ViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// HandleSubmitOTP answers: it goes on to the accounts or the disclaimer, or says the code
        /// is invalid.
        /// </summary>
        private void Submit_Clicked(object sender, EventArgs e)
        {
            VertexAppManager.Instance.ClientService.SubmitOTP(otpEntry.Text);
        }

        private void Resend_Clicked(object sender, EventArgs e)
        {
            ViewModel.ResendOTP();
        }
    }
}
