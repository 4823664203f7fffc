using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Trade history, the account statement and its PDF, analytics, the journal.
    /// </summary>
    [Collection("App")]
    public class HistoryTests
    {
        /// <summary>
        /// One fixture, and so one app and server, for every test of the collection; state left by
        /// one test carries into the next, hence the LogIn at each start.
        /// </summary>
        private readonly AppFixture app;

        public HistoryTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void HistoryTabShowsTheRangesRowsWithTotals()
        {
            var view = OpenHistory();
            // Segment 3 is the range the wait below treats as the whole history, which is where
            // the opening deposit shows.
            Phone.InvokeOnMainThread(() => Ui.Find<SfSegmentedControl>(view).SelectSegment(3));
            app.WaitFor(() => Rows(view).Any(h => h.Type == "DP") && !view.HistoryPageViewModel.IsDisplayListEmpty, "the whole history with the opening deposit");
            // The Deposit text must be the sum of the shown DP rows in "#,##0.00"; for example
            // rows of 1000 and 250.5 give "1,250.50".
            var deposits = Phone.InvokeOnMainThread(() => Rows(view).Where(h => h.Type == "DP").Sum(h => h.DpWdAj));
            Assert.Equal(deposits.ToString("#,##0.00"), Phone.InvokeOnMainThread(() => view.HistoryPageViewModel.Deposit));

            Phone.InvokeOnMainThread(() =>
            {
                Ui.Find<SfSegmentedControl>(view).SelectSegment(4);
                // A start three days back and an end time of 23:59:59 make the custom range take
                // in today's rows as well.
                view.StartDatePicker.Date = DateTime.Today.AddDays(-3);
                view.EndTimePicker.Time = new TimeSpan(23, 59, 59);
                Ui.Tap(Ui.Find<Button>(view, b => b.Command == view.HistoryPageViewModel.ReportCommand));
            });
            // The pickers being disabled again, with rows present and a DP row among them, is
            // taken as the report having run.
            app.WaitFor(() => !view.HistoryPageViewModel.IsDateTimePickerEnabled && !view.HistoryPageViewModel.IsDisplayListEmpty && Rows(view).Any(h => h.Type == "DP"), "the custom range's rows");
        }

        [Fact]
        public void KindFilterAndSearchNarrowTheRowsAndTheirTotals()
        {
            // Makes sure a closed EURUSD trade ("L") exists before the history is read.
            Trade("EURUSD");
            var view = OpenHistory();
            Phone.InvokeOnMainThread(() => Ui.Find<SfSegmentedControl>(view).SelectSegment(3));
            app.WaitFor(() => Rows(view).Any(h => h.Type == "L" && h.SymbolName == "EURUSD"), "the closed EURUSD trade in the whole history");
            // The queued text answers the action sheet that the visible image button opens,
            // choosing the market orders filter.
            Phone.QueueAnswer(Text("MarketOrders"));
            Phone.InvokeOnMainThread(() => ((IButtonController)Ui.Find<ImageButton>(view, b => b.IsVisible)).SendClicked());
            app.WaitFor(() => Rows(view).Count > 0 && Rows(view).All(h => h.GeneralType == AccountHistory.Types.Position), "only the trades");
            // The search text is lower case while the rows read "EURUSD", so the wait also checks
            // that the search ignores case.
            Phone.InvokeOnMainThread(() => Ui.Find<SearchBar>(view).Text = "eurusd");
            app.WaitFor(() => Rows(view).Count > 0 && Rows(view).All(h => h.SymbolName == "EURUSD"), "only the EURUSD trades");
            var profit = Phone.InvokeOnMainThread(() => Rows(view).Sum(h => h.ProfitLoss));
            Assert.Equal(profit.ToString("#,##0.00"), Phone.InvokeOnMainThread(() => view.HistoryPageViewModel.TotalProfit));
        }

        [Fact]
        public void StatementIsSavedAsAPdfOfItsRows()
        {
            Xamarin.Essentials.Preferences.Set("CompaniesLogoUrl", $"http://127.0.0.1:{app.Server.HttpPort}/CompaniesLogo");
            Trade("XAUUSD");
            var cancelled = CancelledLimit("EURUSD");
            var page = OpenStatement();
            Assert.Contains("Export data as", Phone.InvokeOnMainThread(() => Texts(page)));
            var pdf = System.IO.Path.Combine(Phone.DataDirectory, "Statement_Report.pdf");
            using (var printed = new Printed())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    // A start two days back keeps the trade just closed and the opening deposit
                    // inside the report's range.
                    Ui.Find<DatePicker>(page).Date = DateTime.Today.AddDays(-2);
                    Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("Report")));
                });
                // The phone prints the opened file with its type and mode; the path must be the
                // one checked below.
                app.WaitFor(() => printed.Has("open application/pdf (AskUser): " + pdf), "the saved statement opened");
            }
            var rows = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.StatementTransBuffer.ToList());
            Assert.Contains(rows, h => h.Type == "DP");
            Assert.Contains(rows, h => h.Type == "L" && h.SymbolName == "XAUUSD");
            // Cancelled orders are left out unless the user asks for them.
            Assert.DoesNotContain(rows, h => h.Ticket == cancelled);
            // Import mode is enough to count pages; two or more pages are taken as both sections
            // having been written.
            using (var document = PdfSharpCore.Pdf.IO.PdfReader.Open(pdf, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                Assert.True(document.PageCount >= 2, "the open positions and the closed transactions pages");
            }
        }

        [Fact]
        public void StatementRefusesARangeEndingBeforeItStarts()
        {
            var page = OpenStatement();
            using (var printed = new Printed())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    Ui.Find<DatePicker>(page).Date = DateTime.Today;
                    // The first DatePicker found is the start; the other one becomes the end and
                    // is set a day before the start.
                    Ui.Find<DatePicker>(page, d => d != Ui.Find<DatePicker>(page)).Date = DateTime.Today.AddDays(-1);
                    Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("Report")));
                });
                app.WaitFor(() => printed.Has("toast: Invalid Date"), "the invalid date toast");
            }
            // A refused range leaves the user on the statement page.
            Assert.IsType<Views.StatementPage>(Phone.InvokeOnMainThread(() => Phone.VisiblePage));
        }

        [Fact]
        public void AnalyticsSumsProfitBySymbol()
        {
            Trade("EURUSD");
            app.LogIn();
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.NavigateCommand.Execute(5));
            app.WaitFor(() => Phone.VisiblePage is Views.VertexAnalytics, "the analytics page");
            var page = Phone.InvokeOnMainThread(() => (Views.VertexAnalytics)Phone.VisiblePage);
            // The page opens on the last week; its figures are in before another period is asked for, and
            // the figures of all history are the next ones rebuilt.
            app.WaitFor(() => page.ViewModel.BarChartSeries.Any(p => p.Name == "EURUSD"), "the EURUSD figure of the last week");
            var rebuilt = false;
            Phone.InvokeOnMainThread(() =>
            {
                // The handler is attached before the picker changes, so only a rebuild after the
                // change sets the flag; rebuilt is written and read on the main thread.
                page.ViewModel.OnDataupdate += (sender, e) => rebuilt = true;
                var picker = Ui.Find<Picker>(page);
                // Picks the period whose ID is "-1", which the wait below calls all history.
                picker.SelectedIndex = picker.ItemsSource.Cast<ViewModels.KeyPair>().ToList().FindIndex(f => f.ID == "-1");
            });
            app.WaitFor(() => rebuilt && page.ViewModel.BarChartSeries.Any(p => p.Name == "EURUSD"), "the EURUSD figure of all history");
            // The expected figure is the sum of EURUSD's ProfitLoss in the analytics buffer, as a
            // double, so that a KeyPair built from it gives the same Description text as the
            // label.
            var expected = Phone.InvokeOnMainThread(() => (double)VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Where(h => h.SymbolName == "EURUSD").Sum(h => h.ProfitLoss));
            Assert.Contains(Phone.InvokeOnMainThread(() => Ui.Find<StackLayout>(page, s => BindableLayout.GetItemsSource(s) != null).Children.OfType<Label>().Select(l => l.Text).ToList()),
                text => text == new ViewModels.KeyPair { Name = "EURUSD", Value = expected }.Description);
        }

        [Fact]
        public void JournalShowsTodaysLinesAndStepsBackADay()
        {
            app.LogIn();
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.NavigateCommand.Execute(6));
            app.WaitFor(() => Phone.VisiblePage is Views.JournalPage, "the journal");
            var page = Phone.InvokeOnMainThread(() => (Views.JournalPage)Phone.VisiblePage);
            var model = Phone.InvokeOnMainThread(() => (ViewsModels.JournalViewModel)page.BindingContext);
            // Waits until the list shows every line the model holds, and at least one, so the
            // check below sees the whole day.
            app.WaitFor(() => Ui.Rows(Ui.Find<SfListView>(page)).Count > 0 && Ui.Rows(Ui.Find<SfListView>(page)).Count == model.JournalList.Count, "today's journal lines");
            Assert.Contains(Phone.InvokeOnMainThread(() => Ui.Rows(Ui.Find<SfListView>(page)).Cast<SqliteDB.Journal>().ToList()), j => j.Information.Contains("is Connected Under GarmeNix Demo"));
            Phone.InvokeOnMainThread(() => ((IButtonController)Ui.Find<ImageButton>(page, b => b.Command == model.LeftButtonCommand)).SendClicked());
            // Stepping back one day must move the date picker, leave no lines and enable the
            // forward button.
            app.WaitFor(() => Ui.Find<DatePicker>(page).Date == DateTime.Today.AddDays(-1) && model.IsListEmpty && model.IsRightButtonEnabled, "yesterday, with no lines");
        }

        /// <summary>
        /// Opens and closes a small position of the symbol on the demo account, as another terminal of the
        /// same account would, so that history holds a closed trade.
        /// </summary>
        private void Trade(string symbolName)
        {
            var state = app.Server.State;
            var symbol = state.Data.Symbols.First(s => s.Name == symbolName).Id;
            var pushes = new List<TradingServer.Push>();
            // Acts on account 5001 through the server state; NewOrder returns texts whose first is
            // the ticket, a positive number when the order filled.
            var ticket = state.NewOrder(5001, symbol, 1, 0.1m, "", pushes)[0];
            Assert.True(long.Parse(ticket) > 0, "the order filled: " + ticket);
            state.Close(5001, ticket, "0.1", pushes);
            // The pushes gathered by the order and the close are published only now, in order, so
            // the app sees both.
            pushes.ForEach(app.Server.Publish);
        }

        /// <summary>
        /// Places a buy limit well under the symbol's price on the demo account and cancels it, as
        /// another terminal of the same account would; returns its ticket.
        /// </summary>
        private long CancelledLimit(string symbolName)
        {
            var state = app.Server.State;
            var symbol = state.Data.Symbols.First(s => s.Name == symbolName);
            var pushes = new List<TradingServer.Push>();
            // Half the bid keeps the buy limit from filling before it is deleted.
            var ticket = state.NewLimit(5001, symbol.Id, 1, 0.1m, symbol.Bid / 2, "", "", "", pushes)[0];
            Assert.True(long.Parse(ticket) > 0, "the limit was placed: " + ticket);
            state.DeleteOrders(5001, ticket, "LO", pushes);
            pushes.ForEach(app.Server.Publish);
            // The ticket is returned as a number so it compares with the statement rows' Ticket.
            return long.Parse(ticket);
        }

        /// <summary>
        /// Logs in and taps the menu's statement entry; returns the statement page.
        /// </summary>
        private Views.StatementPage OpenStatement()
        {
            app.LogIn();
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.NavigateCommand.Execute(15));
            app.WaitFor(() => Phone.VisiblePage is Views.StatementPage, "the statement page");
            return Phone.InvokeOnMainThread(() => (Views.StatementPage)Phone.VisiblePage);
        }

        /// <summary>
        /// Logs in and taps the History tab; returns its view once loaded.
        /// </summary>
        private HistoryView OpenHistory()
        {
            app.LogIn();
            // The menu preloads the tab after the login; a tap before that ends would load it twice.
            app.WaitFor(() => Ui.Find<HistoryView>(VertexAppManager.Instance.MainPage.Children[3]) != null, "the preloaded history tab");
            // Child 3 is the tab the wait above found the HistoryView in; switching only after the
            // preload avoids a second load.
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[3]);
            // The view's model must be the one the manager holds and have rows, so the returned
            // view shows the current load and not an earlier one.
            app.WaitFor(() => Ui.Find<HistoryView>(Phone.VisiblePage)?.HistoryPageViewModel is ViewsModels.HistoryPageViewModel model
                && model == VertexAppManager.Instance.HistoryPageViewModel && !model.IsDisplayListEmpty, "the history view with the day's rows");
            return Phone.InvokeOnMainThread(() => Ui.Find<HistoryView>(Phone.VisiblePage));
        }

        /// <summary>
        /// The history rows the list shows.
        /// </summary>
        private static List<AccountHistory> Rows(HistoryView view)
        {
            // Only AccountHistory items are kept; any other row the list holds is dropped.
            return Ui.Rows(Ui.Find<SfListView>(view)).OfType<AccountHistory>().ToList();
        }
    }
}
