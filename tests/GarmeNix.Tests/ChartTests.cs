using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xamarin.CommunityToolkit.Helpers;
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
                // Chart trading on, as the settings page's switch leaves it: the chart tab is built anew.
                Phone.InvokeOnMainThread(() =>
                {
                    App.IsChartTradingEnabled = true;
                    VertexAppManager.Instance.WebChartPage = null;
                    VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();
                });
                var web = OpenChart();
                // What the page sends to the chart script, as the web view's renderer receives it.
                MessagingCenter.Subscribe<WebChartPage, string>(this, "callback", (page, json) =>
                {
                    lock (sent)
                    {
                        sent.Add(JObject.Parse(json));
                    }
                });
                Assert.NotEmpty(JArray.Parse(History(web, "EURUSD", "60")));
                var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Select(p => p.Id).ToList());
                Phone.InvokeOnMainThread(() =>
                {
                    var cells = Ui.Find<CustomControls.ChartTradingCells>(Phone.VisiblePage);
                    Ui.Find<Entry>(cells).Text = "0.1";
                    Ui.Tap(Ui.Find<Button>(cells, b => b.Text == LocalizationResourceManager.Current.GetValue("BUY")));
                });
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Any(p => p.PosSymbol.Name == "EURUSD" && p.Amount == 0.1m && !before.Contains(p.Id)), "the position bought from the chart");
                var position = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.First(p => p.PosSymbol.Name == "EURUSD" && !before.Contains(p.Id)));
                app.WaitFor(() => Sent(sent).Any(m => (string)m["ticketId"] == position.Id.ToString() && (int)m["type"] == 1), "the position's line on the chart");

                // The stop-loss line dragged 50 pips under the bid; the confirmation is answered Yes.
                var stopLoss = Phone.InvokeOnMainThread(() =>
                {
                    var step = position.PosSymbol.PipValue * position.PosSymbol.TickPip;
                    return Math.Round((position.PosSymbol.BidWithSpread - 0.0050m) / step) * step;
                });
                Phone.QueueAnswer(Phone.InvokeOnMainThread(() => LocalizationResourceManager.Current.GetValue("Yes")));
                Phone.InvokeOnMainThread(() => web.WebChartPage.NewSLTPOrder(position.Id.ToString(), stopLoss.ToString(CultureInfo.InvariantCulture)));
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Any(o => o.Sl == stopLoss && o.OpenPrice == 0), "the stop-loss order");
                app.WaitFor(() => Sent(sent).Any(m => ((string)m["ticketId"]).StartsWith("SL-") && (decimal)m["price"] == stopLoss), "the stop-loss line on the chart");
            }
            finally
            {
                MessagingCenter.Unsubscribe<WebChartPage, string>(this, "callback");
                Phone.InvokeOnMainThread(() =>
                {
                    App.IsChartTradingEnabled = false;
                    VertexAppManager.Instance.WebChartPage = null;
                    VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();
                });
            }
        }

        [Fact]
        public void NonNumericChartAmountIsFlaggedAndNotSent()
        {
            app.LogIn("demo", "demo");
            var web = OpenChart();
            Assert.NotEmpty(JArray.Parse(History(web, "EURUSD", "60")));
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count);
            Phone.InvokeOnMainThread(() =>
            {
                var chart = web.WebChartPage.ChartViewModel;
                chart.Amount = "1,5x";
                Assert.True(chart.HasAmountError);
                chart.BuyCommand.Execute(null);
            });
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(before, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Count));
        }

        private static List<JObject> Sent(List<JObject> sent)
        {
            lock (sent)
            {
                return sent.ToList();
            }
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
