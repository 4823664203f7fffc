/*
 * Drives the app's session flows through its view models and pages: broker choice, login and
 * logout, the login code, the disclaimer, saved logins, a restart with remember me, logging in
 * again after rerouting or a stalled handshake, and account switching. Most tests begin with
 * ToLoginPage or LogIn, which pop leftover pages and then wait through Settle and Quiet until the
 * menu's tabs exist and no request is pending, so a new action does not overlap replies from the
 * last one. Work on pages runs on the main thread through Phone.InvokeOnMainThread. Outcomes are
 * polled with app.WaitFor against both the app's state and the test server's sessions and data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Choosing a broker, logging in and out, the login code, the disclaimer, saved logins and
    /// switching the trading account.
    /// </summary>
    [Collection("App")]
    public class SessionTests
    {
        /// <summary>
        /// Shared by every class in the App collection, so these tests run one at a time against
        /// one app whose state carries over; that is why each test first brings the app to a known
        /// page.
        /// </summary>
        private readonly AppFixture app;

        public SessionTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Expression-bodied, so each use reads Instance again and gets whatever manager exists
        /// after a KillInstance and relaunch.
        /// </summary>
        private static VertexAppManager Manager => VertexAppManager.Instance;

        /// <summary>
        /// Closes the pages a test left over the login page.
        /// </summary>
        private static void PopToLoginPage()
        {
            // InvokeAsync hands back a task; Wait blocks the test thread until the pop has
            // finished on the main thread.
            Phone.InvokeAsync(async () =>
            {
                var navigation = Phone.App.MainPage.Navigation;
                // Pops only when the login page is the root and something lies above it; with any
                // other root nothing is popped, and ToLoginPage falls back to a logout.
                if (navigation.NavigationStack.Count > 1 && navigation.NavigationStack[0] is LoginPage)
                {
                    await navigation.PopToRootAsync(false);
                }
            }).Wait();
        }

        /// <summary>
        /// Brings the app to the login page: pops what a test left over it, or logs out through the menu.
        /// </summary>
        private void ToLoginPage()
        {
            PopToLoginPage();
            if (Phone.InvokeOnMainThread(() => Phone.VisiblePage is LoginPage))
            {
                return;
            }
            // Not at the login page, so a full login and logout cycle as demo is run to end there
            // with no session left.
            LogIn("demo");
            LogOut();
        }

        /// <summary>
        /// Logs in as the user, after letting the menu of the user before settle, and lets the new menu settle.
        /// </summary>
        private void LogIn(string username, string password = null, string broker = "GarmeNix Demo")
        {
            PopToLoginPage();
            // A menu from an earlier user is let settle first, so its late replies do not arrive
            // during the new login.
            if (Phone.InvokeOnMainThread(() => AppFixture.InMenu))
            {
                Settle();
            }
            // With no password given, the username is used, as test accounts such as demo log in
            // with their own name.
            app.LogIn(username, password ?? username, broker);
            Settle();
        }

        /// <summary>
        /// Waits (a few seconds at most) until the menu's tabs have loaded, as a user sees them before going on.
        /// </summary>
        private static void Settle()
        {
            // The result of WaitUntil is ignored: after four seconds Settle simply goes on, so it
            // paces the tests rather than asserting anything.
            Phone.WaitUntil(() => Manager.QuoteViewModel != null && Manager.TradeViewModel != null && Manager.NetTradeViewModel != null && Manager.HistoryPageViewModel != null, TimeSpan.FromSeconds(4));
            Quiet();
        }

        /// <summary>
        /// Waits (a few seconds at most) until the session has no request waiting for its reply, and a moment
        /// more for the reply's handler, which runs on the connection's thread, to finish.
        /// </summary>
        private static void Quiet()
        {
            // A null ClientService, as after a logout, counts as quiet straight away.
            Phone.WaitUntil(() => Manager.ClientService == null || (Manager.ClientService.Queue.Count == 0 && !Manager.ClientService.IsWaiting), TimeSpan.FromSeconds(4));
            // The sleep runs on every call, so each Quiet costs at least half a second even on an
            // idle session.
            Thread.Sleep(500);
        }

        /// <summary>
        /// The menu's Logout, confirmed with Yes.
        /// </summary>
        private void LogOut()
        {
            // The menu is let settle so the logout does not interrupt the tabs still loading.
            Settle();
            // Queued before the command runs, because the logout asks for confirmation and takes
            // its answer from this queue.
            Phone.QueueAnswer(Ui.Text("Yes"));
            Phone.InvokeOnMainThread(() => Manager.FlyoutPage1FlyoutViewModel.LogoutCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page after the logout");
        }

        private static List<string> Brokers()
        {
            // Names of the Server items the broker list currently holds; used to wait for the
            // search to filter the list.
            return Phone.InvokeOnMainThread(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).OfType<Server>().Select(s => s.CompanyName).ToList());
        }

        /// <summary>
        /// On a page with a broker field: opens the broker list, searches the broker and taps it.
        /// </summary>
        private void PickBroker(Action open, string broker)
        {
            Phone.InvokeOnMainThread(open);
            app.WaitFor(() => Phone.VisiblePage is SelectServerPage, "the broker list");
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(Phone.VisiblePage).Text = broker);
            // Waits for the filtered list to hold the broker, since a tap made before that would
            // find no row.
            app.WaitFor(() => Brokers().Contains(broker), "the broker found");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), item => (item as Server)?.CompanyName == broker));
            app.WaitFor(() => !(Phone.VisiblePage is SelectServerPage), "the broker list closed");
        }

        /// <summary>
        /// Whether the app is logged in as the user on the broker, with its quotes, and the server has the session.
        /// </summary>
        private bool LoggedInAs(string username, string broker)
        {
            // The four app-side checks run in one main-thread call; a null SymbolsBuffer makes the
            // lifted comparison false. The server's session count is read afterwards.
            return Phone.InvokeOnMainThread(() => Manager.ClientService?.IsConnectedToServer == true
                && string.Equals(Manager.ClientService.Username, username, StringComparison.OrdinalIgnoreCase)
                && Manager.SelectedServer?.CompanyName == broker && Manager.DataBuffer.SymbolsBuffer?.Count > 0)
                && app.Server.SessionsOf(username) > 0;
        }

        [Fact]
        public void LoginShowsTheMenuWithTheAccountsQuotes()
        {
            LogIn("demo");
            // The buffer may hold at most one symbol fewer than the server's data and still pass.
            Assert.True(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Count) >= app.Server.State.Data.Symbols.Count - 1);
            Assert.Equal(1, app.Server.SessionsOf("demo"));
            // Either 5001 or 5002 is accepted in demo's account list.
            Assert.Contains(Phone.InvokeOnMainThread(() => Manager.DataBuffer.AccountsBuffer.Select(a => a.AccountId).ToList()), id => id == 5001 || id == 5002);
        }

        [Fact]
        public void SearchNarrowsTheBrokerListAndAPickSelectsTheBroker()
        {
            ToLoginPage();
            Phone.InvokeOnMainThread(() => ((LoginViewModel)Phone.VisiblePage.BindingContext).SelectServerCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is SelectServerPage, "the broker list");
            Assert.Contains("Select a broker", Phone.InvokeOnMainThread(() => Ui.Texts(Phone.VisiblePage)));

            // The search text is in lower case while the broker's name is not, and SequenceEqual
            // fails if any row other than that one remains.
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(Phone.VisiblePage).Text = "gold");
            app.WaitFor(() => Brokers().SequenceEqual(new[] { "GarmeNix Gold" }), "the search narrowing the list to GarmeNix Gold");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), item => (item as Server)?.CompanyName == "GarmeNix Gold"));

            app.WaitFor(() => Phone.VisiblePage is LoginPage page && ((LoginViewModel)page.BindingContext).SelectedServer?.CompanyName == "GarmeNix Gold", "GarmeNix Gold selected on the login page");
            Assert.Equal("GarmeNix Gold", Phone.InvokeOnMainThread(() => Manager.SelectedServer.CompanyName));
            // The pick is stored under SelectedServer in Preferences; Contains checks only that
            // the stored text includes the name.
            Assert.Contains("GarmeNix Gold", Xamarin.Essentials.Preferences.Get("SelectedServer", ""));
        }

        [Fact]
        public void InvitingABrokerWritesAMailToTheAddressTypedAndRefusesABadOne()
        {
            ToLoginPage();
            Phone.InvokeOnMainThread(() => ((LoginViewModel)Phone.VisiblePage.BindingContext).SelectServerCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is SelectServerPage, "the broker list");
            var find = Ui.Text("FindUrBroker");

            using (var printed = new Printed())
            {
                // The prompt for the broker's address is answered from the queue; this answer is
                // not a mail address, so a toast must refuse it and no mail app is asked.
                Phone.QueueAnswer("desk.example.com");
                Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == find)));
                app.WaitFor(() => printed.Has("toast: " + Ui.Text("InvalidEmailError")), "the bad address refused");
                Assert.False(printed.Has("mail app"));
            }

            using (var printed = new Printed())
            {
                // A well-formed address makes the app ask the mail app to write to it.
                Phone.QueueAnswer("desk@broker.example.com");
                Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == find)));
                app.WaitFor(() => printed.Has("mail app asked to write to desk@broker.example.com"), "the invitation mail");
            }
            // Back closes the broker list.
            Phone.PressBack();
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page");
        }

        [Fact]
        public void RememberMeLogsInWithoutTypingAtTheNextStart()
        {
            ToLoginPage();
            // Remember me is ticked before the login is typed, so the login gets saved with
            // AutoLogin set.
            Phone.InvokeOnMainThread(() => Ui.Find<CheckBox>(Phone.VisiblePage).IsChecked = true);
            app.TypeLogin("demo", "demo");
            app.WaitFor(() => LoggedInAs("demo", "GarmeNix Demo") && Phone.InvokeOnMainThread(() => AppFixture.InMenu), "the menu of DEMO");
            // The saved login must be current and auto-login in the local database before the
            // kill, or the restart has nothing to log in with.
            app.WaitFor(() => Manager.DBConn.SelectUsernames().Any(u => u.IsCurrentLogin && u.AutoLogin), "the login saved with remember me");
            Settle();

            // The app ends with its session, and starts again as the program starts it.
            Phone.InvokeOnMainThread(() => Manager.KillInstance());
            // The server's count dropping to zero shows that KillInstance closed the connection.
            app.WaitFor(() => app.Server.SessionsOf("demo") == 0, "the session ended");
            Phone.LaunchApp(() => new App());
            // Just after launch the login page must not be what is shown, since the saved login
            // takes the app past it.
            Assert.False(Phone.InvokeOnMainThread(() => Phone.VisiblePage is LoginPage));
            app.WaitFor(() => LoggedInAs("demo", "GarmeNix Demo") && Phone.InvokeOnMainThread(() => AppFixture.InMenu && Manager.QuoteViewModel != null), "the menu of DEMO without typing");
            // Moving quotes show the restarted session receives prices, not only that it
            // connected.
            QuotesMove();
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            ToLoginPage();
            using (var printed = new Printed())
            {
                app.TypeLogin("demo", "wrong");
                app.WaitFor(() => printed.Has("toast: " + Ui.Text("InvalidUsernamePassword")), "the wrong password refused");
            }
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page");
            // The refused login leaves the app out of the menu.
            Assert.False(Phone.InvokeOnMainThread(() => AppFixture.InMenu));
        }

        [Fact]
        public void AnEmptyPasswordIsNotSent()
        {
            ToLoginPage();
            using (var printed = new Printed())
            {
                app.TypeLogin("demo", "");
                app.WaitFor(() => printed.Has("toast: " + Ui.Text("EmptyUsernamePassword")), "the empty password refused");
            }
            Assert.True(Phone.InvokeOnMainThread(() => Phone.VisiblePage is LoginPage));
            // The empty password never reached the server: no session was opened for demo.
            Assert.Equal(0, app.Server.SessionsOf("demo"));
        }

        [Fact]
        public void ServerRoutingLogsTheSessionInAgain()
        {
            LogIn("demo");
            // The SID before the reroute; a different SID later proves a new login rather than the
            // old session carrying on.
            var sid = Phone.InvokeOnMainThread(() => Manager.ClientService.SID);
            // Waiting for the login's own requests to finish keeps the reroute from landing in
            // their middle.
            Quiet();
            app.Server.Reroute();
            app.WaitFor(() => Phone.InvokeOnMainThread(() => Manager.ClientService.SID != sid) && LoggedInAs("demo", "GarmeNix Demo") && Phone.InvokeOnMainThread(() => AppFixture.InMenu), "the session logged in again");
            // Exactly one session: the old one has gone and the new one is not doubled.
            Assert.Equal(1, app.Server.SessionsOf("demo"));
        }

        [Fact]
        public void AStalledHandshakeLogsTheSessionInAgain()
        {
            LogIn("demo");
            var sid = Phone.InvokeOnMainThread(() => Manager.ClientService.SID);
            // Paused handshakes trigger the app's watchdog; the 40 s limit gives twice its 20 s
            // wait.
            app.Server.HandshakePaused = true;
            try
            {
                // The watchdog waits 20 s without a handshake.
                Assert.True(Phone.WaitUntil(() => Manager.ClientService?.SID != sid, TimeSpan.FromSeconds(40)), "no new session after the handshake stopped");
            }
            finally
            {
                // Resumed in finally so a failed wait does not leave later tests in the collection
                // with a server ignoring handshakes.
                app.Server.HandshakePaused = false;
            }
            app.WaitFor(() => LoggedInAs("demo", "GarmeNix Demo") && Phone.InvokeOnMainThread(() => AppFixture.InMenu), "the session logged in again");
            QuotesMove();
        }

        /// <summary>
        /// Waits until a quote of the menu moves, as the server's prices come in.
        /// </summary>
        private void QuotesMove()
        {
            // Bids by symbol key at this moment; a symbol added later is skipped by TryGetValue,
            // and the wait ends once any known bid differs.
            var bids = Phone.InvokeOnMainThread(() => Manager.DataBuffer.SymbolsBuffer.ToDictionary(x => x.Key, x => x.Value.Bid));
            app.WaitFor(() => Manager.DataBuffer.SymbolsBuffer.Any(x => bids.TryGetValue(x.Key, out var bid) && bid != x.Value.Bid), "the quotes moving");
        }

        [Fact]
        public void TheLoginCodeIsCheckedAndCanBeSentAgain()
        {
            ToLoginPage();
            app.TypeLogin("secure", "secure", "GarmeNix Bullion");
            // Waiting for ButtonEnabled ensures the code is typed only once the page accepts it.
            app.WaitFor(() => Phone.VisiblePage is OTPPage page && page.ViewModel.ButtonEnabled, "the login code page");
            // The code the server currently expects; until one is accepted there is no session.
            var code = app.Server.State.CurrentOtp("SECURE");
            Assert.Equal(0, app.Server.SessionsOf("secure"));

            using (var printed = new Printed())
            {
                // A wrong code: one added, wrapped by modulo and padded to six digits. For example
                // 004211 gives 004212, and 999999 gives 000000.
                Submit(((int.Parse(code) + 1) % 1000000).ToString("D6"));
                app.WaitFor(() => printed.Has("toast: " + Ui.Text("InvalidOTP")), "the wrong code refused");
            }
            Assert.True(Phone.InvokeOnMainThread(() => Phone.VisiblePage is OTPPage));

            // Resend, as its button does once the countdown has run out.
            Phone.InvokeOnMainThread(() => ((OTPPage)Phone.VisiblePage).ViewModel.ResendOTP());
            // The server now expects a different code from the refused one's source.
            app.WaitFor(() => app.Server.State.CurrentOtp("SECURE") != code, "a new code");
            Submit(app.Server.State.CurrentOtp("SECURE"));
            app.WaitFor(() => LoggedInAs("secure", "GarmeNix Bullion") && Phone.InvokeOnMainThread(() => AppFixture.InMenu), "the menu of SECURE");
        }

        private static void Submit(string code)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                Ui.Find<Entry>(page).Text = code;
                // Submit is the first button whose text is not Resend.
                Ui.Tap(Ui.Find<Button>(page, b => b.Text != "Resend"));
            });
        }

        [Fact]
        public void TheDisclaimerRejectedGoesBackAndAcceptedLetsTheLoginOn()
        {
            ToLoginPage();
            app.TypeLogin("newbie", "newbie");
            // newbie has not accepted the terms, so the login stops at the disclaimer.
            app.WaitFor(() => Phone.VisiblePage is DisclaimerPage, "the disclaimer");
            var reject = Ui.Text("Reject");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == reject)));
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page after the reject");
            // Rejecting leaves TermsAccepted false on the server.
            Assert.False(app.Server.State.Data.Users.First(u => u.Username == "NEWBIE").TermsAccepted);

            app.TypeLogin("newbie", "newbie");
            app.WaitFor(() => Phone.VisiblePage is DisclaimerPage, "the disclaimer again");
            Phone.InvokeOnMainThread(() =>
            {
                // The box is ticked first; the accept button is then found as the enabled one not
                // labelled Reject.
                Ui.Find<SfCheckBox>(Phone.VisiblePage).IsChecked = true;
                Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.IsEnabled && b.Text != reject));
            });
            app.WaitFor(() => LoggedInAs("newbie", "GarmeNix Demo") && Phone.InvokeOnMainThread(() => AppFixture.InMenu), "the menu of NEWBIE");
            Assert.True(app.Server.State.Data.Users.First(u => u.Username == "NEWBIE").TermsAccepted);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            LogIn("demo");
            Assert.Equal(1, app.Server.SessionsOf("demo"));
            LogOut();
            app.WaitFor(() => app.Server.SessionsOf("demo") == 0, "the server seeing the session end");
            // After the logout the manager holds no ClientService at all.
            Assert.Null(Phone.InvokeOnMainThread(() => Manager.ClientService));
        }

        private void OpenUsersPage()
        {
            Phone.InvokeOnMainThread(() => Manager.FlyoutPage1FlyoutViewModel.ManageUserCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is UsersPage, "the saved logins");
        }

        private static List<UserInfo> SavedRows()
        {
            return Phone.InvokeOnMainThread(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).OfType<UserInfo>().ToList());
        }

        [Fact]
        public void ASavedLoginIsSwitchedToWithItsPasswordAndAnotherDeleted()
        {
            ToLoginPage();
            Phone.InvokeOnMainThread(() => Ui.Find<CheckBox>(Phone.VisiblePage).IsChecked = false);
            // Two logins in turn leave both viewer and demo among the saved logins, with demo's
            // session current.
            LogIn("viewer");
            LogIn("demo");
            OpenUsersPage();
            app.WaitFor(() => SavedRows().Any(u => u.Username.ToUpperInvariant() == "VIEWER" && u.ServerName == "GarmeNix Demo"), "VIEWER among the saved logins");

            Quiet();
            // Tapping another user's saved row asks for that user's password in a popup rather
            // than logging in at once.
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), item => item is UserInfo u && u.Username.ToUpperInvariant() == "VIEWER" && u.ServerName == "GarmeNix Demo"));
            // The popup's password entry is told apart by being visible.
            app.WaitFor(() => Phone.InvokeOnMainThread(() => Ui.Find<Entry>(Phone.VisiblePage, e => e.IsPassword && e.IsVisible) != null), "the password popup");
            var login = Ui.Text("Login");
            Phone.InvokeOnMainThread(() =>
            {
                Ui.Find<Entry>(Phone.VisiblePage, e => e.IsPassword).Text = "viewer";
                Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == login));
            });
            // The switch must end demo's session on the server as well as log viewer in.
            app.WaitFor(() => LoggedInAs("viewer", "GarmeNix Demo") && app.Server.SessionsOf("demo") == 0, "the switch to VIEWER");

            // The users page must close and the menu load before the page is opened again.
            app.WaitFor(() => Phone.InvokeOnMainThread(() => Manager.QuoteViewModel != null) && !(Phone.VisiblePage is UsersPage), "the menu of VIEWER");
            OpenUsersPage();
            app.WaitFor(() => SavedRows().Any(u => u.Username.ToUpperInvariant() == "DEMO"), "DEMO among the saved logins");
            Quiet();
            // Yes answers the confirmation of the delete.
            Phone.QueueAnswer(Ui.Text("Yes"));
            Phone.InvokeOnMainThread(() =>
            {
                // The delete control is the effects view whose touch-down parameter is demo's
                // saved login; tapping it runs its command.
                Ui.Tap(Ui.Find<SfEffectsView>(Ui.Find<SfListView>(Phone.VisiblePage), v => v.TouchDownCommand != null && v.TouchDownCommandParameter is UserInfo u && u.Username.ToUpperInvariant() == "DEMO"));
            });
            app.WaitFor(() => !SavedRows().Any(u => u.Username.ToUpperInvariant() == "DEMO"), "DEMO deleted from the list");
            // Gone from the local database too, not only from the list.
            Assert.DoesNotContain(Phone.InvokeOnMainThread(() => Manager.DBConn.SelectUsernames()), u => u.Username.ToUpperInvariant() == "DEMO");
        }

        [Fact]
        public void AddingASavedLoginForAnotherBrokerLogsItIn()
        {
            LogIn("demo");
            OpenUsersPage();
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == "Add Client")));
            app.WaitFor(() => Phone.VisiblePage is AddClientPage, "the add-login page");
            // The broker field is the view named broker on the add-login page.
            PickBroker(() => Ui.Tap(Phone.VisiblePage.FindByName<View>("broker")), "GarmeNix Bullion");
            app.WaitFor(() => Phone.VisiblePage is AddClientPage page && ((AddUserViewModel)page.BindingContext).SelectedServer?.CompanyName == "GarmeNix Bullion", "GarmeNix Bullion on the add-login page");
            Quiet();
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                page.FindByName<Entry>("txtUN").Text = "viewer";
                Ui.Find<Entry>(page, e => e.IsPassword).Text = "viewer";
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == "Sign In"));
            });
            // Signing in from the add page logs viewer in on the other broker and ends demo's
            // session.
            app.WaitFor(() => LoggedInAs("viewer", "GarmeNix Bullion") && app.Server.SessionsOf("demo") == 0, "VIEWER logged in on GarmeNix Bullion");
            // Two backs leave the add-login page and then the users page.
            Phone.PressBack();
            Phone.PressBack();
            app.WaitFor(() => Phone.InvokeOnMainThread(() => AppFixture.InMenu), "the menu of VIEWER");
            Assert.Equal("GarmeNix Bullion", Phone.InvokeOnMainThread(() => Manager.FlyoutPage1Flyout.CompanyName.Text));
            // The balance shown must equal account 5003's deposit in the server's data, and the
            // header pairs the user's name with that account.
            var deposit = app.Server.State.Data.Accounts.Single(a => a.Id == 5003).Deposit;
            app.WaitFor(() => Phone.InvokeOnMainThread(() => Manager.FlyoutPage1Flyout.Username.Text == "Vic Reed : 5003" && Manager.DataBuffer.AccountSummary.Balance == deposit), "the header and balance of account 5003");
            OpenUsersPage();
            // The users page's view model holds the current username as typed and its broker.
            Assert.Equal(("viewer", "GarmeNix Bullion"), Phone.InvokeOnMainThread(() => (Manager.UsersViewModel.Username, Manager.UsersViewModel.ServerName)));
        }

        [Fact]
        public void PickingTheOtherAccountInTheTreeReloadsItsSummary()
        {
            ToLoginPage();
            LogIn("demo");
            var before = Phone.InvokeOnMainThread(() => Manager.ClientService.SelectedAccountID);
            // Whichever of the two accounts is selected, the other is the target: 5001 selected
            // gives 5002, anything else gives 5001.
            var target = before == 5001 ? 5002 : 5001;
            var balance = app.Server.State.Data.Accounts.Single(a => a.Id == target).Deposit;
            // Menu index 2 opens the accounts tree.
            Phone.InvokeOnMainThread(() => Manager.FlyoutPage1FlyoutViewModel.NavigateCommand.Execute(2));
            app.WaitFor(() => Phone.VisiblePage is TreePage && Phone.InvokeOnMainThread(() => Ui.Find<ContentView>(Phone.VisiblePage, v => (v.BindingContext as TreeNode)?.AccountID == target) != null), "the accounts tree");

            Quiet();
            // Of the views bound to the target's node, the tappable one is the one with a gesture
            // recognizer.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<ContentView>(Phone.VisiblePage, v => (v.BindingContext as TreeNode)?.AccountID == target && v.GestureRecognizers.Count > 0)));
            // A cleared loading flag and a balance equal to the target's deposit show the summary
            // was reloaded for that account.
            app.WaitFor(() => Phone.InvokeOnMainThread(() => Manager.ClientService.SelectedAccountID == target && !Manager.DataBuffer.isLoadingAccount
                && Manager.DataBuffer.AccountSummary.Balance == balance) && AppFixture.InMenu, "the summary of account " + target);
        }

        /// <summary>
        /// Replies write the store on the connection's thread (the journal among them) while the pages
        /// rewrite the saved logins on the main thread; neither may end the other's transaction.
        /// </summary>
        [Fact]
        public void RepliesAndPagesWriteTheStoreAtTheSameTime()
        {
            // A single saved login that the main thread writes again and again.
            var users = new List<UserInfo> { new UserInfo { Username = "demo", ServerName = "GarmeNix Demo" } };
            Exception failed = null;
            // A second thread writes 150 journal entries while the main thread rewrites the saved
            // logins.
            var replies = new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 150; i++)
                    {
                        App.SaveInJournal("reply " + i);
                    }
                }
                catch (Exception e)
                {
                    // Kept and asserted after Join, as an exception on this thread would not
                    // surface as this test's failure.
                    failed = e;
                }
            });
            replies.Start();
            Phone.InvokeOnMainThread(() =>
            {
                for (int i = 0; i < 150; i++)
                {
                    // Each round deletes, inserts and commits, so the two threads' transactions
                    // overlap many times.
                    Manager.DBConn.db.DeleteAll<UserInfo>();
                    Manager.DBConn.db.InsertAll(users, typeof(UserInfo));
                    Manager.DBConn.db.Commit();
                }
                return true;
            });
            replies.Join();
            Assert.Null(failed);
            // All 150 entries must be present, none lost to the other thread's commit.
            Assert.Equal(150, Phone.InvokeOnMainThread(() => Manager.DBConn.GetJournals().Count(j => j.Information.StartsWith("reply "))));
            // Single throws unless exactly one saved login remains, and it must be demo.
            Assert.Equal("demo", Phone.InvokeOnMainThread(() => Manager.DBConn.SelectUsernames().Single().Username));
        }
    }
}
