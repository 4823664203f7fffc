using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Starts the stand-in trading server, then the app on the phone stand-in pointed at its broker list, as
    /// the start does; once for every test of the "App" collection. The phone's and the app's files live in
    /// a fresh home folder.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public TradingServer.Host Server { get; }

        public App App { get; }

        /// <summary>
        /// The page the start showed, and the brokers the app held then.
        /// </summary>
        public Page FirstPage { get; }

        public List<string> BrokersAtStart { get; }

        public AppFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "garmenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            Server = TradingServer.Host.Start(0, 0);
            Xamarin.Essentials.Preferences.Set("ServersListUrl", $"http://127.0.0.1:{Server.HttpPort}/servers");
            Xamarin.Essentials.Preferences.Set("NewsFeedsUrl", $"http://127.0.0.1:{Server.HttpPort}/news");
            Xamarin.Essentials.Preferences.Set("CompaniesLogoUrl", $"http://127.0.0.1:{Server.HttpPort}/CompaniesLogo");
            Phone.Start();
            Droid.HybridWebViewRenderer.Install();
            App = (App)Phone.LaunchApp(() => new App());
            FirstPage = Phone.VisiblePage;
            BrokersAtStart = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.Servers.ServersList.Select(s => s.CompanyName).ToList());
            // The start fetches the broker list once more in the background and replaces it; the broker page
            // marks the list it finds, so the tests begin once that is done.
            var servers = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.Servers);
            Phone.WaitUntil(() => VertexAppManager.Instance.Servers != servers, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Waits (up to 20 s) until the condition holds on the main thread.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(Phone.WaitUntil(condition, TimeSpan.FromSeconds(20)), "timed out waiting for " + what
                 + " on " + Phone.VisiblePage?.GetType().Name + "; dialogs: " + string.Join(" | ", Phone.Dialogs.Select(d => d.Title + ": " + d.Message)) + "; errors: " + string.Join(" | ", Phone.Errors.Select(e => e.ToString())));
        }

        /// <summary>
        /// On the login page: picks the broker from the broker list, types the username and password and
        /// taps Login, as a user does.
        /// </summary>
        public void TypeLogin(string username, string password, string broker = "GarmeNix Demo")
        {
            WaitFor(() => Phone.VisiblePage is LoginPage, "the login page");
            Phone.InvokeOnMainThread(() => ((LoginViewModel)Phone.VisiblePage.BindingContext).SelectServerCommand.Execute(null));
            WaitFor(() => Phone.VisiblePage is SelectServerPage, "the broker list");
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(Phone.VisiblePage).Text = broker);
            WaitFor(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Any(row => (row as Server)?.CompanyName == broker), "the broker found");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), item => (item as Server)?.CompanyName == broker));
            WaitFor(() => Phone.VisiblePage is LoginPage page && ((LoginViewModel)page.BindingContext).ServerUsersInfoList != null, "the broker's saved logins");
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                Ui.Find<Entry>(page, e => e.Placeholder == "Username").Text = username;
                Ui.Find<Entry>(page, e => e.IsPassword).Text = password;
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == "Login"));
            });
        }

        /// <summary>
        /// Whether the menu (the flyout with its tabs) is the page on top of the app's navigation.
        /// </summary>
        public static bool InMenu => Phone.App.MainPage is NavigationPage nav && nav.CurrentPage is FlyoutPage1;

        /// <summary>
        /// Brings the app to the menu of this user on this broker, with the quotes and the history loaded: closes
        /// the pages a test left open, logs out another user through the menu, and logs in through the login page.
        /// </summary>
        public void LogIn(string username = "demo", string password = "demo", string broker = "GarmeNix Demo")
        {
            Phone.ClearAnswers();
            Phone.InvokeAsync(async () =>
            {
                var navigation = Phone.App.MainPage.Navigation;
                while (navigation.ModalStack.Count > 0)
                {
                    await navigation.PopModalAsync(false);
                }
                if (navigation.NavigationStack.Count > 1 && navigation.NavigationStack[0] is FlyoutPage1)
                {
                    await navigation.PopToRootAsync(false);
                }
            }).Wait();
            var same = Phone.InvokeOnMainThread(() => InMenu && VertexAppManager.Instance.ClientService?.IsConnectedToServer == true
                && string.Equals(VertexAppManager.Instance.CurrentUserData?.Username, username, StringComparison.OrdinalIgnoreCase)
                && VertexAppManager.Instance.SelectedServer?.CompanyName == broker);
            if (!same)
            {
                if (Phone.InvokeOnMainThread(() => InMenu))
                {
                    Phone.QueueAnswer(Phone.InvokeOnMainThread(() => Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Yes")));
                    Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LogoutCommand.Execute(null));
                }
                TypeLogin(username, password, broker);
                WaitFor(() => InMenu && VertexAppManager.Instance.DataBuffer.SymbolsBuffer?.Count > 0, "the menu with the quotes");
                // The quotes tab loads just after the menu shows; the session takes one request at a time.
                WaitFor(() => VertexAppManager.Instance.QuoteViewModel != null, "the quotes tab loaded");
            }
            // The history tab loads 1.5 s after the login and asks for the day's history from the main thread; a
            // request a test sends meanwhile could lose its reply's callback to it.
            WaitFor(() => VertexAppManager.Instance.HistoryPageViewModel != null, "the history tab loaded");
            WaitFor(() => !VertexAppManager.Instance.ClientService.IsWaiting && VertexAppManager.Instance.ClientService.Queue.Count == 0, "the session idle");
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
