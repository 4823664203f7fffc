/*
 * Lets the user pick a server from a searchable list, keeps picked servers as recent entries in
 * the local SQLite store, and lets the user email an invitation to a broker. Each constructor runs
 * InitializeComponent first so the XAML-supplied binding context exists. It then wires the page
 * and the calling view model into that context and runs an empty search to fill the list.
 * Selecting a row hands the company name to the view model and re-records it as a recent server.
 * The remove button deletes that record, relabels the list item under the "Results" header and
 * refreshes the grouped view.
 */
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class SelectServerPage : ContentPage
    {
        /// <summary>
        /// Reads the BindingContext on every access, so it is null until InitializeComponent has
        /// set the context from XAML; every constructor depends on calling InitializeComponent
        /// before using it.
        /// </summary>
        public SelectServerViewModel SelectServerViewModel => BindingContext as SelectServerViewModel;

        public SelectServerPage(LoginViewModel LoginViewModel)
        {
            InitializeComponent();

            // The view model keeps a reference back to this page; in this overload the caller's
            // own login view model is used instead of the app-wide one.
            SelectServerViewModel.SelectServerPage = this;
            SelectServerViewModel.LoginViewModel = LoginViewModel;
            // An empty search term fills the list with the unfiltered server results.
            SelectServerViewModel.ExecuteSearch("");
        }

        public SelectServerPage(CreateDemoViewModel CreateDemoViewModel)
        {
            InitializeComponent();

            SelectServerViewModel.SelectServerPage = this;
            SelectServerViewModel.CreateDemoViewModel = CreateDemoViewModel;
            // Demo creation still needs login context, so the shared login view model from the app
            // manager is assigned alongside the demo one.
            SelectServerViewModel.LoginViewModel = VertexAppManager.Instance.LoginViewModel;
            SelectServerViewModel.ExecuteSearch("");
        }

        public SelectServerPage(AddUserViewModel AddClientViewModel)
        {
            InitializeComponent();

            SelectServerViewModel.SelectServerPage = this;
            SelectServerViewModel.AddClientViewModel = AddClientViewModel;
            SelectServerViewModel.LoginViewModel = VertexAppManager.Instance.LoginViewModel;
            SelectServerViewModel.ExecuteSearch("");
        }

        /// <summary>
        /// Used when no caller view model is involved; only the shared login view model is
        /// attached.
        /// </summary>
        public SelectServerPage()
        {
            InitializeComponent();

            SelectServerViewModel.SelectServerPage = this;
            SelectServerViewModel.LoginViewModel = VertexAppManager.Instance.LoginViewModel;
            SelectServerViewModel.ExecuteSearch("");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Exposes the list control's data source so its grouping can be refreshed after a server's
        /// header changes, as RemoveServerFromRecentEvent does.
        /// </summary>
        public DataSource DataSource
        {
            get
            {
                return list.DataSource;
            }
        }

        private void list_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Only the first added item is used.
            if (e.AddedItems[0] != null)
            {
                Server item = e.AddedItems[0] as Server;
                SelectServerViewModel.SelectServer(item.CompanyName);

                // Looks up an existing recent-server row by name. With no row, one is inserted.
                // With a row, it is deleted and a new one inserted, so picking "A" twice leaves
                // one fresh row for "A" rather than a duplicate.
                SqliteDB.Server result = VertexAppManager.Instance.DBConn.SelectRecentServers(item.CompanyName);
                if (result == null)
                {
                    VertexAppManager.Instance.DBConn.db.Insert(new SqliteDB.Server()
                    {
                        ServerName = item.CompanyName
                    });
                }
                else
                {
                    VertexAppManager.Instance.DBConn.db.Delete(result);
                    VertexAppManager.Instance.DBConn.db.Insert(new SqliteDB.Server()
                    {
                        ServerName = item.CompanyName
                    });
                }
                // Commit persists the pending delete and insert together.
                VertexAppManager.Instance.DBConn.db.Commit();

                SfListView listView = (SfListView)sender;
                // Clearing the selection lets the same row be tapped again later.
                listView.SelectedItem = null;
            }
        }

        /// <summary>
        /// MailAddress throws on malformed input, which is reported as invalid. Comparing Address
        /// with the input also rejects text such as a display name followed by an address in angle
        /// brackets, because the parsed address differs from the original string.
        /// </summary>
        private bool IsValidateEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // DisplayPromptAsync returns null when the user cancels, which ends the handler
                // without any message.
                string result = await DisplayPromptAsync(LocalizationResourceManager.Current.GetValue("SendMail"), LocalizationResourceManager.Current.GetValue("EnterBrokerMail"), LocalizationResourceManager.Current.GetValue("OK"), LocalizationResourceManager.Current.GetValue("Cancel"));
                if (result != null)
                {
                    if (IsValidateEmail(result))
                    {
                        string appstoreUrl = "";
                        // The store link follows the running platform; on any other platform it
                        // stays empty and the body carries no link.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                appstoreUrl = "https://apps.apple.com/us/app/zenvovan-trader-lite/id1555704316";
                                break;
                            case Device.Android:
                                appstoreUrl = "https://play.google.com/store/apps/details?id=com.miredor&hl=en&gl=US";
                                break;
                        }
                        // Opens the device's mail composer with the entered address as recipient
                        // and a fixed copy address; nothing is sent unless the user sends it
                        // there.
                        await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage
                        {
                            Subject = "I want to trade with your company using ZenvoVan Trader",
                            Body = "Hey,\n" +
                                    "ZenvoVan LITE is a fast, simple and secure application that I use to trade with brokers I invest with.\n" +
                                    "\n" +
                                    "Get the Platform for free setup and test its trading capabilities by " + appstoreUrl + "\n" +
                                    "\n" +
                                    "Or contact the ZenvoVan team directly at: sales@vendor.example",
                            Cc = { "sales@vendor.example" },
                            BodyFormat = Xamarin.Essentials.EmailBodyFormat.PlainText,
                            To = { result }
                        });
                    }
                    else
                    {
                        // Invalid input shows a localized toast and writes the current user's name
                        // and account ID to the journal.
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidEmailError"), true, false);
                        App.SaveInJournal($"Invalid Email for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    }
                }
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fbsEx)
            {
                // Devices without email support throw FeatureNotSupportedException; the user is
                // told, and the case is journaled and tracked.
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmailNotSupported"), true, false);
                App.SaveInJournal($"Email is not supported on this device for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                VertexAppManager.Instance.TrackError(fbsEx);
            }
            catch (Exception ex)
            {
                // Any other failure is only tracked, with no message shown to the user.
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        private void RemoveServerFromRecentEvent(object sender, EventArgs e)
        {
            ImageButton imageButton = (ImageButton)sender;
            // The button's CommandParameter carries the server item of its own row.
            Server server = (Server)imageButton.CommandParameter;
            SqliteDB.Server result = VertexAppManager.Instance.DBConn.SelectRecentServers(server.CompanyName);
            if (result != null)
            {
                VertexAppManager.Instance.DBConn.db.Delete(result);
                VertexAppManager.Instance.DBConn.db.Commit();

                // The matching item in the view model's collection is put back under the "Results"
                // header; refreshing the data source regroups the list so the item leaves its
                // previous group.
                Server result2 = SelectServerViewModel.Servers.Where(x => x.CompanyName == server.CompanyName).FirstOrDefault();
                result2.HeaderTitle = "Results";
                DataSource.Refresh();
            }
        }
    }
}
