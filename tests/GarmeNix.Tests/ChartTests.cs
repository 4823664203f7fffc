/*
 * Opens price charts from the quote list and trades on them, reading what the chart's renderer
 * received (bar history, live bar and order lines as JSON text) and sending line drops back
 * through its Drop method. OpenChart taps a quote row, picks Chart from the options popup and
 * returns the renderer once it holds the bars. OpenTradingChart first rebuilds the chart tab with
 * chart trading on, and each trading test turns it off again in finally, so later tests in the
 * collection get a plain chart even after a failure. A drop asks a question, so "Yes" is queued
 * before it, and each outcome is checked both in the app's buffers and in the lines sent back to
 * the chart. Prices are kept on the symbol's tick grid through Tick.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarmeNix.Droid;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// The price chart and trading from it, through the stand-in of the web view's renderer and chart
    /// script (GarmeNixDroid's HybridWebViewRenderer), which the fixture installs as the start does.
    /// </summary>
    [Collection("App")]
    public class ChartTests
    {
        /// <summary>
        /// Shared across the collection, so positions and orders opened here remain for later
        /// tests.
        /// </summary>
        private readonly AppFixture app;

        public ChartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void ChartOfAQuoteGetsItsBarsAndTheLiveBarFollowsTheTicks()
        {
            app.LogIn("demo", "demo");
            using (var printed = new Printed())
            {
                var chart = OpenChart("XAUUSD");
                // The history is a JSON array of bars, each with a high at or above its low.
                var bars = JArray.Parse(chart.History);
                Assert.NotEmpty(bars);
                Assert.All(bars, bar => Assert.True((decimal)bar["high"] >= (decimal)bar["low"]));
                // The printed log must report the same bar count the renderer got.
                Assert.True(printed.Has("chart XAUUSD 60: " + bars.Count + " bars"));

                var gold = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(s => s.Name == "XAUUSD"));
                // Bid noted now; the wait needs a new bid and a live bar whose close equals it.
                var bid = Phone.InvokeOnMainThread(() => gold.Bid);
                app.WaitFor(() => gold.Bid != bid && chart.LiveBar != null && (decimal)JObject.Parse(chart.LiveBar)["close"] == gold.Bid, "the live bar at a new price");
                Assert.True(printed.Has("chart XAUUSD live bar "));
            }
        }

        [Fact]
        public void BuyFromTheChartThenDragAStopLossOntoIt()
        {
            app.LogIn("demo", "demo");
            try
            {
                var chart = OpenTradingChart();
                var position = BuyFromTheChart();
                // A line of type 1 with the position's id as its ticket must appear.
                app.WaitFor(() => Lines(chart).Any(m => (string)m["ticketId"] == position.Id.ToString() && (int)m["type"] == 1), "the position's line on the chart");

                // The position line dropped 50 pips under the bid; the confirmation is answered Yes.
                var stopLoss = Phone.InvokeOnMainThread(() => Math.Round((position.PosSymbol.BidWithSpread - 0.0050m) / Tick(position.PosSymbol)) * Tick(position.PosSymbol));
                Phone.QueueAnswer(Ui.Text("Yes"));
                // The position line is dropped with the position id as the ticket.
                chart.Drop(position.Id.ToString(), stopLoss);
                // The stop-loss comes as a pending order with no open price of its own.
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Sl == stopLoss && o.OpenPrice == 0), "the stop-loss order");
                // The chart then draws a line with an "SL-" ticket at that price.
                app.WaitFor(() => Lines(chart).Any(m => ((string)m["ticketId"]).StartsWith("SL-") && (decimal)m["price"] == stopLoss), "the stop-loss line on the chart");
            }
            finally
            {
                // Restores the plain chart tab whether the test passes or fails.
                SetChartTrading(false);
            }
        }

        [Fact]
        public void DragALimitOrderLineMovesItsPrice()
        {
            app.LogIn("demo", "demo");
            try
            {
                var chart = OpenTradingChart();
                // Highest pending order id so far, 0 when there are none, so the new order is any
                // with a higher id.
                var last = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Select(o => o.Id).DefaultIfEmpty(0).Max());
                Phone.InvokeOnMainThread(() =>
                {
                    var symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(x => x.Name == "EURUSD");
                    // Floors ask minus the limit offset to the tick, then moves 50 ticks lower:
                    // ask 1.08450, offset 0.00100 and tick 0.00001 give 1.08300.
                    var at = Math.Floor((symbol.AskWithSpread - symbol.LimitOffsetValue) / Tick(symbol)) * Tick(symbol) - 50 * Tick(symbol);
                    // Calls the session's non-public newLimitOrder by reflection, with the amount
                    // and price as invariant-culture text.
                    typeof(ClientSession).GetMethod("newLimitOrder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(VertexAppManager.Instance.ClientService,
                        new object[] { symbol.Id, 1, "0.1", at.ToString(CultureInfo.InvariantCulture), "", "", VertexAppManager.Instance.DataBuffer.LastTickTime, symbol.LastQuoteTime, "", "" });
                });
                // The new order must be of type "LO".
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Id > last && o.TransType == "LO"), "the buy limit");
                var order = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.First(o => o.Id > last && o.TransType == "LO"));
                app.WaitFor(() => Lines(chart).Any(m => (string)m["ticketId"] == order.Id.ToString() && (decimal)m["price"] == order.OpenPrice), "the order's line on the chart");

                // The order's line dropped 10 ticks lower; the confirmation is answered Yes.
                var price = order.OpenPrice - 10 * Tick(order.OrderSymbol);
                Phone.QueueAnswer(Ui.Text("Yes"));
                chart.Drop(order.Id.ToString(), price);
                // The order in the buffer must carry the new price, and the chart must redraw its
                // line there.
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Id == order.Id && o.OpenPrice == price), "the order at the line's price");
                app.WaitFor(() => Lines(chart).Any(m => (string)m["ticketId"] == order.Id.ToString() && (decimal)m["price"] == price), "the line there");
            }
            finally
            {
                SetChartTrading(false);
            }
        }

        [Fact]
        public void DragThePositionLineAndTheTakeProfitLine()
        {
            app.LogIn("demo", "demo");
            try
            {
                var chart = OpenTradingChart();
                var position = BuyFromTheChart();
                app.WaitFor(() => Lines(chart).Any(m => (string)m["ticketId"] == position.Id.ToString()), "the position's line on the chart");
                // Tick taken once, since the take-profit and stop-loss steps both use it.
                var tick = Tick(position.PosSymbol);
                var yes = Ui.Text("Yes");

                // The position line dropped 50 pips over the bid: a buy's take-profit order.
                var takeProfit = Phone.InvokeOnMainThread(() => Math.Round((position.PosSymbol.BidWithSpread + 0.0050m) / tick) * tick);
                Phone.QueueAnswer(yes);
                chart.Drop(position.Id.ToString(), takeProfit);
                app.WaitFor(() => Lines(chart).Any(m => ((string)m["ticketId"]).StartsWith("TP-") && (decimal)m["price"] == takeProfit), "the take-profit line");
                // The take-profit order names the position as its managed ticket.
                var order = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.First(o => o.ManagedTktid == position.Id.ToString()));

                // The take-profit line dropped 10 ticks higher: the order's take-profit moves, and the position's with it.
                takeProfit += 10 * tick;
                Phone.QueueAnswer(yes);
                // The take-profit line's ticket is "TP-" followed by the order id.
                chart.Drop("TP-" + order.Id, takeProfit);
                // The position's take-profit text must equal VFXUtils.SetPrice of the new price
                // for its symbol.
                app.WaitFor(() => order.Tp == takeProfit && position.TPValues == VFXUtils.SetPrice(takeProfit, position.PosSymbol), "the position's new take-profit");

                // The position line, now managed, dropped 50 pips under the bid: the code makes it the same order's stop-loss.
                var stopLoss = Phone.InvokeOnMainThread(() => Math.Round((position.PosSymbol.BidWithSpread - 0.0050m) / tick) * tick);
                Phone.QueueAnswer(yes);
                chart.Drop(position.Id.ToString(), stopLoss);
                // The same order must keep the take-profit and gain the stop-loss, and the
                // position must show it.
                app.WaitFor(() => order.Sl == stopLoss && order.Tp == takeProfit && position.SLValues == VFXUtils.SetPrice(stopLoss, position.PosSymbol), "the stop-loss on the same order");
            }
            finally
            {
                SetChartTrading(false);
            }
        }

        [Fact]
        public void NonNumericChartAmountIsFlaggedAndNotSent()
        {
            app.LogIn("demo", "demo");
            // Opens the EURUSD chart and checks its bars arrived, so the chart's view model exists
            // below.
            Assert.NotEmpty(JArray.Parse(OpenChart("EURUSD").History));
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count);
            var message = "toast: " + Ui.Text("InvalidAmount");
            using (var printed = new Printed())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    var chart = VertexAppManager.Instance.WebChartPage.ChartViewModel;
                    // Not a number in any culture; the setter flags it at once.
                    chart.Amount = "1,5x";
                    Assert.True(chart.HasAmountError);
                    // Buying anyway must only show the invalid-amount toast.
                    chart.BuyCommand.Execute(null);
                });
                app.WaitFor(() => printed.Has(message), "the invalid amount toast");
            }
            // No position was opened.
            Assert.Equal(before, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count));
        }

        /// <summary>
        /// The order lines the chart script got after the last tick.
        /// </summary>
        private static List<JObject> Lines(HybridWebViewRenderer chart)
        {
            var lines = chart.Lines;
            // An empty or missing lines string gives an empty list instead of a parse error.
            return string.IsNullOrEmpty(lines) ? new List<JObject>() : JArray.Parse(lines).Cast<JObject>().ToList();
        }

        /// <summary>
        /// Pip value times tick pips, e.g. 0.0001 times 0.1 gives 0.00001.
        /// </summary>
        private static decimal Tick(Responses.MWSymbol symbol) => symbol.PipValue * symbol.TickPip;

        /// <summary>
        /// Buys 0.1 EURUSD with the chart's amount box and BUY button; returns the position it opened.
        /// </summary>
        private Responses.OpenPosition BuyFromTheChart()
        {
            // Ids held before, so the bought position is the new one.
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Select(p => p.Id).ToList());
            Phone.InvokeOnMainThread(() =>
            {
                var cells = Ui.Find<CustomControls.ChartTradingCells>(Phone.VisiblePage);
                Ui.Find<Entry>(cells).Text = "0.1";
                Ui.Tap(Ui.Find<Button>(cells, b => b.Text == Ui.Text("BUY")));
            });
            // The new EURUSD position must have the amount typed, 0.1.
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Any(p => p.PosSymbol.Name == "EURUSD" && p.Amount == 0.1m && !before.Contains(p.Id)), "the position bought from the chart");
            // Picked again by symbol and new id, as the wait has already checked the amount.
            return Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.First(p => p.PosSymbol.Name == "EURUSD" && !before.Contains(p.Id)));
        }

        /// <summary>
        /// Turns chart trading on, as the settings page's switch leaves it (the chart tab is built anew), and opens
        /// the chart of EURUSD.
        /// </summary>
        private HybridWebViewRenderer OpenTradingChart()
        {
            SetChartTrading(true);
            return OpenChart("EURUSD");
        }

        private static void SetChartTrading(bool on)
        {
            Phone.InvokeOnMainThread(() =>
            {
                // The flag is read when the chart tab is built, so the old page is dropped and tab
                // 1 replaced with a new one.
                App.IsChartTradingEnabled = on;
                VertexAppManager.Instance.WebChartPage = null;
                VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();
            });
        }

        /// <summary>
        /// Opens the symbol's chart from its quote row's options; returns the chart's renderer once the chart script
        /// has the symbol's bars.
        /// </summary>
        private HybridWebViewRenderer OpenChart(string name)
        {
            // Quote rows are pairs of symbol id and symbol, matched by the symbol's name.
            Phone.InvokeOnMainThread(() => Ui.TapRow(VertexAppManager.Instance.QuoteViewModel.CurrentListView,
                row => row is KeyValuePair<long, Responses.MWSymbol> pair && pair.Value.Name == name));
            // The quote's options open as a popup page.
            app.WaitFor(() => Phone.VisiblePage is PopupLib.Popup.Base.BasePopup, "the quote's options");
            var label = Ui.Text("Chart");
            Phone.InvokeOnMainThread(() => Ui.Tap(Ui.Find<Button>(Phone.VisiblePage, b => b.Text == label)));
            // The chart page must have finished its own setup.
            app.WaitFor(() => Phone.VisiblePage is WebChartPage page && page.initialized, "the chart page");
            // The renderer of the page's hybrid web view, whose received data the tests read.
            var chart = Phone.InvokeOnMainThread(() => HybridWebViewRenderer.Of(Ui.Find<HybridWebView>(Phone.VisiblePage)));
            // History stays null until the chart has the symbol's bars.
            app.WaitFor(() => chart.History != null, "the chart's bars");
            return chart;
        }
    }
}
