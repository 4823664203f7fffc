/*
 * Drives the logged-in app through the price-alert, mail and news screens and checks each result
 * in the app's buffers or list rows and, where it can, in the trading server's state. Every test
 * begins with the fixture's LogIn, which leaves the demo user in the menu with the session idle.
 * Each test then opens a screen through OpenMenu and waits with WaitFor after every step, since
 * page changes and server replies arrive asynchronously. Pages and controls are read and touched
 * only inside Phone.InvokeOnMainThread, and the answer to an action sheet or question is queued
 * before the step that shows it. CreateAlert, WriteMail and OpenMarketNews hold the multi-step
 * paths several tests share, and ServerAlert reads an alert's record back from the server.
 */
using System;
using System.Linq;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using GarmeNix.Views;
using GarmeNix.Views.NewNews;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Price alerts, mail, the broker's news and the market-news feeds.
    /// </summary>
    [Collection("App")]
    public class AlertsMailNewsTests
    {
        /// <summary>
        /// Shared by every class in the "App" collection, so the server, the logged-in user and the
        /// alerts and mails left by earlier tests carry over from test to test.
        /// </summary>
        private readonly AppFixture app;

        public AlertsMailNewsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void SetAlertFromTheAlertsPageListsItAndTheServerKeepsIt()
        {
            app.LogIn("demo", "demo");
            // Picker index 1 must be stored on the alert as condition 2.
            var alert = CreateAlert(1);
            Assert.Equal(2, alert.Condition);
            // ServerAlert drops the id, so the first two fields are the symbol id and the
            // condition, compared as text.
            Assert.Equal(new[] { alert.SymbolID, "2" }, ServerAlert(alert).Take(2));
            // The very alert object from the buffer must be one of the rows the alerts list shows.
            Assert.True(Phone.InvokeOnMainThread(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Contains(alert)));
        }

        [Fact]
        public void EditAndDeleteAnAlertFromItsActionSheet()
        {
            app.LogIn("demo", "demo");
            var alert = CreateAlert(1);
            // One hundredth under the proposed price, e.g. 1.2345 becomes 1.2245.
            var lower = alert.Value - 0.01m;
            // Queued first so the action sheet the tap opens is answered with the localized
            // "Edit".
            Phone.QueueAnswer(Text("Edit"));
            // Runs the row's tap command with the alert directly instead of finding its cell.
            Phone.InvokeOnMainThread(() => ((AlertsViewModel)Phone.VisiblePage.BindingContext).AlertsTapCommand.Execute(alert));
            app.WaitFor(() => Phone.VisiblePage is EditAlertPage, "the edit page");
            Phone.InvokeOnMainThread(() =>
            {
                Ui.Find<CustomControls.CustomNumericUpDown>(Phone.VisiblePage).Value = lower;
                Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == Text("UpdateAlert")));
            });
            // The same alert object must get the new value, so the list updates its items in place
            // rather than replacing them.
            app.WaitFor(() => Phone.VisiblePage is AlertsPage && alert.Value == lower, "the alert's new value");
            // The server keeps the value as text in field 2 and writes it with a dot, hence the
            // invariant culture.
            Assert.Equal(lower, decimal.Parse(ServerAlert(alert)[2], System.Globalization.CultureInfo.InvariantCulture));

            Phone.QueueAnswer(Text("Delete"));
            Phone.InvokeOnMainThread(() => ((AlertsViewModel)Phone.VisiblePage.BindingContext).AlertsTapCommand.Execute(alert));
            // Deletion is confirmed by the alert leaving the app's alerts buffer, then checked on
            // the server.
            app.WaitFor(() => !VertexAppManager.Instance.DataBuffer.AlertsBuffers.Contains(alert), "the alert gone from the list");
            // ServerAlert returns null once no server row carries the alert's id.
            Assert.Null(ServerAlert(alert));
        }

        [Fact]
        public void AlertNotHitAfterLoggingInAgainIsHitWhenTheBidCrosses()
        {
            app.LogIn("demo", "demo");
            // Index 0 keeps the proposed price with the other condition; the new alert must not be
            // hit yet.
            var created = CreateAlert(0);
            Assert.False(created.AlertHit);
            // Logging out asks a question; the queued "Yes" lets it through.
            Phone.QueueAnswer(Text("Yes"));
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.LogoutCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page");
            app.LogIn("demo", "demo");
            Alert alert = null;
            // After logging in again the buffer holds new objects, so the alert is found again by
            // id; the lambda stores it in the outer variable.
            app.WaitFor(() => (alert = VertexAppManager.Instance.DataBuffer.AlertsBuffers.FirstOrDefault(a => a.AlertId == created.AlertId)) != null, "the alert listed after logging in again");
            Assert.False(alert.AlertHit);
            // The alert keeps its symbol id as a string, so it is parsed to find the server's
            // symbol.
            var symbol = app.Server.State.Data.Symbols.First(x => x.Id == int.Parse(alert.SymbolID));
            // Two steps past the alert's value, e.g. value 1.2000 and step 0.0001 give a bid of
            // 1.2002, enough to cross it.
            app.Server.State.SetBid(symbol.Id, alert.Value + 2 * symbol.Step);
            app.WaitFor(() => alert.AlertHit, "the alert hit");
            // The hit date text must begin with the localized "HitTime" label.
            Assert.StartsWith(Text("HitTime"), alert.HitDate);
            // Field 4 of the server record is the enabled flag, turned to "0" once the alert is
            // hit.
            Assert.Equal("0", ServerAlert(alert)[4]);
        }

        [Fact]
        public void AlertPriceOnTheWrongSideShowsTheErrorAndCannotBeSent()
        {
            app.LogIn("demo", "demo");
            OpenMenu("MenuAlerts");
            app.WaitFor(() => Phone.VisiblePage is AlertsPage, "the alerts page");
            // Server alert count before, so a sent alert would show up as a change.
            var count = app.Server.State.Alerts(Account()).Count;
            Phone.InvokeOnMainThread(() => ((AlertsViewModel)Phone.VisiblePage.BindingContext).CreateAlertCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is AlertPage, "the new-alert page");
            var error = Phone.InvokeOnMainThread(() =>
            {
                var page = (AlertPage)Phone.VisiblePage;
                var bid = page.AlertViewModel.Symbol.BidWithSpread;
                // A price one hundredth under the bid, written in the current culture as a user
                // would type it.
                Ui.Find<Entry>(page).Text = (bid - 0.01m).ToString(System.Globalization.CultureInfo.CurrentCulture);
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("CreateAlert")));
                // Read in the same main-thread call as the tap, so the error label must already be
                // visible when the tap returns; null when no such label shows.
                return Ui.Find<Label>(page, l => l.IsVisible && l.Text != null && l.Text.StartsWith(Text("PriceMustBeGreaterThan")))?.Text;
            });
            Assert.NotNull(error);
            Assert.True(Phone.InvokeOnMainThread(() => Phone.VisiblePage is AlertPage));
            // No alert reached the server.
            Assert.Equal(count, app.Server.State.Alerts(Account()).Count);
        }

        [Fact]
        public void PushedMailIsListedWithTheBadgeAndOpensWithItsBody()
        {
            app.LogIn("demo", "demo");
            OpenMenu("MenuMails");
            app.WaitFor(() => Phone.VisiblePage is MailPage, "the mail page");
            // A random six-character suffix tells this mail apart from mails earlier tests left in
            // the shared inbox.
            var subject = "Margin " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            // SendMail reports whether the server pushed the mail; the body is HTML with a head
            // element.
            Assert.True(app.Server.SendMail(1, "DEMO", subject, "<HEAD></HEAD><p>Check your margin.</p>"));
            app.WaitFor(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Any(m => (m as Mail)?.Subject == subject), "the pushed mail listed");
            // The menu's mail badge turns non-empty for the unread mail.
            app.WaitFor(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MailBadge != "", "the unread badge in the menu");

            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), m => (m as Mail)?.Subject == subject));
            // The opened page shows the body through an HtmlWebViewSource, whose Html must contain
            // the message text.
            app.WaitFor(() => Phone.VisiblePage is MailDetailsPage page && page.Mail.Subject == subject
                && (Ui.Find<WebView>(page).Source as HtmlWebViewSource)?.Html?.Contains("Check your margin.") == true, "the mail's body shown");
        }

        [Fact]
        public void DeleteFromTheOpenedMailAsksThenTakesItOffTheListAndTheServer()
        {
            app.LogIn("demo", "demo");
            OpenMenu("MenuMails");
            app.WaitFor(() => Phone.VisiblePage is MailPage, "the mail page");
            var subject = "Old " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True(app.Server.SendMail(1, "DEMO", subject, "<HEAD></HEAD><p>Delete me.</p>"));
            app.WaitFor(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Any(m => (m as Mail)?.Subject == subject), "the pushed mail listed");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), m => (m as Mail)?.Subject == subject));
            // A non-null source means the page has loaded the body.
            app.WaitFor(() => Phone.VisiblePage is MailDetailsPage page && Ui.Find<WebView>(page).Source != null, "the mail opened");
            var mail = Phone.InvokeOnMainThread(() => ((MailDetailsPage)Phone.VisiblePage).Mail);
            var client = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.ClientService.LoginClientID);
            // Evaluated afresh on each call; the server's mail rows start with the mail id
            // followed by the state's separator.
            Func<bool> onServer = () => app.Server.State.Mails(client).Any(row => row.StartsWith(mail.ID + TradingServer.State.Sep));
            Assert.True(onServer());

            // Cancelling the question keeps the mail.
            var delete = Text("Delete");
            // Dialog count taken before the tap, so the wait sees the new question and not an
            // older one.
            var asked = Phone.Dialogs.Count;
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == delete)));
            app.WaitFor(() => Phone.Dialogs.Count > asked, "the question");
            // The question carries the localized "Delete" as its title, and after it the mail
            // stays open and on the server.
            Assert.Equal(delete, Phone.Dialogs.Last().Title);
            Assert.True(Phone.InvokeOnMainThread(() => Phone.VisiblePage is MailDetailsPage) && onServer());

            Phone.QueueAnswer(Text("Yes"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == delete)));
            // All three must hold together: back on the mail list, and the mail gone from both the
            // buffer and the shown rows.
            app.WaitFor(() => Phone.VisiblePage is MailPage && !VertexAppManager.Instance.DataBuffer.MailsBuffers.Contains(mail)
                && !Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Contains(mail), "the mail gone from the list");
            Assert.False(onServer());
        }

        [Fact]
        public void NewMailToAUsernameReachesTheLoggedInRecipient()
        {
            app.LogIn("demo", "demo");
            OpenMenu("MenuMails");
            app.WaitFor(() => Phone.VisiblePage is MailPage, "the mail page");
            var subject = "Note " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            // While this scope is open, Printed gathers the app's printed lines; a toast appears
            // among them as "toast: " and its text.
            using (var printed = new Printed())
            {
                // Sent to the user who is logged in, so the mail comes back into this inbox.
                WriteMail("demo", subject, "Remind me at the close.");
                app.WaitFor(() => Phone.VisiblePage is MailPage && Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Any(m => (m as Mail)?.Subject == subject), "the sent mail in the inbox");
                Assert.True(printed.Has("toast: " + Text("EmailSent")));
            }
        }

        [Fact]
        public void MailWithoutSubjectIsNotSent()
        {
            app.LogIn("demo", "demo");
            OpenMenu("MenuMails");
            app.WaitFor(() => Phone.VisiblePage is MailPage, "the mail page");
            // Mail count before, to show that nothing is added.
            var count = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.MailsBuffers.Count);
            var toast = "toast: " + Text("EmptySubject");
            using (var printed = new Printed())
            {
                // An empty subject must stop the sending with a toast.
                WriteMail("demo", "", "No subject here.");
                app.WaitFor(() => printed.Has(toast), "the empty-subject toast");
            }
            // The new-mail page stays open and the inbox is unchanged.
            Assert.True(Phone.InvokeOnMainThread(() => Phone.VisiblePage is SendMailPage));
            Assert.Equal(count, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.MailsBuffers.Count));
        }

        [Fact]
        public void BrokerNewsListsAPushedHeadlineAndOpensItsBody()
        {
            app.LogIn("demo", "demo");
            OpenMenu("MenuNews");
            // Waits for the headlines to load first, so the pushed one is seen arriving into a
            // filled list.
            app.WaitFor(() => Phone.VisiblePage is NewsPage && Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Count > 0, "the news page with headlines");
            var title = "Rate decision " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            app.Server.AddNews(title, "The central bank kept its rate.");
            app.WaitFor(() => Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Any(n => (n as News)?.Title == title), "the pushed headline");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), n => (n as News)?.Title == title));
            // The details page shows the body as a label with exactly the pushed text.
            app.WaitFor(() => Phone.VisiblePage is NewsDetailsPage page && Ui.Find<Label>(page, l => l.Text == "The central bank kept its rate.") != null, "the news body");
        }

        [Fact]
        public void MarketNewsFeedAfterTheDisclaimerListsTheBrokersNews()
        {
            app.LogIn("demo", "demo");
            // Clearing the stored acceptance makes the market-news button show the disclaimer
            // again.
            Xamarin.Essentials.Preferences.Set("isDesclaimer", false);
            var title = "Gold rallies " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            app.Server.AddNews(title, "Gold rose two percent.");
            OpenMarketNews();
            // Accepting stores the preference as true and goes on to the list of feeds.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Syncfusion.XForms.Buttons.SfButton>(Phone.VisiblePage, b => b.Text == Text("Accept"))));
            app.WaitFor(() => Phone.VisiblePage is NewsOptionPage, "the feeds after the disclaimer");
            Assert.True(Xamarin.Essentials.Preferences.Get("isDesclaimer", false));
            // Opens the feed whose internal name is "dailyfx", which must list the broker's pushed
            // headline.
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), f => (f as NewsDetail)?.InternalName == "dailyfx"));
            app.WaitFor(() => Phone.VisiblePage is BloomNewsPage && Ui.Rows(Ui.Find<SfListView>(Phone.VisiblePage)).Any(n => (n as MarketNews)?.Title == title), "the feed's headlines");
            Phone.InvokeOnMainThread(() => Ui.TapRow(Ui.Find<SfListView>(Phone.VisiblePage), n => (n as MarketNews)?.Title == title));
            app.WaitFor(() => Phone.VisiblePage is NewsReadMorePage, "the article page");
        }

        [Fact]
        public void RejectingTheNewsDisclaimerClosesTheFeeds()
        {
            app.LogIn("demo", "demo");
            // Cleared so the disclaimer shows whatever earlier tests accepted.
            Xamarin.Essentials.Preferences.Set("isDesclaimer", false);
            OpenMarketNews();
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Syncfusion.XForms.Buttons.SfButton>(Phone.VisiblePage, b => b.Text == Text("Reject"))));
            app.WaitFor(() => Phone.VisiblePage is NewsPage, "back on the news page");
            // Rejecting leaves the acceptance unset and returns to the news page.
            Assert.False(Xamarin.Essentials.Preferences.Get("isDesclaimer", false));
        }

        /// <summary>
        /// From the mail page: taps the pen, picks "Clients" for the receivers, types the username,
        /// subject and message and taps Send.
        /// </summary>
        private void WriteMail(string to, string subject, string message)
        {
            Phone.InvokeOnMainThread(() => ((MailViewModel)Phone.VisiblePage.BindingContext).OpenNewMailCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is SendMailPage, "the new-mail page");
            // Queued first so the receivers-type sheet that the Clients button opens is answered
            // with "Clients".
            Phone.QueueAnswer(Text("Clients"));
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == Text("Clients"))));
            // Waits until any dialog has been shown, meaning the sheet has opened and been
            // answered.
            app.WaitFor(() => Phone.Dialogs.Count > 0, "the receivers-type sheet");
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                // The entries are told apart by their localized placeholders.
                Ui.Find<Entry>(page, e => e.Placeholder == Text("ReceiverUsername")).Text = to;
                Ui.Find<Entry>(page, e => e.Placeholder == Text("MsgSub")).Text = subject;
                Ui.Find<Editor>(page).Text = message;
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("SendMail")));
            });
        }

        /// <summary>
        /// Opens the broker news from the menu, then its market-news button; waits for the disclaimer.
        /// </summary>
        private void OpenMarketNews()
        {
            OpenMenu("MenuNews");
            app.WaitFor(() => Phone.VisiblePage is NewsPage, "the news page");
            // Activates the page's first toolbar item, as a tap on it would.
            Phone.InvokeOnMainThread(() => ((IMenuItemController)Phone.VisiblePage.ToolbarItems.First()).Activate());
            app.WaitFor(() => Phone.VisiblePage is DesclaimerPopup, "the news disclaimer");
        }

        /// <summary>
        /// Opens the alerts from the menu, taps "+", keeps the first symbol and the price the page
        /// proposes, picks the condition by its index (0 bid greater, 1 bid less) and taps Create;
        /// returns the alert once it is listed and the page is gone.
        /// </summary>
        private Alert CreateAlert(int conditionIndex)
        {
            OpenMenu("MenuAlerts");
            app.WaitFor(() => Phone.VisiblePage is AlertsPage, "the alerts page");
            // Ids of the alerts listed before, so the new one is the one whose id is not among
            // them.
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AlertsBuffers.Select(a => a.AlertId).ToList());
            Phone.InvokeOnMainThread(() => ((AlertsViewModel)Phone.VisiblePage.BindingContext).CreateAlertCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is AlertPage, "the new-alert page");
            Phone.InvokeOnMainThread(() =>
            {
                var page = (AlertPage)Phone.VisiblePage;
                // The condition picker is the one bound to the view model's Collection, which
                // tells it apart from the page's other pickers.
                Ui.Find<Picker>(page, p => p.ItemsSource == page.AlertViewModel.Collection).SelectedIndex = conditionIndex;
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("CreateAlert")));
            });
            Alert alert = null;
            // The lambda stores the new alert in the outer variable once it is listed and the page
            // has closed.
            app.WaitFor(() => Phone.VisiblePage is AlertsPage
                && (alert = VertexAppManager.Instance.DataBuffer.AlertsBuffers.FirstOrDefault(a => !before.Contains(a.AlertId))) != null, "the new alert listed");
            return alert;
        }

        /// <summary>
        /// The server's record of the alert after its id: symbol, condition, value, type, enabled,
        /// hit time, hit price; null when it has none.
        /// </summary>
        private string[] ServerAlert(Alert alert)
        {
            // Splits each of the account's rows on the separator and matches field 0 against the
            // alert id; Skip(1) drops the id, so index 0 is the symbol, and with no matching row
            // the null-conditional returns null.
            return app.Server.State.Alerts(Account()).Select(row => row.Split(new[] { "R,@" }, StringSplitOptions.None))
                .FirstOrDefault(f => f[0] == alert.AlertId.ToString())?.Skip(1).ToArray();
        }

        private static long Account()
        {
            // The selected account is read on the main thread like other app state.
            return Phone.InvokeOnMainThread(() => VertexAppManager.Instance.SelectedAccount);
        }
    }
}
