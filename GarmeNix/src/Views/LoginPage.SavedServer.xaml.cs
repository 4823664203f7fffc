/*
 * When the login page appears, it chooses the server to log in against. It uses a JSON server
 * record stored under the "SelectedServer" preference if there is one, and otherwise a fixed
 * server built in code. Either way, the same instance is set on the app manager singleton and on
 * the login view model, so both see one server. The fallback path also inserts a server row into
 * the local SQLite database and commits it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeNix.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SQLite;
using Acr.UserDialogs;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The method is async void, so callers cannot observe its failures, and every exception
        /// must be handled inside the try block below.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                string brokerLabel;

                var strSelectedServer = App.ReadPreferences("SelectedServer");

                if (!string.IsNullOrEmpty(strSelectedServer))
                {
                    // With these settings, JSON fields that Server lacks are skipped, and nulls
                    // leave properties at their defaults instead of failing deserialization.
                    Server serverD = JsonConvert.DeserializeObject<Server>(strSelectedServer,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                    });

                    // A stored value of literal JSON null deserializes to null, so this line
                    // throws and the catch below handles it.
                    brokerLabel = serverD.CompanyName;

                    VertexAppManager.Instance.SelectedServer = serverD;
                    LoginViewModel.SelectedServer = serverD;
                }
                else
                {
                    brokerLabel = "Harbor Markets";

                    Server server = new Server()
                    {
                        CompanyName = "Harbor Markets",
                        ip = "203.0.113.10",
                        port = "4408",
                        WLID = "26102,26103,26104",
                        Address1 = "",
                        DomainHostedUrl = "http://203.0.113.10/BOWCF/harbormarketsbowcf/",
                        Site = "www.harbormarkets.example",
                        Email = "support@harbormarkets.example",
                        PhoneNumber = "",
                        Facebook = "",
                        Twitter = "",
                        Linkedin = "",
                        Youtube = "",
                        OnlinePayment = false,
                        CanCreateRealAccount = false,
                        CreateRealAccountURL = "",
                        DisableCloseAll = false,
                        ForceUpgrade = false,
                        CurrentBuild = 381,
                        WhatsNew = "#*#Get the latest version for all of the available ZenvoVan Lite Trader features.",
                        CreateDemo = true,
                    };

                    VertexAppManager.Instance.SelectedServer = server;
                    LoginViewModel.SelectedServer = server;

                    // This runs on every appearance while the preference is empty. The row holds
                    // only the label.
                    VertexAppManager.Instance.DBConn.db.Insert(new SqliteDB.Server
                    {
                        ServerName = brokerLabel
                    });
                    VertexAppManager.Instance.DBConn.db.Commit();
                }

            }
            catch (Exception ex)
            {
                // The error is recorded and not rethrown, so the page stays open without a
                // selected server if the failure came first.
                VertexAppManager.Instance.TrackError(ex);
            }
        }
    }
}
