/*
 * Drives the app's trade ticket, the one-click quote list and the pending-order entry view through
 * the Ui helpers, then checks the results in the app's data buffer and in the server's state. Each
 * test logs in, waits for the session to go idle with Settle, opens a ticket for one symbol with
 * OpenTicket, and touches views only inside Phone.InvokeOnMainThread. The fixture is shared across
 * the "App" collection, so earlier tests may leave positions and dialogs behind. For that reason
 * the tests count positions, orders or dialogs before acting and then check the change. Toasts are
 * checked by wrapping the actions in a Printed scope, which records what the phone prints until it
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarmeNix.Views;
using GarmeNix.Views.AddTradesPage;
using GarmeNix.CustomControls;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Market orders from the trade ticket (and requotes), one-click trading, pending entry orders.
    /// </summary>
    [Collection("App")]
    public class TradingTests
    {
        /// <summary>
        /// The shared fixture, which provides the server state, LogIn and the WaitFor polling that
        /// every assertion on asynchronous results goes through.
        /// </summary>
        private readonly AppFixture app;

        public TradingTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void MarketBuyAndSellFromTheTicketOpenPositions()
        {
            LogIn();
            // Counted before trading so the waits below check a difference of one and two, not an
            // absolute number of EURUSD positions.
            var before = Positions("EURUSD");
            // The required margin before the trades; the last wait of the test needs it to rise
            // once the two positions are open.
            var margin = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin);
            var ticket = OpenTicket("EURUSD");
            // Created before the taps so that the executed toast printed in response is captured;
            // disposing it puts the previous Phone.Out back.
            using (var printed = new Printed())
            {
                SetAmount(ticket, 0.05);
                // Taps the frame whose tap gesture runs BuyCommand, as a finger would, instead of
                // executing the command directly.
                Phone.InvokeOnMainThread(() => Ui.Tap(TradeButton(ticket, ticket.tradesViewModel.BuyCommand)));
                app.WaitFor(() => Positions("EURUSD") == before + 1, "the bought EURUSD position");
                // The sell is tapped only after the buy's position has been counted, so the two
                // orders are sent one after the other.
                Phone.InvokeOnMainThread(() => Ui.Tap(TradeButton(ticket, ticket.tradesViewModel.SellCommand)));
                app.WaitFor(() => Positions("EURUSD") == before + 2, "the sold EURUSD position");
                app.WaitFor(() => printed.Has(" was executed"), "the executed toast");
            }
            // Sorting by Id and taking the two highest picks the positions just opened; the next
            // line expects the buy (1) first and then the sell (-1), each of 0.05.
            var mine = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(p => p.SymbolName == "EURUSD").OrderBy(p => p.Id).TakeLast(2).ToList());
            Assert.Equal(new[] { 1, -1 }, mine.Select(p => p.BuySell));
            Assert.All(mine, p => Assert.Equal(0.05m, p.Amount));
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin > margin, "the used margin to grow");
        }

        [Fact]
        public void RequoteAcceptedFillsAtTheNewPrice()
        {
            LogIn();
            var before = Positions("GBPUSD");
            var ticket = OpenTicket("GBPUSD");
            SetAmount(ticket, 0.02);
            // The answer is queued before the tap so that the price-changed dialog raised during
            // the order is answered with the localized Accept text.
            Phone.QueueAnswer(Text("Accept"));
            Phone.InvokeOnMainThread(() => Ui.Tap(TradeButton(ticket, ticket.tradesViewModel.BuyCommand)));
            app.WaitFor(() => Positions("GBPUSD") == before + 1, "the requoted GBPUSD position");
            // Takes the latest dialog whose title starts with the localized PriceChanged text. The
            // offered price is the title's last space-separated word: a title ending in "1.2705"
            // gives 1.2705, parsed with the invariant culture.
            var dialog = Phone.Dialogs.Last(d => d.Title.StartsWith(Text("PriceChanged")));
            Assert.Equal(Text("Accept"), dialog.Answer);
            var offered = dialog.Title.Split(' ').Last();
            var position = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(p => p.SymbolName == "GBPUSD").OrderBy(p => p.Id).Last());
            Assert.Equal(decimal.Parse(offered, CultureInfo.InvariantCulture), position.OpenPrice);
        }

        [Fact]
        public void RequoteRejectedOpensNothing()
        {
            LogIn();
            var before = Positions("GBPUSD");
            // Only dialogs shown after this count are searched, because requote dialogs from
            // earlier tests stay in Phone.Dialogs.
            var shown = Phone.Dialogs.Count;
            var ticket = OpenTicket("GBPUSD");
            SetAmount(ticket, 0.02);
            // No answer is queued here, yet the assertion below expects the requote to have been
            // answered with the localized Reject text.
            Phone.InvokeOnMainThread(() => Ui.Tap(TradeButton(ticket, ticket.tradesViewModel.SellCommand)));
            app.WaitFor(() => Phone.Dialogs.Skip(shown).Any(d => d.Title.StartsWith(Text("PriceChanged"))), "the requote");
            Assert.Equal(Text("Reject"), Phone.Dialogs.Skip(shown).First(d => d.Title.StartsWith(Text("PriceChanged"))).Answer);
            // A fixed pause gives a wrongly sent order time to show up before the count is
            // compared. Nothing signals that no position arrived, so waiting is the only check.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(before, Positions("GBPUSD"));
        }

        [Fact]
        public void AmountNotAMultipleOfTheMinimumDealIsRefused()
        {
            LogIn();
            var before = Positions("XAUUSD");
            var ticket = OpenTicket("XAUUSD");
            using (var printed = new Printed())
            {
                // 0.15 is refused for XAUUSD. The test expects the refusal as an InvalidAmount
                // toast together with HasAmountError on the view model, and no new position.
                SetAmount(ticket, 0.15);
                Phone.InvokeOnMainThread(() => Ui.Tap(TradeButton(ticket, ticket.tradesViewModel.BuyCommand)));
                app.WaitFor(() => printed.Has("toast: " + Text("InvalidAmount")), "the invalid amount toast");
            }
            Assert.True(Phone.InvokeOnMainThread(() => ticket.tradesViewModel.HasAmountError));
            Assert.Equal(before, Positions("XAUUSD"));
        }

        [Fact]
        public void ReadOnlyAccountCannotTrade()
        {
            LogIn("viewer", "viewer");
            var ticket = OpenTicket("EURUSD");
            using (var printed = new Printed())
            {
                SetAmount(ticket, 0.01);
                Phone.InvokeOnMainThread(() => Ui.Tap(TradeButton(ticket, ticket.tradesViewModel.BuyCommand)));
                app.WaitFor(() => printed.Has("toast: " + Text("ClientReadOnly")), "the read-only toast");
            }
            // Checked on the server's side rather than in the app's buffer: account 5003 must hold
            // no open positions after the tap.
            Assert.Empty(app.Server.State.OpenPositions(5003));
        }

        [Fact]
        public void OneClickBuyAsksTheDisclaimerFirstThenTrades()
        {
            LogIn();
            // As on a fresh install: the disclaimer has not been accepted yet.
            Xamarin.Essentials.Preferences.Set("FirstTimeOneClickTradingDisclaimer", "true");
            var before = Positions("EURUSD");
            var quotes = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.QuoteViewModel);
            // One-click trading may already be on from an earlier test. It is switched off first
            // so that the next switch turns it on and shows the disclaimer.
            if (Phone.InvokeOnMainThread(() => quotes.IsOneClickTradingEnabled))
            {
                Phone.InvokeOnMainThread(() => quotes.SwitchOneClickMWCommand.Execute(null));
                app.WaitFor(() => !quotes.IsOneClickTradingEnabled, "one-click trading off");
            }
            Phone.InvokeOnMainThread(() => quotes.SwitchOneClickMWCommand.Execute(null));
            app.WaitFor(() => Phone.VisiblePage is OneClickTradingDisclaimerPage, "the one-click disclaimer");
            // While the disclaimer is shown, no position may have been opened yet.
            Assert.Equal(before, Positions("EURUSD"));
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                // The checkbox is ticked before OK is tapped, as the disclaimer asks.
                Ui.Find<CheckBox>(page).IsChecked = true;
                Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("OK")));
            });
            app.WaitFor(() => !(Phone.VisiblePage is OneClickTradingDisclaimerPage) && quotes.IsOneClickTradingEnabled, "one-click trading on");
            // The one-click amount is stored in preferences as invariant-culture text; the new
            // position's amount must equal it.
            var amount = decimal.Parse(Xamarin.Essentials.Preferences.Get("OneClickTradingAmount", ""), CultureInfo.InvariantCulture);
            Phone.InvokeOnMainThread(() =>
            {
                // The quote list is the first visible SfListView that has rows. Its EURUSD row is
                // found through a binding context that is a pair of symbol id and MWSymbol, and
                // the row's first button that has a command is tapped.
                var list = All<SfListView>(Phone.VisiblePage).First(l => l.IsVisible && Ui.Rows(l).Count > 0);
                var row = SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().First(item => item.BindingContext is KeyValuePair<long, GarmeNix.Responses.MWSymbol> pair && pair.Value.Name == "EURUSD");
                Ui.Tap(All<Button>(row).First(b => b.Command != null));
            });
            app.WaitFor(() => Positions("EURUSD") == before + 1, "the one-click EURUSD position");
            Assert.Equal(amount, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(p => p.SymbolName == "EURUSD").OrderBy(p => p.Id).Last().Amount));
            // Switched off again so that later tests start with one-click trading off.
            Phone.InvokeOnMainThread(() => quotes.SwitchOneClickMWCommand.Execute(null));
            app.WaitFor(() => !quotes.IsOneClickTradingEnabled, "one-click trading off again");
        }

        [Fact]
        public void BuyLimitWithStopLossAndTakeProfitRestsThenFills()
        {
            LogIn();
            var ticket = OpenTicket("EURUSD");
            var vm = ticket.tradesViewModel;
            // Index 1 of the picker bound to SegSource switches the ticket to its entry view.
            Phone.InvokeOnMainThread(() => Ui.Find<Picker>(ticket, p => p.ItemsSource == vm.SegSource).SelectedIndex = 1);
            app.WaitFor(() => vm.EntryViewVisible, "the entry view");
            var entry = Phone.InvokeOnMainThread(() => Ui.Find<EntryView>(ticket));
            // Index 0 of the entry view's first picker is Buy Limit, which the following wait
            // confirms.
            Phone.InvokeOnMainThread(() => Ui.Find<Picker>(entry).SelectedIndex = 0);
            app.WaitFor(() => vm.AutomationType == "Buy Limit", "Buy Limit chosen");
            var s = Phone.InvokeOnMainThread(() => vm.TradeSymbol);
            // Prices are snapped to whole ticks. For example, a PipValue of 0.0001 and a TickPip
            // of 1 give a tick of 0.0001.
            decimal tick = s.PipValue * s.TickPip;
            // The limit price sits 20 pips further below the ask than the limit offset. With an
            // ask of 1.1000, an offset of 0.0005 and a pip of 0.0001, that is 1.1000 - 0.0005 -
            // 0.0020 = 1.0975, and flooring it moves it away from the market.
            decimal at = Math.Floor((s.AskWithSpread - s.LimitOffsetValue - 20 * s.PipValue) / tick) * tick;
            // The stop-loss sits below the entry by the stop offset plus 20 pips and is floored.
            // The take-profit sits above it by the limit offset plus 20 pips and is rounded up, so
            // neither moves closer to the entry.
            decimal sl = Math.Floor((at - s.StopOffsetValue - 20 * s.PipValue) / tick) * tick;
            decimal tp = Math.Ceiling((at + s.LimitOffsetValue + 20 * s.PipValue) / tick) * tick;
            // The ids of existing orders, so the new order can be picked out as the one whose id
            // is not in this list.
            var orders = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Select(o => o.Id).ToList());
            using (var printed = new Printed())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    var entries = All<Entry>(entry);
                    // The entries are read in tree order, taken here as amount, entry price,
                    // stop-loss and take-profit.
                    entries[0].Text = "0.03";
                    entries[1].Text = at.ToString(CultureInfo.InvariantCulture);
                    entries[2].Text = sl.ToString(CultureInfo.InvariantCulture);
                    entries[3].Text = tp.ToString(CultureInfo.InvariantCulture);
                    Ui.Tap(Ui.Find<Button>(entry, b => b.Command == vm.PlaceOrderCommand));
                });
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => !orders.Contains(o.Id)), "the new pending order");
                app.WaitFor(() => printed.Has(Text("WasPlaced")), "the order placed toast");
            }
            var order = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.First(o => !orders.Contains(o.Id)));
            Assert.Equal((at, sl, tp), (order.OpenPrice, order.Sl, order.Tp));
            var before = Positions("EURUSD");
            // Moves the server's bid 10 pips below the limit price. The test then expects one more
            // EURUSD position and the limit order to be gone.
            app.Server.State.SetBid(2, at - 10 * s.PipValue);
            app.WaitFor(() => Positions("EURUSD") == before + 1 && !VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Id == order.Id), "the order to fill");
            // After the fill, a pending order of TransType "ST" carrying the same stop-loss and
            // take-profit must appear.
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.TransType == "ST" && o.Sl == sl && o.Tp == tp), "its stop-loss / take-profit order");
        }

        [Fact]
        public void EntryPriceOnTheWrongSideIsNotSent()
        {
            LogIn();
            var ticket = OpenTicket("EURUSD");
            var vm = ticket.tradesViewModel;
            Phone.InvokeOnMainThread(() => Ui.Find<Picker>(ticket, p => p.ItemsSource == vm.SegSource).SelectedIndex = 1);
            var entry = Phone.InvokeOnMainThread(() => Ui.Find<EntryView>(ticket));
            // Index 2 is Buy Stop, which the following wait confirms.
            Phone.InvokeOnMainThread(() => Ui.Find<Picker>(entry).SelectedIndex = 2);
            app.WaitFor(() => vm.AutomationType == "Buy Stop", "Buy Stop chosen");
            var s = Phone.InvokeOnMainThread(() => vm.TradeSymbol);
            decimal tick = s.PipValue * s.TickPip;
            // 50 pips below the ask, floored to a tick: a buy stop price on the wrong side of the
            // market.
            decimal below = Math.Floor((s.AskWithSpread - 50 * s.PipValue) / tick) * tick;
            var orders = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Count);
            Phone.InvokeOnMainThread(() =>
            {
                All<Entry>(entry)[1].Text = below.ToString(CultureInfo.InvariantCulture);
                Ui.Tap(Ui.Find<Button>(entry, b => b.Command == vm.PlaceOrderCommand));
            });
            // The rejection is expected on the view model itself: HasError is set and the helper
            // label under the entry price starts with the localized InvalidPrice text.
            app.WaitFor(() => vm.HasError && vm.AtPriceHelperLabel.StartsWith(Text("InvalidPrice")), "the price error under the entry price");
            // The pause lets a wrongly sent order arrive before the pending-order count is
            // compared.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(orders, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Count));
        }

        /// <summary>
        /// Taps the quote's Trade action (the quote list's trade button) and waits for the ticket.
        /// </summary>
        private AddTradePage OpenTicket(string symbolName)
        {
            // Settles first, so the ticket is not opened while earlier session requests are still
            // pending.
            Settle();
            Phone.InvokeOnMainThread(() =>
            {
                var pair = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.First(s => s.Value.Name == symbolName);
                VertexAppManager.Instance.QuoteViewModel.OpenSymbolTradeCommand2.Execute(pair);
            });
            // The null-conditional lets the wait keep polling while the ticket's TradeSymbol is
            // not set yet.
            app.WaitFor(() => Phone.VisiblePage is AddTradePage page && page.tradesViewModel.TradeSymbol?.Name == symbolName, "the trade ticket of " + symbolName);
            // The visible page is read and cast on the main thread, like every view access in
            // these tests.
            return Phone.InvokeOnMainThread(() => (AddTradePage)Phone.VisiblePage);
        }

        /// <summary>
        /// Logs in (see AppFixture.LogIn) and waits for the session to settle.
        /// </summary>
        private void LogIn(string username = "demo", string password = "demo")
        {
            app.LogIn(username, password);
            Settle();
        }

        /// <summary>
        /// Waits until the tabs that load after login (quotes, history) have sent their requests and the
        /// session has its answers, so an order is the only request in flight.
        /// </summary>
        private void Settle()
        {
            app.WaitFor(() => VertexAppManager.Instance.QuoteViewModel != null && VertexAppManager.Instance.HistoryPageViewModel != null, "the tabs loaded");
            // Both conditions must hold: the client service is not waiting for an answer and
            // nothing is left in its queue.
            app.WaitFor(() => !VertexAppManager.Instance.ClientService.IsWaiting && VertexAppManager.Instance.ClientService.Queue.Count == 0, "the session idle");
        }

        /// <summary>
        /// Types the amount into the ticket's amount box.
        /// </summary>
        private static void SetAmount(AddTradePage ticket, double amount)
        {
            // The numeric box takes a double. Setting Value is how the tests type amounts such as
            // 0.05.
            Phone.InvokeOnMainThread(() => Ui.Find<CustomNumericUpDown>(ticket).Value = amount);
        }

        /// <summary>
        /// The market view's BUY or SELL box (the frame whose tap runs the command).
        /// </summary>
        private static Frame TradeButton(AddTradePage ticket, System.Windows.Input.ICommand command)
        {
            // Finds the first frame in the ticket that has a TapGestureRecognizer bound to exactly
            // this command instance, so the buy and sell boxes are told apart by their commands.
            return Ui.Find<Frame>(ticket, f => f.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == command));
        }

        private static int Positions(string symbolName)
        {
            // Counts open positions for the symbol by exact name, read on the main thread like the
            // other buffer reads.
            return Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count(p => p.SymbolName == symbolName));
        }
    }
}
