using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// J37–J38: the price chart and trading from it. The chart script and the web view's renderer are the
    /// phone's part; a test calls the page as the renderer hands on the script's calls
    /// (HybridWebView.WebChartPage), and reads what the page sends back to the script.
    /// </summary>
    [Collection("App")]
    public class ChartTests
    {
        private readonly AppFixture app;

        public ChartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void ChartTabGivesTheScriptTheSymbolsBarsAndLiveBar()
        {
            app.LogIn("demo", "demo");
            var web = OpenChart();
            var symbol = Phone.InvokeOnMainThread(() => web.WebChartPage.SymbolName);
            Assert.Contains("index.html?symbol=" + symbol + "&", Phone.InvokeOnMainThread(() => web.Uri));

            var json = History(web, symbol, "60");
            var bars = JArray.Parse(json);
            Assert.NotEmpty(bars);
            Assert.All(bars, bar => Assert.True((decimal)bar["high"] >= (decimal)bar["low"]));

            var bid = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(s => s.Name == symbol).Bid);
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(s => s.Name == symbol).Bid != bid, "a new price");
            app.WaitFor(() => (decimal)JObject.Parse(web.WebChartPage.GetLiveBar())["close"] == VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(s => s.Name == symbol).Bid, "the live bar at the new price");
        }

        [Fact]
        public void BuyFromTheChartThenDragAStopLossOntoIt()
        {
            app.LogIn("demo", "demo");
            var sent = new List<JObject>();
            try
            {
                var web = OpenTradingChart(sent);
                var position = BuyFromTheChart();
                app.WaitFor(() => Sent(sent).Any(m => (string)m["ticketId"] == position.Id.ToString() && (int)m["type"] == 1), "the position's line on the chart");

                // The stop-loss line dragged 50 pips under the bid; the confirmation is answered Yes.
                var stopLoss = Phone.InvokeOnMainThread(() => Math.Round((position.PosSymbol.BidWithSpread - 0.0050m) / Tick(position.PosSymbol)) * Tick(position.PosSymbol));
                Phone.QueueAnswer(Ui.Text("Yes"));
                Phone.InvokeOnMainThread(() => web.WebChartPage.NewSLTPOrder(position.Id.ToString(), stopLoss.ToString(CultureInfo.InvariantCulture)));
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Sl == stopLoss && o.OpenPrice == 0), "the stop-loss order");
                app.WaitFor(() => Sent(sent).Any(m => ((string)m["ticketId"]).StartsWith("SL-") && (decimal)m["price"] == stopLoss), "the stop-loss line on the chart");
            }
            finally
            {
                CloseTradingChart();
            }
        }

        [Fact]
        public void DragALimitOrderLineMovesItsPrice()
        {
            app.LogIn("demo", "demo");
            var sent = new List<JObject>();
            try
            {
                var web = OpenTradingChart(sent);
                var last = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Select(o => o.Id).DefaultIfEmpty(0).Max());
                Phone.InvokeOnMainThread(() =>
                {
                    var symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(x => x.Name == "EURUSD");
                    var at = Math.Floor((symbol.AskWithSpread - symbol.LimitOffsetValue) / Tick(symbol)) * Tick(symbol) - 50 * Tick(symbol);
                    typeof(ClientSession).GetMethod("newLimitOrder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(VertexAppManager.Instance.ClientService,
                        new object[] { symbol.Id, 1, "0.1", at.ToString(CultureInfo.InvariantCulture), "", "", VertexAppManager.Instance.DataBuffer.LastTickTime, symbol.LastQuoteTime, "", "" });
                });
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Id > last && o.TransType == "LO"), "the buy limit");
                var order = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.First(o => o.Id > last && o.TransType == "LO"));
                app.WaitFor(() => Sent(sent).Any(m => (string)m["ticketId"] == order.Id.ToString() && (decimal)m["price"] == order.OpenPrice), "the order's line on the chart");

                // The order's line dragged 10 ticks lower; the confirmation is answered Yes.
                var price = order.OpenPrice - 10 * Tick(order.OrderSymbol);
                Phone.QueueAnswer(Ui.Text("Yes"));
                Phone.InvokeOnMainThread(() => web.WebChartPage.UpdateOrder(order.Id.ToString(), price.ToString(CultureInfo.InvariantCulture)));
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Id == order.Id && o.OpenPrice == price), "the order at the line's price");
                app.WaitFor(() => Sent(sent).Any(m => (string)m["ticketId"] == order.Id.ToString() && (int)m["action"] == 0 && (decimal)m["price"] == price), "the line redrawn there");
            }
            finally
            {
                CloseTradingChart();
            }
        }

        [Fact]
        public void DragThePositionLineAndTheTakeProfitLine()
        {
            app.LogIn("demo", "demo");
            var sent = new List<JObject>();
            try
            {
                var web = OpenTradingChart(sent);
                var position = BuyFromTheChart();
                var tick = Tick(position.PosSymbol);
                var yes = Ui.Text("Yes");

                // The position line dragged 50 pips over the bid: a buy's take-profit order.
                var takeProfit = Phone.InvokeOnMainThread(() => Math.Round((position.PosSymbol.BidWithSpread + 0.0050m) / tick) * tick);
                Phone.QueueAnswer(yes);
                Phone.InvokeOnMainThread(() => web.WebChartPage.NewSLTPOrder(position.Id.ToString(), takeProfit.ToString(CultureInfo.InvariantCulture)));
                app.WaitFor(() => Sent(sent).Any(m => ((string)m["ticketId"]).StartsWith("TP-") && (decimal)m["price"] == takeProfit), "the take-profit line");
                var order = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.First(o => o.ManagedTktid == position.Id.ToString()));

                // The take-profit line dragged 10 ticks higher: the order's take-profit moves, and the position's with it.
                takeProfit += 10 * tick;
                Phone.QueueAnswer(yes);
                Phone.InvokeOnMainThread(() => web.WebChartPage.UpdateOrder("TP-" + order.Id, takeProfit.ToString(CultureInfo.InvariantCulture)));
                app.WaitFor(() => order.Tp == takeProfit && position.TPValues == VFXUtils.SetPrice(takeProfit, position.PosSymbol), "the position's new take-profit");

                // The position line, now managed, dragged 50 pips under the bid: the code makes it the same order's stop-loss.
                var stopLoss = Phone.InvokeOnMainThread(() => Math.Round((position.PosSymbol.BidWithSpread - 0.0050m) / tick) * tick);
                Phone.QueueAnswer(yes);
                Phone.InvokeOnMainThread(() => web.WebChartPage.NewSLTPOrder(position.Id.ToString(), stopLoss.ToString(CultureInfo.InvariantCulture)));
                app.WaitFor(() => order.Sl == stopLoss && order.Tp == takeProfit && position.SLValues == VFXUtils.SetPrice(stopLoss, position.PosSymbol), "the stop-loss on the same order");
            }
            finally
            {
                CloseTradingChart();
            }
        }

        [Fact]
        public void NonNumericChartAmountIsFlaggedAndNotSent()
        {
            app.LogIn("demo", "demo");
            var web = OpenChart();
            Assert.NotEmpty(JArray.Parse(History(web, "EURUSD", "60")));
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count);
            var message = "toast: " + Ui.Text("InvalidAmount");
            using (var printed = new Printed())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    var chart = web.WebChartPage.ChartViewModel;
                    chart.Amount = "1,5x";
                    Assert.True(chart.HasAmountError);
                    chart.BuyCommand.Execute(null);
                });
                app.WaitFor(() => printed.Has(message), "the invalid amount toast");
            }
            Assert.Equal(before, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count));
        }

        private static List<JObject> Sent(List<JObject> sent)
        {
            lock (sent)
            {
                return sent.ToList();
            }
        }

        private static decimal Tick(Responses.MWSymbol symbol) => symbol.PipValue * symbol.TickPip;

        /// <summary>
        /// Buys 0.1 EURUSD with the chart's amount box and BUY button; returns the position it opened.
        /// </summary>
        private Responses.OpenPosition BuyFromTheChart()
        {
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Select(p => p.Id).ToList());
            Phone.InvokeOnMainThread(() =>
            {
                var cells = Ui.Find<CustomControls.ChartTradingCells>(Phone.VisiblePage);
                Ui.Find<Entry>(cells).Text = "0.1";
                Ui.Tap(Ui.Find<Button>(cells, b => b.Text == Ui.Text("BUY")));
            });
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Any(p => p.PosSymbol.Name == "EURUSD" && p.Amount == 0.1m && !before.Contains(p.Id)), "the position bought from the chart");
            return Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.First(p => p.PosSymbol.Name == "EURUSD" && !before.Contains(p.Id)));
        }

        /// <summary>
        /// Turns chart trading on, as the settings page's switch leaves it (the chart tab is built anew), shows
        /// the chart on EURUSD and records what the page sends to the chart script, as the renderer receives it.
        /// </summary>
        private HybridWebView OpenTradingChart(List<JObject> sent)
        {
            SetChartTrading(true);
            var web = OpenChart();
            MessagingCenter.Subscribe<WebChartPage, string>(this, "callback", (page, json) =>
            {
                lock (sent)
                {
                    sent.Add(JObject.Parse(json));
                }
            });
            Assert.NotEmpty(JArray.Parse(History(web, "EURUSD", "60")));
            return web;
        }

        private void CloseTradingChart()
        {
            MessagingCenter.Unsubscribe<WebChartPage, string>(this, "callback");
            SetChartTrading(false);
        }

        private static void SetChartTrading(bool on)
        {
            Phone.InvokeOnMainThread(() =>
            {
                App.IsChartTradingEnabled = on;
                VertexAppManager.Instance.WebChartPage = null;
                VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();
            });
        }

        /// <summary>
        /// Shows the chart tab, as its tab or the menu does; returns its web view once the page has set it up.
        /// </summary>
        private HybridWebView OpenChart()
        {
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[1]);
            app.WaitFor(() => Phone.VisiblePage is WebChartPage page && page.initialized, "the chart page");
            return Phone.InvokeOnMainThread(() => Ui.Find<HybridWebView>(Phone.VisiblePage));
        }

        /// <summary>
        /// The chart script's request for the last day's bars of a symbol, made off the main thread as the
        /// renderer makes it.
        /// </summary>
        private static string History(HybridWebView web, string symbol, string resolution)
        {
            var to = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Task.Run(() => web.WebChartPage.SetChartHistory(symbol + "#*#" + (to - 86400) + "#*#" + to + "#*#1", resolution)).Result;
        }
    }
}
