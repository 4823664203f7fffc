/*
 * Shows one mail: the constructor binds the page to the Mail, subscribes to its MailLoaded event,
 * shows a loading dialog and asks the mail to load its details. When the event fires, MailLoaded
 * splices a style block chosen by app theme and platform into the mail's HTML, hands it to the
 * WebView and hides the dialog. Tapping the back area pops the page once, reply opens a
 * SendMailPage for the sender, and delete confirms before asking the client service to remove the
 * mail.
 */
using System;
using GarmeNix;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MailDetailsPage : ContentPage
    {
        private Mail mail;

        public MailDetailsPage(Mail mail)
        {
            this.mail = mail;
            InitializeComponent();
            BindingContext = Mail;
            // Subscribed before LoadMailDetails so that a load raising MailLoaded at once is not
            // missed; the loading dialog shown next is hidden only in MailLoaded.
            mail.MailLoaded += MailLoaded;
            UserDialogs.Instance.ShowLoading("");
            Mail.LoadMailDetails();
        }

        /// <summary>
        /// Set on the first tap and never cleared, so further taps during the pop cannot pop a
        /// second page.
        /// </summary>
        private bool isClosing;

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (isClosing)
                return;
            isClosing = true;
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void MailLoaded(object sender, EventArgs e)
        {
            try
            {
                HtmlWebViewSource source = new HtmlWebViewSource();
                
                string html = "";
                // The style goes in by an exact, case-sensitive match on "<HEAD>", so content with
                // a lowercase or missing head tag gets no style; on a platform other than iOS or
                // Android html stays empty and the WebView shows a blank page.
                if(Application.Current.UserAppTheme == OSAppTheme.Dark)
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            html = mail.MailContent.Replace("<HEAD>", "<HEAD><style>body{background-color:#1F1B24;font-size: 40px;color: #FFFFFF} p{color: #FFFFFF;font-size: 50px;}</style>");
                            break;
                        
                        case Device.Android:
                            html = mail.MailContent.Replace("<HEAD>", "<HEAD><style>body{background-color:#1F1B24;font-size: 15px;color: #FFFFFF} p{color: #FFFFFF;font-size: 20px;}</style>");
                        break;
                    

                    }
                }
                else
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            html = mail.MailContent.Replace("<HEAD>", "<HEAD><style>body{background-color:#FFFFFF;font-size: 40px;color: #000000} p{color: #000000;font-size: 50px;}</style>");
                            break;

                        case Device.Android:
                            html = mail.MailContent.Replace("<HEAD>", "<HEAD><style>body{background-color:#FFFFFF;font-size: 15px;} p{color: #000000;font-size: 20px;}</style>");
                            break;


                    }
                }
                source.Html = html;
                WebView.Source = source;
                WebView.Reload();
            }
            catch (Exception)
            {

            }
            // Outside the try, so the loading dialog is dismissed even when building the page
            // throws.
            UserDialogs.Instance.HideLoading();

        }

        public Mail Mail
        {
            get
            {
                return mail;
            }
        }

        private async void replyButton_Clicked(object sender, EventArgs e)
        {
            // The prefix is added every time, so replying to "RE: Hi" gives "RE: RE: Hi".
            await VertexAppManager.Instance.Navigation.
                PushAsync(new SendMailPage(Mail.SenderName, "RE: " + Mail.Subject));
        }

        /// <summary>
        /// Asks first, then asks the server to delete the mail and goes back to the list; the
        /// server's answer takes the mail out of it.
        /// </summary>
        private async void deleteButton_Clicked(object sender, EventArgs e)
        {
            var text = LocalizationResourceManager.Current;
            if (await UserDialogs.Instance.ConfirmAsync(Mail.Subject, text.GetValue("Delete"), text.GetValue("Yes"), text.GetValue("No")))
            {
                VertexAppManager.Instance.ClientService.DeleteMail(Mail.ID.ToString());
                await VertexAppManager.Instance.Navigation.PopAsync(true);
            }
        }
    }
}
