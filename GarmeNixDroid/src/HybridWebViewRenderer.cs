// Stand-in for the Android head's HybridWebView renderer and the chart script it loads (index.html): when a
// HybridWebView with its WebChartPage gets its Uri, does what the script does through the renderer's bridge to the
// page's methods (the last day's bars on load, the live bar and the order lines after each tick, a dropped line
// handed on), and prints what it got, as the phone prints. It draws nothing.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xamarin.Forms;

namespace GarmeNix.Droid
{
    /// <summary>
    /// The renderer of one HybridWebView and the chart script its Uri loads.
    /// </summary>
    public class HybridWebViewRenderer
    {
        static readonly ConditionalWeakTable<HybridWebView, HybridWebViewRenderer> Renderers = new ConditionalWeakTable<HybridWebView, HybridWebViewRenderer>();
        readonly HybridWebView web;
        MWSymbol symbol;

        /// <summary>
        /// The bars the page gave for the last day (JSON), the live bar after the last tick (JSON) and the order
        /// lines then (JSON, empty with chart trading off).
        /// </summary>
        public string History { get; private set; }

        public string LiveBar { get; private set; }

        public string Lines { get; private set; }

        HybridWebViewRenderer(HybridWebView web)
        {
            this.web = web;
            web.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(HybridWebView.Uri) && web.WebChartPage != null)
                {
                    Load();
                }
            };
        }

        /// <summary>
        /// Installs the renderer: each HybridWebView of a page the phone shows gets one, as the platform makes it.
        /// </summary>
        public static void Install()
        {
            Phone.PageShown += Attach;
        }

        /// <summary>
        /// The renderer of this web view, once its page has been shown.
        /// </summary>
        public static HybridWebViewRenderer Of(HybridWebView web)
        {
            return Renderers.TryGetValue(web, out var renderer) ? renderer : null;
        }

        static void Attach(Element element)
        {
            if (element is HybridWebView web && !Renderers.TryGetValue(web, out _))
            {
                Renderers.Add(web, new HybridWebViewRenderer(web));
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Attach(child);
            }
        }

        /// <summary>
        /// The script's load: asks for the Uri's symbol's bars of the last day at the Uri's interval (else hourly),
        /// off the main thread as the bridge calls; then follows the chart symbol's ticks.
        /// </summary>
        void Load()
        {
            var page = web.WebChartPage;
            var query = web.Uri.Substring(web.Uri.IndexOf('?') + 1).Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            var resolution = query.TryGetValue("interval", out var interval) ? interval : "60";
            var to = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Task.Run(() =>
            {
                History = page.SetChartHistory(query["symbol"] + "#*#" + (to - 86400) + "#*#" + to + "#*#1", resolution);
                var bars = string.IsNullOrEmpty(History) ? new JArray() : JArray.Parse(History);
                Phone.Print("chart " + query["symbol"] + " " + resolution + ": " + bars.Count + " bars" + (bars.Count > 0 ? ", last " + bars.Last.ToString(Formatting.None) : ""));
                if (symbol != null)
                {
                    symbol.PropertyChanged -= OnTick;
                }
                symbol = page.ChartViewModel.Symbol;
                if (symbol != null)
                {
                    symbol.PropertyChanged += OnTick;
                }
            });
        }

        /// <summary>
        /// After a tick of the chart symbol, the script asks for the live bar and the order lines; a web view whose
        /// page has left the app is gone with its renderer.
        /// </summary>
        void OnTick(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MWSymbol.BidWithSpread))
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = web.WebChartPage;
                if (page.Parent == null)
                {
                    ((MWSymbol)sender).PropertyChanged -= OnTick;
                    return;
                }
                LiveBar = page.GetLiveBar();
                Lines = page.SyncOrderPos();
                Phone.Print("chart " + page.SymbolName + " live bar " + LiveBar + ", lines " + Lines);
            });
        }

        /// <summary>
        /// Drops the chart's line of this ticket at a price, as the script hands a drop on: a position's line to
        /// NewSLTPOrder, an order's line (or its SL-/TP- line) to UpdateOrder; with no price (the line's close
        /// button) the position is closed or the order cancelled. A line the chart does not hold is not dropped.
        /// </summary>
        public void Drop(string ticketId, decimal? price)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var page = web.WebChartPage;
                var line = string.IsNullOrEmpty(Lines) ? null : JArray.Parse(Lines).FirstOrDefault(l => (string)l["ticketId"] == ticketId);
                if (line == null)
                {
                    return;
                }
                Phone.Print("chart line " + ticketId + " dropped " + (price == null ? "off the chart" : "at " + price));
                var position = (int)line["type"] == 1;
                if (price == null)
                {
                    if (position)
                    {
                        page.ClosePosition(ticketId);
                    }
                    else
                    {
                        page.CancelOrder(ticketId);
                    }
                }
                else if (position)
                {
                    page.NewSLTPOrder(ticketId, price.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    page.UpdateOrder(ticketId, price.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            });
        }
    }
}
