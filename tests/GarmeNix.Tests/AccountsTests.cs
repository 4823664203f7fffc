/*
 * Drives the app as a user would, covering demo and live account opening. Each step runs on the
 * phone's main thread through Phone.InvokeOnMainThread, and app.WaitFor then polls until the
 * expected page or output appears. A Printed scope collects what the phone prints while it is
 * open, so toasts and mail-app requests can be checked, and the fake server's data shows whether a
 * user or account was created. The tests share one AppFixture through the "App" collection, so
 * each test first brings the app to the state it needs.
 */
using System;
using System.Linq;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using PhoneHost;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Opening a demo account and a live account.
    /// </summary>
    [Collection("App")]
    public class AccountsTests
    {
        private readonly AppFixture app;

        public AccountsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void DemoAccountFromTheLoginPageGivesALoginThatWorks()
        {
            ToLoginPage("GarmeNix Demo");
            // Counted before the form is sent, so the check afterwards can require exactly one
            // more user.
            var users = app.Server.State.Data.Users.Count;
            using (var printed = new Printed())
            {
                // Runs the demo button's command directly instead of tapping the control.
                Phone.InvokeOnMainThread(() => ((LoginViewModel)Phone.VisiblePage.BindingContext).DemoButtonCommand.Execute(null));
                app.WaitFor(() => Phone.VisiblePage is CreateDemoPage, "the demo account form");
                FillDemoForm("Ada Byron", "2500", "ada@example.com");
                app.WaitFor(() => Phone.VisiblePage is LoginPage && printed.Has(Text("DemoSuccesResult")), "the login page with the new login");
            }
            // Takes the last user on the assumption that the server appends the new one at the
            // end.
            var user = app.Server.State.Data.Users.Last();
            Assert.Equal(users + 1, app.Server.State.Data.Users.Count);
            var account = app.Server.State.Data.Accounts.Single(a => a.ClientId == user.ClientId);
            Assert.Equal(2500m, account.Deposit);
            // After the demo is created, the login page shows the new username already filled in.
            Assert.Equal(user.Username, Phone.InvokeOnMainThread(() => Ui.Find<Entry>(Phone.VisiblePage, e => e.Placeholder == "Username").Text));

            // The password comes by mail (the server prints it); with it the new user logs in, accepts
            // the terms and reaches the menu with the new account.
            Phone.InvokeOnMainThread(() =>
            {
                // The password comes from the server's record, since this phone sends no real
                // mail.
                Ui.Find<Entry>(Phone.VisiblePage, e => e.IsPassword).Text = user.Password;
                Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Login"));
            });
            app.WaitFor(() => Phone.VisiblePage is DisclaimerPage, "the new user's disclaimer");
            Phone.InvokeOnMainThread(() =>
            {
                // The accept button is tapped only after the terms checkbox is ticked.
                Ui.Find<Syncfusion.XForms.Buttons.SfCheckBox>(Phone.VisiblePage).IsChecked = true;
                Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == Text("Accept")));
            });
            // The menu alone is not enough: the new account must be current and its symbols and
            // quotes loaded.
            app.WaitFor(() => AppFixture.InMenu && VertexAppManager.Instance.DataBuffer.CurrentAccount?.AccountId == account.Id
                && VertexAppManager.Instance.DataBuffer.SymbolsBuffer?.Count > 0 && VertexAppManager.Instance.QuoteViewModel != null, "the menu with the new account's quotes");
        }

        [Fact]
        public void DemoAccountWithAMalformedEmailIsRefused()
        {
            app.LogIn();
            var users = app.Server.State.Data.Users.Count;
            // Unlike the first test, this one opens the demo form from the menu of a logged-in
            // session.
            OpenMenu("MenuOpenDemoAccount");
            app.WaitFor(() => Phone.VisiblePage is CreateDemoPage, "the demo account form");
            using (var printed = new Printed())
            {
                FillDemoForm("Ada Byron", "2500", "ada.example.com");
                // Refused in the app itself, because the toast text is one of the app's own
                // resources.
                app.WaitFor(() => printed.Has(Text("InvalidEmailError")), "the invalid email toast");
            }
            // The form stays open and the server's user count is unchanged.
            Assert.IsType<CreateDemoPage>(Phone.VisiblePage);
            Assert.Equal(users, app.Server.State.Data.Users.Count);
        }

        [Fact]
        public void DemoAccountWithANilDepositIsRefusedByTheBroker()
        {
            app.LogIn();
            var users = app.Server.State.Data.Users.Count;
            OpenMenu("MenuOpenDemoAccount");
            app.WaitFor(() => Phone.VisiblePage is CreateDemoPage, "the demo account form");
            using (var printed = new Printed())
            {
                FillDemoForm("Ada Byron", "0", "ada@example.com");
                // A zero deposit passes the app's checks and is sent; the "Bad Request" toast is
                // the server's refusal, not an app resource.
                app.WaitFor(() => printed.Has("toast: Bad Request"), "the broker's refusal");
            }
            Assert.IsType<CreateDemoPage>(Phone.VisiblePage);
            Assert.Equal(users, app.Server.State.Data.Users.Count);
        }

        [Fact]
        public void LiveAccountWithoutAnOpeningPageMailsTheRequestToTheBroker()
        {
            ToLoginPage("GarmeNix Demo");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == Text("MenuOpenLiveAccount"))));
            app.WaitFor(() => Phone.VisiblePage is RequestCreateAccountPage, "the live account request page");
            // The request page shows the broker's contact mail and phone number.
            var texts = Phone.InvokeOnMainThread(() => Texts(Phone.VisiblePage));
            Assert.Contains("support@example.com", texts);
            Assert.Contains("+1 555 0100", texts);

            using (var printed = new Printed())
            {
                SendLiveRequest("ada.example.com");
                app.WaitFor(() => printed.Has("toast: " + Text("InvalidEmailError")), "the malformed e-mail refused");
                // Email.ComposeAsync prints "mail app ...", so no such output means the malformed
                // address never reached the mail app.
                Assert.False(printed.Has("mail app"));
            }
            using (var printed = new Printed())
            {
                SendLiveRequest("ada@example.com");
                // Matches the text Email.ComposeAsync prints: the broker's address and the subject
                // that MenuOpenLiveAccount gives.
                app.WaitFor(() => printed.Has("mail app asked to write to support@example.com \"" + Text("MenuOpenLiveAccount") + "\""), "the request mailed to the broker");
                // The body carries the name, phone and e-mail, one per line.
                Assert.True(printed.Has("Ada Byron\n447700900123\nada@example.com"));
            }
            Phone.PressBack();
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page again");
        }

        /// <summary>
        /// Types the live-account request (name, phone and this e-mail) and taps its send button.
        /// </summary>
        private static void SendLiveRequest(string email)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                Ui.Find<Entry>(page, e => e.Placeholder == "Full name").Text = "Ada Byron";
                Ui.Find<Entry>(page, e => e.Keyboard == Keyboard.Telephone).Text = "447700900123";
                Ui.Find<Entry>(page, e => e.Keyboard == Keyboard.Email).Text = email;
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("SendMail")));
            });
        }

        [Fact]
        public void LiveAccountOpensTheBrokersAccountOpeningPage()
        {
            ToLoginPage("GarmeNix Bullion");
            Phone.InvokeOnMainThread(() => ((LoginViewModel)Phone.VisiblePage.BindingContext).RealAccountButtonCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is CreateAccountPage, "the account-opening page");
            // Read on the main thread because the WebView belongs to the UI.
            var source = Phone.InvokeOnMainThread(() => ((UrlWebViewSource)Ui.Find<WebView>(Phone.VisiblePage).Source).Url);
            // The account-opening page loads from the test server's own HTTP port.
            Assert.Equal("http://127.0.0.1:" + app.Server.HttpPort + "/open-account", source);
            // Pops without animation and blocks until the pop has run, then waits for the login
            // page.
            Phone.InvokeAsync(() => Phone.App.MainPage.Navigation.PopAsync(false)).Wait();
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page again");
        }

        /// <summary>
        /// Types the demo form (the other fields set) and taps its create button.
        /// </summary>
        private static void FillDemoForm(string name, string deposit, string email)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                Ui.Find<Entry>(page, e => e.Placeholder == "Full name").Text = name;
                Ui.Find<Entry>(page, e => e.Placeholder == "Country").Text = "United Kingdom";
                // The deposit field is the only entry with a numeric keyboard.
                Ui.Find<Entry>(page, e => e.Keyboard == Keyboard.Numeric).Text = deposit;
                Ui.Find<Entry>(page, e => e.Placeholder == "Address").Text = "1 Engine Row";
                Ui.Find<Entry>(page, e => e.Keyboard == Keyboard.Email).Text = email;
                Ui.Find<Entry>(page, e => e.Keyboard == Keyboard.Telephone).Text = "447700900123";
                // The create button is found by its command, because its text is not matched.
                Ui.Tap(Ui.Find<Button>(page, b => b.Command == ((CreateDemoViewModel)page.BindingContext).CreateButtonCommand));
            });
        }

        /// <summary>
        /// Logs out through the menu (logging in first if the app is elsewhere) and picks the broker on
        /// the login page.
        /// </summary>
        private void ToLoginPage(string broker)
        {
            // A test that is already on the login page skips logging in and out.
            if (!Phone.InvokeOnMainThread(() => Phone.VisiblePage is LoginPage))
            {
                // Logging in first makes sure the menu's logout command is available.
                app.LogIn();
                // The answer is queued before the logout runs, so it is waiting when the logout
                // asks.
                Phone.QueueAnswer(Text("Yes"));
                Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LogoutCommand.Execute(null));
                app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page");
            }
            Phone.InvokeOnMainThread(() => ((LoginViewModel)Phone.VisiblePage.BindingContext).SelectServerCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is SelectServerPage, "the broker list");
            // Typing into the search bar filters the broker list, which fills in later, so the
            // test waits for the row.
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(Phone.VisiblePage).Text = broker);
            app.WaitFor(() => Ui.Rows(Ui.Find<Syncfusion.ListView.XForms.SfListView>(Phone.VisiblePage)).Any(row => (row as Responses.Server)?.CompanyName == broker), "the broker found");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<Syncfusion.ListView.XForms.SfListView>(Phone.VisiblePage), item => (item as Responses.Server)?.CompanyName == broker));
            // Waits until the login page is back and its view model holds the chosen broker.
            app.WaitFor(() => Phone.VisiblePage is LoginPage page && ((LoginViewModel)page.BindingContext).SelectedServer?.CompanyName == broker, "the broker picked");
        }
    }
}
