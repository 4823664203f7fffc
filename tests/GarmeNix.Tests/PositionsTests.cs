using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarmeNix.Responses;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// J18–J26: the Trades tab (positions, pending orders, summary), closing, hedging, doubling, SL/TP,
    /// modifying and cancelling orders, net positions.
    /// </summary>
    [Collection("App")]
    public class PositionsTests : IDisposable
    {
        private readonly AppFixture app;
        private readonly TextWriter printed;
        private readonly ToastWriter toasts;

        public PositionsTests(AppFixture app)
        {
            this.app = app;
            printed = Phone.Out;
            toasts = new ToastWriter(printed);
            Phone.Out = toasts;
        }

        public void Dispose()
        {
            Phone.Out = printed;
        }

        /// <summary>
        /// Hands the phone's printed lines on and keeps the toasts.
        /// </summary>
        private sealed class ToastWriter : StringWriter
        {
            private readonly TextWriter inner;

            public readonly List<string> Toasts = new List<string>();

            public ToastWriter(TextWriter inner)
            {
                this.inner = inner;
            }

            public override void WriteLine(string value)
            {
                inner.WriteLine(value);
                if (value != null && value.StartsWith("[phone] toast: "))
                {
                    lock (Toasts)
                    {
                        Toasts.Add(value.Substring("[phone] toast: ".Length));
                    }
                }
            }

            public override void Flush()
            {
                inner.Flush();
            }
        }

        private bool Toasted(string text)
        {
            lock (toasts.Toasts)
            {
                return toasts.Toasts.Any(t => t.Contains(text));
            }
        }

        private static string Text(string key)
        {
            return Phone.InvokeOnMainThread(() => LocalizationResourceManager.Current.GetValue(key));
        }

        private static Buffers Buffer => VertexAppManager.Instance.DataBuffer;

        /// <summary>
        /// Opens a market position on the symbol as the trade ticket sends it (ClientService's order
        /// request) and waits until the app holds it; returns it.
        /// </summary>
        private OpenPosition Open(string symbolName, int buySell, decimal lots)
        {
            var last = Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.Select(p => p.Id).DefaultIfEmpty(0).Max());
            Phone.InvokeOnMainThread(() =>
            {
                var symbol = Buffer.SymbolsBuffer.Values.First(s => s.Name == symbolName);
                var summary = Buffer.AccountSummary;
                var method = typeof(ClientSession).GetMethod(buySell == 1 ? "NewBuyOrder" : "newSellOrder", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                method.Invoke(VertexAppManager.Instance.ClientService, new object[] { symbol.Id, buySell, lots, buySell == 1 ? symbol.AskWithSpread : symbol.BidWithSpread,
                    summary.FreeMargin, Buffer.LastTickTime, symbol.LastQuoteTime, "", "", "", 0L, -1L, "", "" });
            });
            app.WaitFor(() => Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolName == symbolName), "the new position on " + symbolName);
            return Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.First(p => p.Id > last && p.SymbolName == symbolName));
        }

        /// <summary>
        /// Shows the Trades tab and returns its view once loaded.
        /// </summary>
        private TradeView ShowTrades(int segment = 0)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var main = VertexAppManager.Instance.MainPage;
                main.CurrentPage = main.Children.OfType<TradesLazyViewPage>().First();
            });
            app.WaitFor(() => Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the Trades tab");
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.TradeViewModel.selectedIndex = segment);
            return Phone.InvokeOnMainThread(() => Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage));
        }

        /// <summary>
        /// Taps the details part of the row whose item matches (the first view whose tap gesture runs
        /// a command), answering the action sheet that opens with the text of the key (and the confirmation
        /// that follows, if any, with the text of confirmKey).
        /// </summary>
        private void TapRowAction(SfListView list, Func<object, bool> match, string key, string confirmKey = null)
        {
            app.WaitFor(() => Ui.Rows(list).Any(match), "the row");
            Phone.QueueAnswer(Text(key));
            if (confirmKey != null)
            {
                Phone.QueueAnswer(Text(confirmKey));
            }
            Phone.InvokeOnMainThread(() =>
            {
                var row = SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().First(item => match(item.BindingContext));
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
            return (SfListView)typeof(TradeView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(view);
        }

        [Fact]
        public void TradesTabShowsTheNewPositionWithItsProfitAndTheSummary()
        {
            app.LogIn();
            var position = Open("EURUSD", 1, 0.1m);
            var view = ShowTrades();
            var list = List(view, "tradeList");
            app.WaitFor(() => Ui.Rows(list).OfType<OpenPosition>().Any(p => p.Id == position.Id), "the position's row");
            var price = Phone.InvokeOnMainThread(() => position.FormattedOpenAndCurrent);
            app.WaitFor(() => position.FormattedOpenAndCurrent != price, "the row's current price moving with the ticks");
            Assert.True(Phone.InvokeOnMainThread(() => Buffer.AccountSummary.ReqMargin) > 0);
        }

        [Fact]
        public void ClosingPartlyThenFullyLandsInTheBalance()
        {
            app.LogIn();
            var position = Open("EURUSD", 1, 0.2m);
            var list = List(ShowTrades(), "tradeList");
            var balance = Phone.InvokeOnMainThread(() => Buffer.AccountSummary.Balance);
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            CloseOnPage(0.1);
            app.WaitFor(() => position.Amount == 0.1m, "the position's amount halved");
            app.WaitFor(() => Buffer.AccountSummary.Balance != balance, "the balance changed");
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            CloseOnPage(0.1);
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == position.Id), "the position closed");
        }

        private static void CloseOnPage(double amount)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(page).Value = amount;
                var button = Ui.Find<Syncfusion.XForms.Buttons.SfButton>(page);
                button.Command.Execute(button.CommandParameter);
            });
        }

        [Fact]
        public void ClosingAnAmountOffTheLotStepIsRefused()
        {
            app.LogIn();
            var position = Open("EURUSD", -1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "ClosePosition");
            app.WaitFor(() => Phone.VisiblePage is PartialClosePage, "the close page");
            CloseOnPage(0.015);
            app.WaitFor(() => Toasted(Text("InvalidAmount")), "the invalid-amount toast");
            Assert.Equal(0.1m, Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.First(p => p.Id == position.Id).Amount));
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
            Phone.InvokeOnMainThread(() => { foreach (var p in Buffer.PositionsBuffer) p.isChecked = false; });
            Check(list, row => (row as OpenPosition)?.Id == first.Id);
            Check(list, row => (row as OpenPosition)?.Id == second.Id);
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage), b => b.Command == VertexAppManager.Instance.TradeViewModel.CloseSelectedCommand)));
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == first.Id || p.Id == second.Id), "both positions closed");
        }

        [Fact]
        public void DoubleOpensTheSameAgainAndInverseTurnsItOver()
        {
            app.LogIn();
            var position = Open("EURUSD", 1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            var last = position.Id;
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "DoublePosition");
            app.WaitFor(() => Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolId == position.SymbolId && p.BuySell == 1 && p.Amount == 0.1m), "the doubled position");
            last = Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.Max(p => p.Id));
            TapRowAction(list, row => (row as OpenPosition)?.Id == position.Id, "InversePosition");
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == position.Id)
                && Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolId == position.SymbolId && p.BuySell == -1 && p.Amount == 0.1m), "the inverse position");
        }
    
        /// <summary>
        /// A price on the symbol's tick grid, steps ticks away from the price (rounded towards it).
        /// </summary>
        private static decimal OnGrid(MWSymbol symbol, decimal price, int steps)
        {
            var tick = symbol.PipValue * Math.Max(1, symbol.TickPip);
            return (steps >= 0 ? Math.Ceiling(price / tick) : Math.Floor(price / tick)) * tick + steps * tick;
        }

        /// <summary>
        /// Places a buy limit below the market as the entry ticket sends it; returns the order once the
        /// app holds it.
        /// </summary>
        private PendingOrder PlaceBuyLimit(string symbolName, decimal lots)
        {
            var last = Phone.InvokeOnMainThread(() => Buffer.PendingOrdersBuffer.Select(o => o.Id).DefaultIfEmpty(0).Max());
            Phone.InvokeOnMainThread(() =>
            {
                var symbol = Buffer.SymbolsBuffer.Values.First(x => x.Name == symbolName);
                var price = OnGrid(symbol, symbol.BidWithSpread - symbol.LimitOffsetValue, -50);
                typeof(ClientSession).GetMethod("newLimitOrder", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(VertexAppManager.Instance.ClientService,
                    new object[] { symbol.Id, 1, lots.ToString(), price.ToString(), "", "", Buffer.LastTickTime, symbol.LastQuoteTime, "", "" });
            });
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.Id > last && o.TransType == "LO"), "the new limit order");
            return Phone.InvokeOnMainThread(() => Buffer.PendingOrdersBuffer.First(o => o.Id > last && o.TransType == "LO"));
        }

        [Fact]
        public void CloseByHedgeClosesTheOppositePair()
        {
            app.LogIn();
            var buy = Open("EURUSD", 1, 0.1m);
            var sell = Open("EURUSD", -1, 0.1m);
            var list = List(ShowTrades(), "tradeList");
            TapRowAction(list, row => (row as OpenPosition)?.Id == buy.Id, "CloseByHedge");
            app.WaitFor(() => Phone.VisiblePage is CloseByHedgePage, "the close-by-hedge page");
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                var picker = Ui.Find<Picker>(page);
                picker.SelectedIndex = picker.ItemsSource.Cast<object>().ToList().FindIndex(x => (x as OpenPosition)?.Id == sell.Id);
                Ui.Tap((Button)typeof(CloseByHedgePage).GetField("CloseBtn", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page));
            });
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == buy.Id || p.Id == sell.Id), "both positions closed by hedge");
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
                Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(page, box => { boxes.Add(box); return false; });
                boxes[1].Value = (double)OnGrid(symbol, symbol.BidWithSpread - symbol.StopOffsetValue, -1);
                boxes[2].Value = (double)OnGrid(symbol, symbol.BidWithSpread + symbol.LimitOffsetValue, 1);
                Ui.Tap(Ui.Find<Button>(page, b => b.Command != null));
            });
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.TransType == "ST" && o.SymbolName == "EURUSD"), "the SL/TP order");
            app.WaitFor(() => !Buffer.PositionsBuffer.Any(p => p.Id == position.Id), "the position closed at its SL or TP");
        }

        [Fact]
        public void ModifyLimitOrderMovesItsPrice()
        {
            app.LogIn();
            var order = PlaceBuyLimit("EURUSD", 0.1m);
            var price = order.OpenPrice;
            var list = List(ShowTrades(1), "orderList");
            TapRowAction(list, row => (row as PendingOrder)?.Id == order.Id, "ModifyOrder");
            app.WaitFor(() => Phone.VisiblePage is ModifyOrderPage, "the modify page");
            var lower = OnGrid(order.OrderSymbol, price, -10);
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                var entries = new List<Entry>();
                Ui.Find<Entry>(page, e => { entries.Add(e); return false; });
                entries[1].Text = lower.ToString();
                Ui.Tap(Ui.Find<Button>(page));
            });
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
            var last = Phone.InvokeOnMainThread(() => Buffer.PositionsBuffer.Select(p => p.Id).DefaultIfEmpty(0).Max());
            TapRowAction(list, row => (row as PendingOrder)?.Id == marketed.Id, "GoToMarket");
            app.WaitFor(() => !Buffer.PendingOrdersBuffer.Any(o => o.Id == marketed.Id)
                && Buffer.PositionsBuffer.Any(p => p.Id > last && p.SymbolName == "EURUSD" && p.BuySell == 1 && p.Amount == 0.1m), "the order sent to market");
        }

        [Fact]
        public void HedgingTheNetPositionEvensTheSymbol()
        {
            app.LogIn();
            Open("EURUSD", 1, 0.3m);
            Open("EURUSD", -1, 0.1m);
            Phone.InvokeOnMainThread(() =>
            {
                var main = VertexAppManager.Instance.MainPage;
                main.CurrentPage = main.Children.OfType<NetTradeLazyViewPage>().First();
            });
            app.WaitFor(() => Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the NetTrade tab");
            var list = Phone.InvokeOnMainThread(() => Ui.Find<SfListView>(Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage)));
            TapRowAction(list, row => (row as OpenPosition)?.SymbolName == "EURUSD" && ((OpenPosition)row).BuySell == 1, "HedgeNetPositions", "Yes");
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
                boxes[1].Value = sl;
                boxes[2].Value = tp;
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
            Manage(null, (double)Phone.InvokeOnMainThread(() => OnGrid(symbol, symbol.BidWithSpread + symbol.LimitOffsetValue, 50)));
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.TransType == "ST" && o.SymbolName == "EURUSD" && o.Tp > 0), "the TP order");
            var order = Phone.InvokeOnMainThread(() => Buffer.PendingOrdersBuffer.Last(o => o.TransType == "ST" && o.SymbolName == "EURUSD" && o.Tp > 0));
            var tp = OnGrid(symbol, order.Tp, 10);
            var orders = List(ShowTrades(1), "orderList");
            TapRowAction(orders, row => (row as PendingOrder)?.Id == order.Id, "ModifyOrder");
            app.WaitFor(() => Phone.VisiblePage is ModifyManagePage, "the modify page");
            Manage(null, (double)tp);
            app.WaitFor(() => Buffer.PendingOrdersBuffer.Any(o => o.Id == order.Id && o.Tp == tp), "the order's new TP");
        }
    }
}
