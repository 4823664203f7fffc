/*
 * UI tests for the Trades and NetTrade tabs. They drive the logged-in app through the shared App
 * fixture and check the results both in the app's data buffers and in the test server's state.
 * Helpers open positions and place limit orders through ClientSession's own order methods, found
 * by reflection, and then wait until the new item reaches the buffers. Later helpers tap list
 * rows, check boxes and fill pages; every UI access goes through Phone.InvokeOnMainThread. Each
 * test logs in first, then waits on conditions with app.WaitFor rather than sleeping, and
 * positions are identified by ids larger than the largest id seen before the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GarmeNix.Responses;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// The Trades tab (positions, pending orders, summary), closing, hedging, doubling, SL/TP,
    /// modifying and cancelling orders, net positions.
    /// </summary>
    [Collection("App")]
    public class PositionsTests : IDisposable
    {
        /// <summary>
        /// Shared by every test in the App collection, so state such as check marks and open pages
        /// can carry over from one test to the next.
        /// </summary>
        private readonly AppFixture app;
        /// <summary>
        /// Collects what the app prints while this test runs; tests look in it for toast lines, and
        /// it is released in Dispose.
        /// </summary>
        private readonly Printed printed = new Printed();

        public PositionsTests(AppFixture app)
        {
            this.app = app;
        }

        public void Dispose()
        {
            printed.Dispose();
        }

        /// <summary>
        /// Shortcut to the app's data buffers (positions, pending orders, symbols, account summary)
        /// that the assertions read.
        /// </summary>
        private static Buffers Buffer => VertexAppManager.Instance.DataBuffer;

        /// <summary>
        /// Opens a market position on the symbol as the trade ticket sends it (ClientService's order
        /// request) and waits until the app holds it; returns it.
        /// </summary>
        private OpenPosition Open(string symbolName, int buySell, decimal lots)
        {
            // The largest position id before the order; an empty buffer gives 0, so any positive
            // id then counts as new.
            var last = Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.Select(p => p.Id).DefaultIfEmpty(0).Max());
            Phone.InvokeOnMainThread(() =>
            {
                var symbol = Buffer.SymbolsBuffer.Values.First(s => s.Name == symbolName);
                var summary = Buffer.AccountSummary;
                // Picks the buy or sell method by buySell (1 buys, anything else sells); the flags
                // let reflection find it whether or not it is public.
                var method = typeof(ClientSession).GetMethod(buySell == 1 ? "NewBuyOrder" : "newSellOrder", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // A buy is priced at the symbol's ask with spread and a sell at its bid with
                // spread; the remaining arguments are passed as the ticket leaves them.
                method.Invoke(VertexAppManager.Instance.ClientService, new object[] { symbol.Id, buySell, lots, buySell == 1 ? symbol.AskWithSpread : symbol.BidWithSpread,
                    summary.FreeMargin, Buffer.LastTickTime, symbol.LastQuoteTime, "", "", "", 0L, -1L, "", "" });
            });
            // Matching on an id above last and on the symbol name picks out the position this call
            // created rather than an older one on the same symbol.
            app.WaitFor(() => Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolName == symbolName), "the new position on " + symbolName);
            return Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.First(p => p.Id > last && p.SymbolName == symbolName));
        }

        /// <summary>
        /// Shows the Trades tab and returns its view once loaded.
        /// </summary>
        private TradeView ShowTrades(int segment = 0)
        {
            // Switches the main tabbed page to the Trades tab; the view inside it loads later,
            // hence the wait below.
            Phone.InvokeOnMainThread(() =>
            {
                var main = VertexAppManager.Instance.MainPage;
                main.CurrentPage = main.Children.OfType<TradesLazyViewPage>().First();
            });
            app.WaitFor(() => Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the Trades tab");
            // Chooses the segment: 0 shows tradeList with open positions, and 1 shows orderList
            // with pending orders, as the tests use them.
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.TradeViewModel.selectedIndex = segment);
            // The view is fetched again on the main thread so the caller gets the loaded instance.
            return Phone.InvokeOnMainThread(() => Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage));
        }

        /// <summary>
        /// Taps the details part of the row whose item matches (the first view whose tap gesture runs
        /// a command), answering the action sheet that opens with the text of the key followed by suffix (and
        /// the confirmation that follows, if any, with the text of confirmKey).
        /// </summary>
        private void TapRowAction(SfListView list, Func<object, bool> match, string key, string confirmKey = null, string suffix = "")
        {
            // Waits until the list actually holds a matching row, because the row is looked up
            // directly in the list's visual container below.
            app.WaitFor(() => Ui.Rows(list).Any(match), "the row");
            // Answers are queued before the tap, because the tap opens the action sheet right away
            // and it must find its answer ready; the confirmation answer is queued second since it
            // opens second.
            Phone.QueueAnswer(Text(key) + suffix);
            if (confirmKey != null)
            {
                Phone.QueueAnswer(Text(confirmKey));
            }
            Phone.InvokeOnMainThread(() =>
            {
                var row = SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().First(item => match(item.BindingContext));
                // The first view in the row whose tap gesture has a command is the details area;
                // tapping it opens the row's action sheet.
                Ui.Tap(Ui.Find<View>(row, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command != null)));
            });
        }

        /// <summary>
        /// Taps the row's check box.
        /// </summary>
        private static void Check(SfListView list, Func<object, bool> match)
        {
            Phone.InvokeOnMainThread(() =>
            {
                // Runs the check box's command directly rather than tapping it;
                // SelectAllUncheckOneAndCancelSelected shows that the command toggles a checked
                // row off again.
                var row = SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().First(item => match(item.BindingContext));
                var box = Ui.Find<ImageButton>(row);
                box.Command.Execute(box.CommandParameter);
            });
        }

        /// <summary>
        /// The Trades tab's list of that name (tradeList, orderList).
        /// </summary>
        private static SfListView List(TradeView view, string name)
        {
            // The lists are fields of TradeView, so they are read by name through reflection; a
            // wrong name makes GetField return null and the call throw.
            return (SfListView)typeof(TradeView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(view);
        }

        [Fact]
        public void TradesTabShowsTheNewPositionWithItsProfitAndTheSummary()
        {
            app.LogIn();
            // A 0.1-lot EURUSD buy, found by its id in the row check below.
            var position = Open("EURUSD", 1, 0.1m);
            var view = ShowTrades();
            var list = List(view, "tradeList");
            app.WaitFor(() => Ui.Rows(list).OfType<OpenPosition>().Any(p => p.Id == position.Id), "the position's row");
            var price = Phone.InvokeOnMainThread(() => position.FormattedOpenAndCurrent);
            // Comparing against the price text taken just after the row appeared proves the row
            // updates on ticks, not merely that it showed once.
            app.WaitFor(() => position.FormattedOpenAndCurrent != price, "the row's current price moving with the ticks");
            // An open position must tie up margin in the account summary.
            Assert.True(Phone.InvokeOnMainThread(() => Buffer.AccountSummary.ReqMargin) > 0);
            // Expanded, the summary box follows the prices: a rise of 0.02 on the bought 0.1 lot shows a profit.
            var box = Phone.InvokeOnMainThread(() => Ui.Find<CustomControls.InformationBox>(view));
            // The box is expanded first so its equity text is on screen for Ui.Texts to find.
            Phone.InvokeOnMainThread(() => Ui.Tap(box.MainExpander.Header));
            // Raises the test server's bid for the symbol by 0.02 above the app's current bid,
            // putting the buy in profit.
            app.Server.State.SetBid((int)position.SymbolId, Phone.InvokeOnMainThread(() => position.PosSymbol.Bid) + 0.02m);
            app.WaitFor(() => Buffer.AccountSummary.FloatingPL > 100 && Ui.Texts(box).Contains(Buffer.AccountSummary.FormattedEquity), "the summary box following the price");
        }

        [Fact]
        public void ClosingPartlyThenFullyLandsInTheBalance()
        {
            app.LogIn();
            // 0.2 lots so that two 0.1 closes can be made, one partial and one full.
            var position = Open("EURUSD", 1, 0.2m);
            var list = List(ShowTrades(), "tradeList");
            var balance = Phone.InvokeOnMainThread(() => Buffer.AccountSummary.Balance);
            // The server's booked profit is taken before the close, so the difference afterwards
            // is exactly what this close booked.
            var booked = BookedProfit();
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            // Closes 0.1 of the 0.2 lots, which leaves 0.1 open (checked next).
            CloseOnPage(0.1);
            app.WaitFor(() => position.Amount == 0.1m, "the position's amount halved");
            // The close may land at the open price, so the balance must move by what the server booked.
            var profit = BookedProfit() - booked;
            // Waits for an exact match: the balance before plus the booked difference, e.g. 10000
            // + 1.5 = 10001.5 if the server booked 1.5.
            app.WaitFor(() => Buffer.AccountSummary.Balance == balance + profit, "the balance moved by the booked profit " + profit);
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            // Closing the remaining 0.1 removes the position from the buffer entirely.
            CloseOnPage(0.1);
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == position.Id), "the position closed");
        }

        /// <summary>
        /// The net profit the server has booked for the app's account (its summary's fifth field).
        /// </summary>
        private decimal BookedProfit()
        {
            // The account id is read from the app so the server looks up the same account's
            // summary.
            var accountId = Phone.InvokeOnMainThread(() => Buffer.CurrentAccount.AccountId);
            // The summary is a list of text fields, and the fifth is parsed with the invariant
            // culture so a dot decimal separator parses the same on any machine.
            return decimal.Parse(app.Server.State.Summary(0, accountId)[4], System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void CloseOnPage(double amount)
        {
            Phone.InvokeOnMainThread(() =>
            {
                // The close page is whatever page is visible after the row's close action.
                var page = Phone.VisiblePage;
                // Sets the first numeric box on the page, the amount to close.
                Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(page).Value = amount;
                var button = Ui.Find<Syncfusion.XForms.Buttons.SfButton>(page);
                // Runs the first button's command directly instead of tapping it.
                button.Command.Execute(button.CommandParameter);
            });
        }

        [Fact]
        public void DeliveryBuysMenuOffersClosePositionInTheAppsLanguage()
        {
            // A broker that hides Close All gives a delivery buy its own menu.
            app.LogIn("demo", "demo", "GarmeNix Gold");
            var position = Open("XAUUSD", 1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            // Searches the most recent action sheet the phone recorded and requires its buttons to
            // include the close text in the app's language.
            Assert.Contains(Text("ClosePosition"), Phone.Dialogs.Last(d => d.Kind == "action sheet").Buttons);
        }

        [Fact]
        public void ClosingAnAmountOffTheLotStepIsRefused()
        {
            app.LogIn();
            var position = Open("EURUSD", -1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            // 0.015 does not fit the lot step, so the app refuses it with a toast instead of
            // sending a close.
            CloseOnPage(0.015);
            app.WaitFor(() => printed.Has("toast: " + Text("InvalidAmount")), "the invalid-amount toast");
            // After the refusal, the position keeps its full 0.1 lots.
            Assert.Equal(0.1m, Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.First(p => p.Id == position.Id).Amount));
            // Pops the close page so later tests in the shared App collection do not start on it.
            Phone.InvokeAsync(() => VertexAppManager.Instance.Navigation.PopAsync()).Wait();
        }

        [Fact]
        public void CloseSelectedClosesTheCheckedPositions()
        {
            app.LogIn();
            var first = Open("EURUSD", 1, 0.1m);
            var second = Open("EURUSD", -1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            app.WaitFor(() => Ui.Rows(list).OfType<OpenPosition>().Count(p => p.Id == first.Id || p.Id == second.Id) == 2, "both rows");
            // Check toggles, so every position is unchecked first; otherwise a position left
            // checked by an earlier test would be closed too, or one of these two would be
            // unchecked by the taps.
            Phone.InvokeOnMainThread(() => { foreach (var p in Buffer.PositionsBuffer) p.isChecked = false; });
            Check(list, row => (row as OpenPosition)?.Id == first.Id);
            Check(list, row => (row as OpenPosition)?.Id == second.Id);
            // Finds the button bound to the view model's CloseSelectedCommand and taps it, closing
            // only the checked rows.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage), b => b.Command == VertexAppManager.Instance.TradeViewModel.CloseSelectedCommand)));
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == first.Id || p.Id == second.Id), "both positions closed");
        }

        [Fact]
        public void CloseAllProfitableThenAllLosing()
        {
            app.LogIn();
            var buy = Open("EURUSD", 1, 0.1m);
            var sell = Open("EURUSD", -1, 0.1m);
            // Raising the bid by 0.02 before opening the tab makes the buy profitable and the sell
            // losing, which the wait below confirms.
            app.Server.State.SetBid((int)buy.SymbolId, Phone.InvokeOnMainThread(() => buy.PosSymbol.Bid) + 0.02m);
            var list = List(ShowTrades(), "tradeList");
            app.WaitFor(() => buy.ProfitLoss > 0 && sell.ProfitLoss < 0, "the buy winning and the sell losing");
            // Balance taken before the close, so a rise proves the buy's profit was booked.
            var balance = Phone.InvokeOnMainThread(() => Buffer.AccountSummary.Balance);
            // Opened from the losing sell's row, yet it must close only the profitable buy, which
            // shows the action works across rows rather than on the tapped one.
            TapRowAction(list, row => (row as OpenPosition)?.Id == sell.Id, "CloseAllProfitablePositions");
            app.WaitFor(() => !Ui.Rows(list).OfType<OpenPosition>().Any(p => p.Id == buy.Id) && Buffer.AccountSummary.Balance > balance, "the buy closed with its profit");
            // Server side, the buy is gone and the sell is still held; the list must also still
            // show the sell.
            Assert.Equal(new[] { false, true }, ServerHolds(buy, sell));
            Assert.Contains(sell, Phone.InvokeOnMainThread(() => Ui.Rows(list)));
            balance = Phone.InvokeOnMainThread(() => Buffer.AccountSummary.Balance);
            // The reverse action, again from the sell's row, now closes the sell with its loss and
            // lowers the balance.
            TapRowAction(list, row => (row as OpenPosition)?.Id == sell.Id, "CloseAllUnprofitablePositions");
            app.WaitFor(() => !Ui.Rows(list).OfType<OpenPosition>().Any(p => p.Id == sell.Id) && Buffer.AccountSummary.Balance < balance, "the sell closed with its loss");
            Assert.Equal(new[] { false, false }, ServerHolds(buy, sell));
        }

        /// <summary>
        /// Whether the stand-in server still holds each position open.
        /// </summary>
        private bool[] ServerHolds(params OpenPosition[] positions)
        {
            // Open-position rows from the test server for the account number 5001, each a single
            // string of fields.
            var held = app.Server.State.OpenPositions(5001);
            // Splits each row on the state's separator and compares its third field with the
            // position id, giving one flag per position in argument order.
            return positions.Select(p => held.Any(row => row.Split(new[] { TradingServer.State.Sep }, StringSplitOptions.None)[2] == p.Id.ToString())).ToArray();
        }

        [Fact]
        public void DoubleOpensTheSameAgainAndInverseTurnsItOver()
        {
            app.LogIn();
            var position = Open("EURUSD", 1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            var last = position.Id;
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "DoublePosition");
            // Doubling adds a second position with the same symbol, side (buy) and amount, and an
            // id above the original's.
            app.WaitFor(() => Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolId == position.SymbolId && p.BuySell == 1 && p.Amount == 0.1m), "the doubled position");
            // last moves up to the doubled position's id so that the inverse's new position can be
            // told apart from it.
            last = Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.Max(p => p.Id));
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "InversePosition");
            // Inversing closes the original and opens a sell of the same 0.1 lots.
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == position.Id)
                && Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolId == position.SymbolId && p.BuySell == -1 && p.Amount == 0.1m), "the inverse position");
        }
    
        /// <summary>
        /// A price on the symbol's tick grid, steps ticks away from the price (rounded towards it).
        /// </summary>
        private static decimal OnGrid(MWSymbol symbol, decimal price, int steps)
        {
            // One grid step is the pip value times TickPip, with TickPip below 1 treated as 1;
            // e.g. a pip value of 0.0001 and TickPip 0 give a step of 0.0001.
            var tick = symbol.PipValue * Math.Max(1, symbol.TickPip);
            // Rounds outward in the direction of steps, ceiling for zero or more and floor for
            // fewer, then adds the steps: with a step of 0.0001, a price of 1.10005 and steps -50
            // give floor 1.1000 minus 0.0050, which is 1.0950.
            return (steps >= 0 ? Math.Ceiling(price / tick) : Math.Floor(price / tick)) * tick + steps * tick;
        }

        /// <summary>
        /// Places a buy limit below the market as the entry ticket sends it; returns the order once the
        /// app holds it.
        /// </summary>
        private PendingOrder PlaceBuyLimit(string symbolName, decimal lots)
        {
            // Largest pending-order id beforehand, 0 when there are none, so the new order is the
            // one above it.
            var last = Phone.InvokeOnMainThread(() => Buffer.PendingOrdersBuffer.Select(o => o.Id).DefaultIfEmpty(0).Max());
            Phone.InvokeOnMainThread(() =>
            {
                var symbol = Buffer.SymbolsBuffer.Values.First(x => x.Name == symbolName);
                // Starts at the bid with spread less the limit offset, then moves 50 grid steps
                // lower, so the limit sits below the market by more than the offset.
                var price = OnGrid(symbol, symbol.BidWithSpread - symbol.LimitOffsetValue, -50);
                // Unlike the market order, this method takes lots and price as strings, produced
                // here with ToString.
                typeof(ClientSession).GetMethod("newLimitOrder", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(VertexAppManager.Instance.ClientService,
                    new object[] { symbol.Id, 1, lots.ToString(), price.ToString(), "", "", Buffer.LastTickTime, symbol.LastQuoteTime, "", "" });
            });
            // The new order is recognised by an id above last and the "LO" trans type.
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.Id > last && o.TransType == "LO"), "the new limit order");
            return Phone.InvokeOnMainThread(() => Buffer.PendingOrdersBuffer.First(o => o.Id > last && o.TransType == "LO"));
        }

        [Fact]
        public void CloseByHedgeClosesTheOppositePairAndCloseAllByHedgeEveryPair()
        {
            app.LogIn();
            var buy = Open("EURUSD", 1, 0.1m);
            var sell = Open("EURUSD", -1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == buy.Id, "CloseByHedge");
            app.WaitFor(() => Phone.VisiblePage is CloseByHedgePage, "the close-by-hedge page");
            // The page's binding context is kept so the test can read its view model after the
            // page has closed.
            var model = Phone.InvokeOnMainThread(() => Phone.VisiblePage.BindingContext);
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                var picker = Ui.Find<Picker>(page);
                // Selects the sell in the page's picker by its index among the picker's items.
                picker.SelectedIndex = picker.ItemsSource.Cast<object>().ToList().FindIndex(x => (x as OpenPosition)?.Id == sell.Id);
                // The close button is a non-public field of the page, read by reflection and then
                // tapped.
                Ui.Tap((Button)typeof(CloseByHedgePage).GetField("CloseBtn", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page));
            });
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == buy.Id || p.Id == sell.Id), "both positions closed by hedge");
            // The page is gone, and its view model no longer follows the symbol's prices.
            var eurusd = Phone.InvokeOnMainThread(() => Buffer.SymbolsBuffer.Values.First(s => s.Name == "EURUSD"));
            // Moves EURUSD's bid to 1.25 on the test server after the hedge page has gone.
            app.Server.State.SetBid((int)eurusd.Id, 1.25m);
            app.WaitFor(() => Math.Abs(eurusd.BidWithSpread - 1.25m) < 0.01m, "EURUSD at its new price");
            // The symbol's bid text must now differ from the old view model's BidPrice, which
            // shows the model stopped updating from the symbol.
            Assert.NotEqual(Phone.InvokeOnMainThread(() => eurusd.FormattedBidWithSpread), Phone.InvokeOnMainThread(() => model.GetType().GetProperty("BidPrice").GetValue(model)));
            // Gold buy of 0.4 against sells of 0.1 and 0.2: hedging every pair closes both sells
            // and leaves the buy with 0.4 - 0.1 - 0.2 = 0.1.
            var gold = new[] { Open("XAUUSD", 1, 0.4m), Open("XAUUSD", -1, 0.1m), Open("XAUUSD", -1, 0.2m) };
            // The action sheet entry for this action carries the symbol, so " (XAUUSD)" is
            // appended to the answer text.
            TapRowAction(list, row => (row as OpenPosition)?.Id == gold[0].Id, "CloseAllByHedge", suffix: " (XAUUSD)");
            // Besides the amounts, one toast per pair must name the buy's id and the sell's id
            // between the app's Positions and HaveClosed texts.
            app.WaitFor(() => gold[0].Amount == 0.1m && !Buffer.PositionsBuffer.Any(p => p.Id == gold[1].Id || p.Id == gold[2].Id)
                && gold.Skip(1).All(p => printed.Has("toast: " + Text("Positions") + "#" + gold[0].Id + ",#" + p.Id + Text("HaveClosed"))), "each pair closed by hedge, with the app's message");
        }

        [Fact]
        public void ManageSetsStopLossAndTakeProfitAndTheServerClosesAtOne()
        {
            app.LogIn();
            var position = Open("EURUSD", 1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ManagePosition");
            app.WaitFor(() => Phone.VisiblePage is ManagePage, "the manage page");
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                var symbol = position.PosSymbol;
                var boxes = new List<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>();
                // The predicate always returns false, so the search visits every numeric box on
                // the page and collects them in order: amount, SL, TP.
                Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(page, box => { boxes.Add(box); return false; });
                // SL one grid step below the bid with spread less the stop offset, and TP one step
                // above it plus the limit offset; both on the tick grid so they are accepted.
                boxes[1].Value = (double)OnGrid(symbol, symbol.BidWithSpread - symbol.StopOffsetValue, -1);
                boxes[2].Value = (double)OnGrid(symbol, symbol.BidWithSpread + symbol.LimitOffsetValue, 1);
                // The first button with a command is the one that submits the page.
                Ui.Tap(Ui.Find<Button>(page, b => b.Command != null));
            });
            // Setting SL/TP appears as a pending order of trans type "ST" on the symbol.
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.TransType == "ST" && o.SymbolName == "EURUSD"), "the SL/TP order");
            // Only the server closes the position, as soon as the price reaches either level.
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == position.Id), "the position closed at its SL or TP");
        }

        [Fact]
        public void ModifyLimitOrderMovesItsPrice()
        {
            app.LogIn();
            var order = PlaceBuyLimit("EURUSD", 0.1m);
            var price = order.OpenPrice;
            // Segment 1 shows the pending orders list.
            var list = List(ShowTrades(1), "orderList");
            TapRowAction(list, row => (row as PendingOrder)?.Id == order.Id, "ModifyOrder");
            app.WaitFor(() => Phone.VisiblePage is ModifyOrderPage, "the modify page");
            // Ten grid steps below the order's current price, with the same rounding the placement
            // used.
            var lower = OnGrid(order.OrderSymbol, price, -10);
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                var entries = new List<Entry>();
                // Collects every entry on the page in order; the second one receives the new
                // price.
                Ui.Find<Entry>(page, e => { entries.Add(e); return false; });
                entries[1].Text = lower.ToString();
                Ui.Tap(Ui.Find<Button>(page));
            });
            // The order keeps its id, and only its open price changes, to exactly the grid price
            // sent.
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.Id == order.Id && o.OpenPrice == lower), "the order at its new price");
        }

        [Fact]
        public void CancelOrderAndGoToMarket()
        {
            app.LogIn();
            var cancelled = PlaceBuyLimit("EURUSD", 0.1m);
            var list = List(ShowTrades(1), "orderList");
            TapRowAction(list, row => (row as PendingOrder)?.Id == cancelled.Id, "CancelOrder");
            app.WaitFor(() => !Buffer.PendingOrdersBuffer.Any(o => o.Id == cancelled.Id), "the order cancelled");
            var marketed = PlaceBuyLimit("EURUSD", 0.1m);
            // Largest position id before going to market, so the position it opens can be
            // identified.
            var last = Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.Select(p => p.Id).DefaultIfEmpty(0).Max());
            TapRowAction(list, row => (row as PendingOrder)?.Id == marketed.Id, "GoToMarket");
            // Going to market removes the pending order and opens a buy with the order's 0.1 lots.
            app.WaitFor(() => !Buffer.PendingOrdersBuffer.Any(o => o.Id == marketed.Id)
                && Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolName == "EURUSD" && p.BuySell == 1 && p.Amount == 0.1m), "the order sent to market");
        }

        [Fact]
        public void SelectAllUncheckOneAndCancelSelected()
        {
            app.LogIn();
            var first = PlaceBuyLimit("EURUSD", 0.1m);
            var second = PlaceBuyLimit("EURUSD", 0.2m);
            var kept = PlaceBuyLimit("EURUSD", 0.3m);
            var view = ShowTrades(1);
            var list = List(view, "orderList");
            app.WaitFor(() => Ui.Rows(list).OfType<PendingOrder>().Count(o => o.Id == first.Id || o.Id == second.Id || o.Id == kept.Id) == 3, "the three rows");
            // The button next to the list that has a command other than CancelSelected acts as
            // select-all, as the wait after it confirms.
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(list.Parent, b => b.Command != null && b.Command != VertexAppManager.Instance.TradeViewModel.CancelSelectedCommand)));
            app.WaitFor(() => first.isChecked && second.isChecked && kept.isChecked, "all orders checked");
            // Toggles the third order off again, so only the first two remain checked.
            Check(list, row => (row as PendingOrder)?.Id == kept.Id);
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(view, b => b.Command == VertexAppManager.Instance.TradeViewModel.CancelSelectedCommand)));
            app.WaitFor(() => !Ui.Rows(list).OfType<PendingOrder>().Any(o => o.Id == first.Id || o.Id == second.Id), "both checked orders cancelled");
            // The unchecked order is still listed after the cancel.
            Assert.Contains(kept, Phone.InvokeOnMainThread(() => Ui.Rows(list)));
        }

        [Fact]
        public void HedgingTheNetPositionEvensTheSymbol()
        {
            app.LogIn();
            // A net long of 0.3 - 0.1 = 0.2 lots on EURUSD.
            Open("EURUSD", 1, 0.3m);
            Open("EURUSD", -1, 0.1m);
            Phone.InvokeOnMainThread(() =>
            {
                var main = VertexAppManager.Instance.MainPage;
                main.CurrentPage = main.Children.OfType<NetTradeLazyViewPage>().First();
            });
            app.WaitFor(() => Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the NetTrade tab");
            var list = Phone.InvokeOnMainThread(() => Ui.Find<SfListView>(Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage)));
            // The net buy row's hedge action asks for confirmation, answered with the Yes text.
            TapRowAction(list, row => (row as OpenPosition)?.SymbolName == "EURUSD" && ((OpenPosition)row).BuySell == 1, "HedgeNetPositions", "Yes");
            // The signed amounts (BuySell times Amount) summed across the symbol's positions reach
            // 0 once the hedge offsets the net 0.2.
            app.WaitFor(() => Buffer.PositionsBuffer.Where(p => p.SymbolName == "EURUSD").Sum(p => p.BuySell * p.Amount) == 0, "the symbol hedged");
        }
    
        /// <summary>
        /// On the manage page, sets the boxes (amount, SL, TP: null leaves one empty) and taps Manage.
        /// </summary>
        private static void Manage(double? sl, double? tp)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                var boxes = new List<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>();
                Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(page, box => { boxes.Add(box); return false; });
                // A null value leaves the box empty, so no level is sent for it.
                boxes[1].Value = sl;
                boxes[2].Value = tp;
                // Submits with the first button that has a command.
                Ui.Tap(Ui.Find<Button>(page, b => b.Command != null));
            });
        }

        [Fact]
        public void ModifySlTpOrderMovesItsTakeProfit()
        {
            app.LogIn();
            var position = Open("EURUSD", 1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ManagePosition");
            app.WaitFor(() => Phone.VisiblePage is ManagePage, "the manage page");
            var symbol = position.PosSymbol;
            // No SL; TP 50 grid steps above the bid with spread plus the limit offset.
            Manage(null, (double)Phone.InvokeOnMainThread(() => OnGrid(symbol, symbol.BidWithSpread + symbol.LimitOffsetValue, 50)));
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.TransType == "ST" && o.SymbolName == "EURUSD" && o.Tp > 0), "the TP order");
            // Last is used so that, when several such orders exist, the most recent one is taken.
            var order = Phone.InvokeOnMainThread(() => Buffer.PendingOrdersBuffer.Last(o => o.TransType == "ST" && o.SymbolName == "EURUSD" && o.Tp > 0));
            // The new TP sits 10 grid steps above the order's current TP.
            var tp = OnGrid(symbol, order.Tp, 10);
            var orders = List(ShowTrades(1), "orderList");
            TapRowAction(orders, row => (row as PendingOrder)?.Id == order.Id, "ModifyOrder");
            // Modifying an SL/TP order opens ModifyManagePage, which has the same box layout, so
            // Manage fills it as well.
            app.WaitFor(() => Phone.VisiblePage is ModifyManagePage, "the modify page");
            Manage(null, (double)tp);
            // The same order id must now carry exactly the new TP.
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.Id == order.Id && o.Tp == tp), "the order's new TP");
        }

        [Fact]
        public void ClosingTheNetPositionClosesThatSide()
        {
            app.LogIn();
            // Two buys of 0.1 and 0.2 against one 0.1 sell make EURUSD a net buy.
            var buys = new[] { Open("EURUSD", 1, 0.1m), Open("EURUSD", 1, 0.2m) };
            var sell = Open("EURUSD", -1, 0.1m);
            Phone.InvokeOnMainThread(() =>
            {
                var main = VertexAppManager.Instance.MainPage;
                main.CurrentPage = main.Children.OfType<NetTradeLazyViewPage>().First();
            });
            app.WaitFor(() => Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the NetTrade tab");
            var list = Phone.InvokeOnMainThread(() => Ui.Find<SfListView>(Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage)));
            // Closing the net buy row, after confirming with Yes, closes every buy on the symbol.
            TapRowAction(list, row => (row as OpenPosition)?.SymbolName == "EURUSD" && ((OpenPosition)row).BuySell == 1, "CloseSelected", "Yes");
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.SymbolName == "EURUSD" && p.BuySell == 1), "the EURUSD buys closed");
            // On the server both buys are gone and the sell is still held.
            Assert.Equal(new[] { false, false, true }, ServerHolds(buys[0], buys[1], sell));
            // The NetTrade list must end with only a sell row for EURUSD.
            app.WaitFor(() => Ui.Rows(list).OfType<OpenPosition>().Any(p => p.SymbolName == "EURUSD" && p.BuySell == -1)
                && !Ui.Rows(list).OfType<OpenPosition>().Any(p => p.SymbolName == "EURUSD" && p.BuySell == 1), "only the sell side left on the NetTrade tab");
        }
    }
}
