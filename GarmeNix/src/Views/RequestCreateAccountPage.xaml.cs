using System;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    /// <summary>
    /// Opened instead of the account-opening web page when the selected broker has none
    /// (empty CreateRealAccountURL); shows the broker's contact details and sends the applicant's
    /// request to the broker by e-mail.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestCreateAccountPage : ContentPage
    {
        public RequestCreateAccountPage()
        {
            BindingContext = VertexAppManager.Instance.SelectedServer;
            InitializeComponent();
        }

        /// <summary>
        /// Checks the e-mail typed as the demo-account form does, then writes the name, phone and e-mail to
        /// the broker's address in the mail app.
        /// </summary>
        private async void Send_Clicked(object sender, EventArgs e)
        {
            try
            {
                var address = email.Text;
                if (!ViewModels.CreateDemoViewModel.IsValidEmail2(address))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidEmailError"), true, false);
                    return;
                }
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = LocalizationResourceManager.Current.GetValue("MenuOpenLiveAccount"),
                    Body = fullName.Text + "\n" + phone.Text + "\n" + address,
                    BodyFormat = EmailBodyFormat.PlainText,
                    To = { ((Server)BindingContext).Email }
                });
            }
            catch (FeatureNotSupportedException ex)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmailNotSupported"), true, false);
                VertexAppManager.Instance.TrackError(ex);
            }
        }
    }
}
