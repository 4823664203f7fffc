/*
 * Hosts a trading chart in a web view and keeps it in step with the app's positions and pending
 * orders. Init loads the chart page with the symbol, server time zone, theme and language in its
 * query string, then subscribes to the position and pending-order buffers so that each add, remove
 * or reset becomes a ChartOrderData JSON command on the "callback" message. String-returning
 * methods supply history bars, the live bar, symbol search results and the full line list as JSON.
 * Drag, cancel and close requests on chart lines are checked against the symbol's offsets and tick
 * size, confirmed in a dialog, then sent to the client service; a rejected line is redrawn at its
 * stored price. LinesCount and DrawnLines are shared by all drawing paths and hold drawn lines to
 * a cap of 20, and ChartViewModel.Symbol is the symbol whose bid changes feed the live bar.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeNix.Responses;
using GarmeNix.CustomControls;
using GarmeNix.ViewsModels;

namespace GarmeNix
{
    public partial class WebChartPage : ContentPage
    {
        /// <summary>
        /// Number of lines counted toward the 20-line cap. Add handlers raise it, removals lower it
        /// only when the ID is found in DrawnLines, and SetSymbol, SyncOrderPos and a positions
        /// reset set it back to 0.
        /// </summary>
        public int LinesCount;
        /// <summary>
        /// Plain IDs, with no SL- or TP- prefix, of the lines counted as drawn. SyncOrderPos adds
        /// an order's ID once for its SL line and again for its TP line, so an ID can appear twice,
        /// and a removal takes out only the first match.
        /// </summary>
        public List<string> DrawnLines = new List<string>();
        /// <summary>
        /// Replaced on each SetChartHistory call, which then blocks on its Task.Result. The history
        /// result has to be set on the instance current at that moment for the call to return.
        /// </summary>
        public TaskCompletionSource<string> tcs;
        /// <summary>
        /// Symbol name put into the chart URI, or "N/A" when the parameterless constructor finds no
        /// usable symbol.
        /// </summary>
        public string SymbolName;
        /// <summary>
        /// Set by the parameterless constructor and by Init2. The constructor that takes an
        /// MWSymbol leaves it unset.
        /// </summary>
        public MWSymbol ChartSymbol;
        /// <summary>
        /// Copy of the flag SetChartHistory passes to LoadData. It is true only after a call that
        /// attached a new symbol.
        /// </summary>
        public bool GetHalfTick;
        /// <summary>
        /// Set by Init and Init2. It stops Init from running twice and lets SetSymbol message the
        /// chart.
        /// </summary>
        public bool initialized = false;
        /// <summary>
        /// Until this is true, bid changes on the attached symbol do not update the live bar.
        /// </summary>
        public bool IsReady { get; set; }
        public bool FirstTimeAfterLogin = true; 
        #region VFX
        /// <summary>
        /// Registers the page with its view model and the app manager so other code can reach it,
        /// reads whether chart trading is on, and picks the starting symbol.
        /// </summary>
        public WebChartPage()
        {
            DrawnLines = new List<string>();
            InitializeComponent();
            // ChartViewModel casts BindingContext to WebChartViewModel, so this line needs
            // InitializeComponent to have set a binding context of that type. Otherwise the
            // property is null and this assignment throws.
            ChartViewModel.ChartPage = this;
            VertexAppManager.Instance.WebChartPage = this;
            // Only the stored text "true", in any letter case, turns chart trading on. A missing
            // preference or any other value leaves drawing off.
            ChartViewModel.EnableDrawing = string.Equals(App.ReadPreferences("IsChartTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase);

            // The saved symbol is tried first, then the first displayed type 1 symbol, then any
            // used type 1 symbol. With none of these, the name becomes "N/A" and nothing is saved.
            string SymbolID = App.ReadPreferences("ChartSymbol");
            MWSymbol symbol;
            if (string.IsNullOrEmpty(SymbolID))
            {
                symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsDisplay && x.IsUsed);
            }
            else
            {
                // The saved preference is a string, so the match compares each symbol's Id in
                // string form. The symbol must also still be marked as used.
                symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Id.ToString() == SymbolID && x.IsUsed);
            }
            if (symbol == null)
            {
                // When no ID was saved, this repeats the query already run above, so the next real
                // fallback is the one that drops IsDisplay.
                symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsDisplay && x.IsUsed);
            }
            if (symbol == null)
            {
                symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsUsed);
            }
            if (symbol == null)
            {
                // ChartSymbol stays null here. Init will still build a URI with symbol=N/A, and
                // SetChartHistory answers that name with an empty JSON array.
                SymbolName = "N/A";
                return;
            }
            SymbolName = symbol.Name;
            ChartSymbol = symbol;
            // Saving both the ID and the name lets Init2 restore the symbol later, first by ID and
            // then by name.
            App.SavePreferences("ChartSymbol", symbol.Id.ToString());
            App.SavePreferences("ChartSymbolName", SymbolName);
        }
        /// <summary>
        /// Called each time a chart URI is built, so a change to ServerGmt shows up on the next
        /// Init or Init2.
        /// </summary>
        private string GetGMTString()
        {
            // The server GMT offset in hours is mapped to an IANA zone for the chart. An unlisted
            // offset falls back to Asia/Jerusalem.
            switch (VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt)
            {
                case -10: return "Pacific/Honolulu";
                case -8: return "America/Los_Angeles";
                case -7: return "America/Phoenix";
                case -6: return "America/Chicago";
                case -5: return "America/New_York";
                case -4: return "America/Caracas";
                case -3: return "America/Argentina/Buenos_Aires";
                case -2: return "America/Sao_Paulo";
                case 0: return "Europe/London";
                case 1: return "Europe/Zurich";
                case 2: return "Asia/Jerusalem";
                case 3: return "Asia/Riyadh";
                // Cases are matched by exact equality, so a fractional offset maps only when
                // ServerGmt holds exactly that value. For example, 5.75 falls through to the
                // default.
                case 3.5: return "Asia/Tehran";
                case 4: return "Asia/Dubai";
                case 5: return "Asia/Ashkhabad";
                case 5.5: return "Asia/Kolkata";
                case 6: return "Asia/Almaty";
                case 7: return "Asia/Bangkok";
                case 8: return "Asia/Hong_Kong";
                case 9: return "Asia/Tokyo";
                case 10: return "Australia/Brisbane";
                case 10.5: return "Australia/Adelaide";
                case 11: return "Australia/Sydney";
                case 13: return "Pacific/Auckland";
                case 13.45: return "Pacific/Chatham";
                default: return "Asia/Jerusalem"; // GMT 2
            }
        }
        /// <summary>
        /// Uses the given symbol as it is, with no lookup in the symbol buffer and no IsUsed check.
        /// Symbol must not be null, since its Name is read at once, and ChartSymbol is not set
        /// here.
        /// </summary>
        public WebChartPage(MWSymbol Symbol)
        {
            DrawnLines = new List<string>();
            InitializeComponent();
            ChartViewModel.ChartPage = this;
            VertexAppManager.Instance.WebChartPage = this;
            ChartViewModel.EnableDrawing = string.Equals(App.ReadPreferences("IsChartTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase);
            SymbolName = Symbol.Name;
            App.SavePreferences("ChartSymbol", Symbol.Id.ToString());
            App.SavePreferences("ChartSymbolName", SymbolName);
        }
        /// <summary>
        /// Builds a new StackLayout around the existing hybridWebView and makes it the page
        /// content. It is posted to the main thread so it can be called from any thread, and each
        /// call moves the same web view into a fresh layout.
        /// </summary>
        public void DrawGUI()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var stackLayout = new StackLayout();
                Content = stackLayout;
                stackLayout.Spacing = 0;
                stackLayout.Margin = 0;
                stackLayout.Margin = new Thickness(0);
                stackLayout.Children.Add(hybridWebView);
                // The trading cells row goes under the chart only when chart trading is enabled at
                // the time DrawGUI runs.
                if (ChartViewModel.EnableDrawing)
                {
                    stackLayout.Children.Add(new ChartTradingCells());
                }
                stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            });
        }
        /// <summary>
        /// Asks the chart to save its state every time the page leaves the screen, before the base
        /// handler runs.
        /// </summary>
        protected override void OnDisappearing()
        {
            SaveChart();
            base.OnDisappearing();
        }

        /// <summary>
        /// Sends a save command with no real ticket. The action value is 4, the position of
        /// SaveChart in ActionEnum, which starts from Add at 0.
        /// </summary>
        public void SaveChart()
        {
            ChartOrderData data = new ChartOrderData
            {
                ticketId = "ticketId",
                action = (int)ActionEnum.SaveChart
            };
            // Commands to the chart go out as JSON text on the "callback" message with this page
            // as the sender. CallbackFromJS is the one place that calls the script directly.
            MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Init runs on every appearance, and its initialized guard means only the first call
            // does any work.
            Init();
        }
        public void Init()
        {
            // Guarded so that reappearing doesn't rebuild the web view or subscribe to the buffer
            // events a second time.
            if (!initialized)
            {
                string theme;
                // The theme is read once, when the URI is built. Later theme changes take effect
                // only when Init2 rebuilds the URI.
                if (Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    theme = "dark";
                }
                else
                {
                    theme = "light";
                }
                string Lang;
                // Only Arabic is passed through, and every other language loads the chart in
                // English. ToLower throws if SelectedLanguage is null.
                if (VertexAppManager.Instance.SelectedLanguage.ToLower() == "ar")
                {
                    Lang = VertexAppManager.Instance.SelectedLanguage.ToLower();
                }
                else
                {
                    Lang = "en";
                }
                hybridWebView.WebChartPage = this;
                // For example, with symbol ABC, a server offset of 3 and a dark theme, this gives
                // index.html?symbol=ABC&timezone=Asia/Riyadh&theme=dark&lang=en.
                hybridWebView.Uri = "index.html?symbol=" +
                    SymbolName + "&timezone=" + GetGMTString() + "&theme=" + theme + "&lang=" + Lang;
                // Messages from the script reach CallbackFromJS through this registration.
                hybridWebView.RegisterAction(CallbackFromJS);
                hybridWebView.VerticalOptions = LayoutOptions.FillAndExpand;
                hybridWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
                DrawGUI();
                // The buffer handlers are attached only here. Init2 rebuilds the view without
                // adding them.
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.CollectionChanged += PositionsBuffers_CollectionChanged;
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.CollectionChanged += PendingOrdersBuffer_CollectionChanged;
                initialized = true;
            }
        }
        /// <summary>
        /// Rebuilds the chart URI with an interval parameter. Unlike Init, it runs on every call,
        /// re-reads the symbol from preferences, and does not subscribe to the buffers.
        /// </summary>
        public void Init2(string interval)
        {
            initialized = true;
            string theme;
            if (Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                theme = "dark";
            }
            else
            {
                theme = "light";
            }
            string Lang;
            if (VertexAppManager.Instance.SelectedLanguage.ToLower() == "ar")
            {
                Lang = "ar";
            }
            else
            {
                Lang = "en";
            }
            // Only the constructors write ChartSymbolName, while SetSymbol and SetChartHistory
            // update just the ChartSymbol ID. The saved name can therefore be older than the saved
            // ID, which is why the ID lookup below takes precedence.
            SymbolName = App.ReadPreferences("ChartSymbolName");
            string id = App.ReadPreferences("ChartSymbol");
            // This assumes ChartSymbol was saved as a long ID. If the lookup fails, ChartSymbol is
            // null and the saved symbol name is used instead.
            if (!long.TryParse(id, out long symbolId) || !VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(symbolId, out ChartSymbol))
            {
                ChartSymbol = null;
            }
            hybridWebView.WebChartPage = this;
            // If the saved ID resolves, that symbol's name is used. If not, the saved name is
            // used, and if that is null too, "N/A".
            hybridWebView.Uri = "index.html?symbol=" +
                (ChartSymbol?.Name ?? SymbolName ?? "N/A") + "&timezone=" + GetGMTString() + "&theme=" + theme + "&lang=" + Lang + "&interval=" + interval;
            hybridWebView.RegisterAction(CallbackFromJS);
            hybridWebView.VerticalOptions = LayoutOptions.FillAndExpand;
            hybridWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            DrawGUI();
        }
        /// <summary>
        /// Switches the chart to another symbol by saving its ID and messaging the chart.
        /// LinesCount is reset, but DrawnLines keeps its IDs.
        /// </summary>
        public void SetSymbol(MWSymbol Symbol, bool ForceRebuild = true)
        {
            if (Symbol == null)
            {
                return;
            }
            // Redraw is skipped only when the same symbol is already shown and ForceRebuild is
            // false.
            if (ChartViewModel.Symbol != null && ChartViewModel.Symbol == Symbol && !ForceRebuild)
            {
                return;
            }
            App.SavePreferences("ChartSymbol", Symbol.Id.ToString());
            SymbolName = Symbol.Name;
            LinesCount = 0;
            if (initialized)
            {
                // Before Init has run there is no chart to message, so only the saved preference
                // and name change.
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(Symbol.Name));
            }
        }
        /// <summary>
        /// Keeps order lines in step with the pending-order buffer. Only the first item of NewItems
        /// or OldItems is handled, so a change that carries several orders draws or removes one
        /// line.
        /// </summary>
        private void PendingOrdersBuffer_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!ChartViewModel.EnableDrawing) 
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // New lines stop being drawn once 20 are counted. Removing a line frees its slot
                // only if its ID is in DrawnLines.
                if (LinesCount >= 20)
                {
                    return;
                }
                var order = new PendingOrder();
                order = (PendingOrder)e.NewItems[0];
                // Market, close and DL orders, and orders for any other symbol, are never drawn.
                if (order.TransType == "Market Order" || order.TransType == "Close" ||
                     order.TransType == "DL" || ChartViewModel.Symbol == null ||
                    order.OrderSymbol.Name != ChartViewModel.Symbol.Name)
                {
                    return;
                }
                if (order.OpenPrice != decimal.Zero)
                {
                    // action 0 is Add and type 0 is an order line, matching the ActionEnum and
                    // TypeEnum values. The ticket is the plain order ID, which later drag and
                    // cancel calls use to find the order.
                    var data = new ChartOrderData
                    {
                        ticketId = order.Id.ToString(),
                        action = 0,
                        type = 0,
                        price = order.OpenPrice,
                        text = string.Format("{0} #{1}", order.ChartOrderDesc, order.Id),
                        color = GetHexString(order.ChartColor)
                    };
                    LinesCount++;
                    DrawnLines.Add(order.Id.ToString());
                    MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
                }
                else
                {
                    // Orders with no open price are manage orders and are drawn as separate SL and
                    // TP lines. These don't count toward the limit.
                    if (order.Sl != decimal.Zero)
                    {
                        var data1 = new ChartOrderData
                        {
                            ticketId = "SL-" + order.Id.ToString(),
                            action = 0,
                            type = 0,
                            price = order.Sl,
                            text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["STOPLOSS"],
                                LocalizationResourceManager.Current["At"], order.Sl, order.Id),
                            color = "#008080"
                        };
                        MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data1));
                    }
                    if (order.Tp != decimal.Zero)
                    {
                        var data1 = new ChartOrderData
                        {
                            ticketId = "TP-" + order.Id.ToString(),
                            action = 0,
                            type = 0,
                            price = order.Tp,
                            text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["TAKEPROFIT"],
                                LocalizationResourceManager.Current["At"], order.Tp, order.Id),
                            color = "#097C08"
                        };
                        MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data1));
                    }
                }


            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var pos = new PendingOrder();
                pos = (PendingOrder)e.OldItems[0];
                // Removals are filtered the same way as adds, so a removed order for another
                // symbol sends nothing.
                if (pos.TransType == "Market Order" || pos.TransType == "Close" ||
                    pos.TransType == "DL" || ChartViewModel.Symbol == null ||
                   pos.OrderSymbol.Name != ChartViewModel.Symbol.Name)
                {
                    return;
                }
                if (pos.OpenPrice != decimal.Zero)
                {
                    var data = new ChartOrderData
                    {
                        ticketId = pos.Id.ToString(),
                        action = 2,
                        type = 0,
                        price = pos.OpenPrice,
                        text = string.Format("{0} #{1}", pos.ChartOrderDesc, pos.Id),
                        color = GetHexString(pos.ChartColor)
                    };
                    string line = DrawnLines.FirstOrDefault(a => a == pos.Id.ToString());
                    if (line != null)
                    {
                        DrawnLines.Remove(line);
                        LinesCount--;
                    }
                    MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
                }
                else
                {
                    // For a manage order, both SL and TP removal commands are sent even when one
                    // of those prices is zero and no line was drawn for it.
                    var data = new ChartOrderData
                    {
                        ticketId = "SL-" + pos.Id.ToString(),
                        action = 2,
                        type = 0,
                        price = pos.Sl,
                        text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["STOPLOSS"],
                            LocalizationResourceManager.Current["At"], pos.FormattedStopLoss, pos.Id),
                        color = "#008080"
                    };
                    MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));

                    data = new ChartOrderData
                    {
                        ticketId = "TP-" + pos.Id.ToString(),
                        action = 2,
                        type = 0,
                        price = pos.Tp,
                        text = string.Format("{0} {1}  {2} #{3}", LocalizationResourceManager.Current["TAKEPROFIT"],
                            LocalizationResourceManager.Current["At"], pos.FormattedTakeProfit, pos.Id),
                        color = "#097C08"
                    };
                    // The order ID is looked up once for the pair, so LinesCount drops by at most
                    // one here.
                    string line = DrawnLines.FirstOrDefault(a => a == pos.Id.ToString());
                    if (line != null)
                    {
                        DrawnLines.Remove(line);
                        LinesCount--;
                    }
                    MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // action 3 is RemoveAll. Unlike the positions reset, this keeps DrawnLines and
                // LinesCount as they are.
                var data = new ChartOrderData
                {
                    ticketId = "ticketId",
                    action = (int)ActionEnum.RemoveAll
                };
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            }
        }

        /// <summary>
        /// Keeps position lines in step with the positions buffer. Positions are matched to the
        /// chart by SymbolId, while orders are matched by symbol name.
        /// </summary>
        private void PositionsBuffers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!ChartViewModel.EnableDrawing )
            { 
                return; 
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (LinesCount >= 20)
                {
                    return;
                }
                var pos = new OpenPosition();
                pos = (OpenPosition)e.NewItems[0];
                // When no symbol is attached yet, or the position is for another symbol, nothing
                // is drawn and the count is unchanged.
                if (ChartViewModel.Symbol == null || pos.SymbolId != ChartViewModel.Symbol.Id)
                {
                    return;
                }
                // type 1 marks a position line, which NewSLTPOrder and ClosePosition act on by
                // this plain position ID.
                var data = new ChartOrderData
                {
                    ticketId = pos.Id.ToString(),
                    action = 0,
                    type = 1,
                    price = pos.OpenPrice,
                    text = string.Format("{0} #{1}", pos.ChartPosDesc, pos.Id),
                    color = GetHexString(pos.ChartColor)
                };
                LinesCount++;
                DrawnLines.Add(pos.Id.ToString());
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // The removal path has no symbol filter, so a remove command is sent for a
                // position on any symbol. The count changes only when its ID is in DrawnLines.
                var pos = new OpenPosition();
                pos = (OpenPosition)e.OldItems[0];
                var data = new ChartOrderData
                {
                    ticketId = pos.Id.ToString(),
                    action = 2,
                    type = 1,
                    price = pos.OpenPrice,
                    text = string.Format("{0} #{1}", pos.ChartPosDesc, pos.Id),
                    color = GetHexString(pos.ChartColor)
                };
                string line = DrawnLines.FirstOrDefault(a => a == pos.Id.ToString());
                if (line != null)
                {
                    DrawnLines.Remove(line);
                    LinesCount--;
                }
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clears every line on the chart and starts the count afresh, because the line
                // record is rebuilt from empty here.
                var data = new ChartOrderData
                {
                    ticketId = "ticketId",
                    action = (int)ActionEnum.RemoveAll
                };
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
                // A reset of positions also clears the record of drawn order lines.
                DrawnLines = new List<string>();
                LinesCount = 0;
            }
        }
        #endregion
        /// <summary>
        /// Null when BindingContext is not a WebChartViewModel. Almost every method here
        /// dereferences it without a check.
        /// </summary>
        public WebChartViewModel ChartViewModel => BindingContext as WebChartViewModel;

        public string SetPIP(string symbolName)
        {
            // Symbol names are matched without regard to case. The returned value is 10 raised to
            // the absolute pip location, so a PipLocation of -4 returns "10000". An unknown name
            // returns "0".
            var symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Name.ToUpper()
            == symbolName.ToUpper());
            if (symbol != null)
            {
                // Math.Pow works in double, and the result is turned into a string in the current
                // culture. A PipLocation of -2 gives "100", and 0 gives "1".
                return (Math.Pow(10, (double)Math.Abs(symbol.PipLocation)) * 1).ToString();
            }
            return "0";
        }
        
        public string SetChartHistory(string data, string resolution)
        {
            try
            {
                // At least four fields are needed. Fewer fields, or a time that does not parse as
                // an integer, throws, and the catch below turns that into "". For example,
                // ABC#*#from#*#to#*#1 has the right shape.
                string[] d = data.Split(new[] { "#*#" }, StringSplitOptions.None);
                var SymboleName = d[0];
                var EndTime = d[2];
                var StartTime = d[1];
                var IsFirstTime = d[3];

                // The fields arrive as symbol, from, to and a first-time flag, joined by "#*#".
                // The third field (the range end) is stored under the name StartDate and the
                // second under EndDate, so EndTime and StartTime end up holding formatted copies
                // of the same values they were parsed from.
                DateTimeOffset StartDate = DateTimeOffset.FromUnixTimeSeconds(Int64.Parse(EndTime));
                // Unix seconds are shifted to server time before formatting. The offset is in
                // hours and may be fractional, so it goes through minutes: an offset of 5.5 gives
                // 330 minutes. The int cast drops any fraction of a minute.
                StartDate = StartDate.AddMinutes((double)((int)(VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt * 60)));
                // In this custom format, "/" is the current culture's date separator, and no
                // offset is written. The string holds only the wall-clock time shifted by the
                // server offset.
                EndTime = StartDate.ToString("dd/MM/yyyy HH:mm");
                DateTimeOffset EndDate = DateTimeOffset.FromUnixTimeSeconds(Int64.Parse(StartTime));
                EndDate = EndDate.AddMinutes((double)((int)(VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt * 60)));
                StartTime = EndDate.ToString("dd/MM/yyyy HH:mm");

                // Times are parsed before this check, so a malformed request for "N/A" still ends
                // in the catch and returns "" rather than an empty array.
                if (SymboleName == "N/A")
                {
                    return JsonConvert.SerializeObject(new List<ChartData>());
                }
                int _Resolution;
                // This maps the chart script's resolution strings to the server's period codes, 1
                // through 9, from one minute up to one month. An unknown resolution falls back to
                // code 1, one-minute bars.
                switch (resolution)
                {
                    case "1":
                        _Resolution = 1;
                        break;
                    case "5":
                        _Resolution = 2;
                        break;
                    case "15":
                        _Resolution = 3;
                        break;
                    case "30":
                        _Resolution = 4;
                        break;
                    case "60":
                        _Resolution = 5;
                        break;
                    case "240":
                        _Resolution = 6;
                        break;
                    case "1D":
                        _Resolution = 7;
                        break;
                    case "1W":
                        _Resolution = 8;
                        break;
                    case "1M":
                        _Resolution = 9;
                        break;
                    default:
                        _Resolution = 1;
                        break;
                }
                // A new completion source is made for each history request, so only the newest one
                // gets a result. A caller still waiting on an older request stays blocked on the
                // task it already holds.
                tcs = new TaskCompletionSource<string>();
                // Names are compared without regard to case, and the symbol must be visible and
                // used. This is a stricter set of conditions than the constructor's IsDisplay
                // lookup.
                MWSymbol symble = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => string.Equals(x.Name, SymboleName, StringComparison.OrdinalIgnoreCase) && x.IsVisible && x.IsUsed);
                if (symble == null)
                {
                    // An unknown or hidden symbol is replaced by a placeholder named "N/A", so
                    // later live-bar and line calls see a symbol and do not treat it as null.
                    ChartViewModel.Symbol = new MWSymbol();
                    ChartViewModel.Symbol.Name = "N/A";
                    ChartViewModel.Symbol.IsVisible = false;
                    App.SaveInJournal($"Invalid Symbol Name for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return "";
                }
                // Only the ID is saved here. ChartSymbolName keeps whatever a constructor last
                // wrote.
                App.SavePreferences("ChartSymbol", symble.Id.ToString());
                // A flag of "1" means a fresh load for a new symbol. The handler on the old symbol
                // is removed first so price changes from the old symbol stop updating the live
                // bar.
                if (ChartViewModel.Symbol != null && IsFirstTime.Equals("1"))
                {
                    ChartViewModel.Symbol.PropertyChanged -= SymbolPricesChanged;
                    ChartViewModel.Symbol = null;
                }
                bool NotSymbol = false;
                // NotSymbol is true only when a symbol was just attached. It is passed to LoadData
                // and copied into GetHalfTick, so the live-bar state is rebuilt only on that first
                // load.
                if (ChartViewModel.Symbol == null)
                {
                    NotSymbol = true;
                    ChartViewModel.Symbol = symble;
                    // SymbolPricesChanged stays attached until a later first-time request for
                    // another symbol removes it above.
                    ChartViewModel.Symbol.PropertyChanged += SymbolPricesChanged;
                }
                // With no server connection the symbol is still attached, but no history is
                // requested and the chart gets an empty string, not a JSON array.
                if (!VertexAppManager.Instance.ClientService.IsConnectedToServer || !VertexAppManager.Instance.ClientService.IsConnected)
                {
                    return "";
                }
                GetHalfTick = NotSymbol;
                // The formatted strings are passed in the order the method received them, as
                // described above. The period code comes from the switch, so "240" becomes code 6.
                ChartViewModel.LoadData(symble, _Resolution, StartTime, EndTime, NotSymbol);
                // This blocks the calling thread until tcs is completed. Any path where the
                // history load never sets a result leaves the chart's history request waiting here
                // with no timeout.
                return tcs.Task.Result;
            }
            catch (Exception e)
            {
            }
            return "";
        }

        public string SetSymbolSearchData(string searchStr)
        {
            // Searches are refused only when the client is both disconnected and busy. Being
            // disconnected alone still searches the local symbol buffer.
            if (!VertexAppManager.Instance.ClientService.IsConnectedToServer && VertexAppManager.Instance.ClientService.IsBusy)
            {
                return "";
            }
            // Only used, visible symbols of type 1 are offered. The parent symbol's name is sent
            // as the result's type, and an empty string is sent when there is no parent.
            var symbols = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.Where(x => x.Name.ToUpper().Contains(searchStr.ToUpper()) && x.IsUsed && x.IsVisible && x.Type == 1).ToList();
            List<SymbolSearchData> _data = new List<SymbolSearchData>();
            foreach (var sym in symbols)
            {
                var _d = new SymbolSearchData();
                _d.symbol = sym.Name;
                _d.full_name = sym.Name;
                _d.description = sym.SymbolDesc;
                // Ticker and exchange are always sent empty. The chart receives only name,
                // description and parent-derived type.
                _d.ticker = "";
                _d.exchange = "";
                // Each result scans the whole symbol buffer for its parent, so the cost grows with
                // results × symbols.
                var parent = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Id == sym.ParentId);
                if (parent == null)
                    _d.type = "";
                else
                    _d.type = parent.Name;

                _data.Add(_d);
            }
            return JsonConvert.SerializeObject(_data);
        }
        /// <summary>
        /// Runs from SymbolPricesChanged each time the bid changes. Errors are passed to
        /// TrackError, not thrown to the property-change caller.
        /// </summary>
        public void SetLiveBar()
        {
            try
            {
                if (ChartViewModel.Symbol == null)
                {
                    return;
                }
                // The live bar is updated in place from the bid: low and high widen to take in the
                // new price, and close always becomes the latest bid. Without a half-tick bar
                // present, ticks are ignored.
                if (ChartViewModel.Symbol.ChartHalfTick != null)
                {
                    // For example, with a bar of low 1.10, high 1.12 and close 1.11, a bid of 1.13
                    // sets high and close to 1.13 and leaves low at 1.10.
                    decimal a = ChartViewModel.Symbol.Bid;
                    if (a < ChartViewModel.Symbol.ChartHalfTick.low)
                    {
                        ChartViewModel.Symbol.ChartHalfTick.low = a;
                    }
                    if (a > ChartViewModel.Symbol.ChartHalfTick.high)
                    {
                        ChartViewModel.Symbol.ChartHalfTick.high = a;
                    }
                    ChartViewModel.Symbol.ChartHalfTick.close = a;
                }

            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }
        }
        public string GetLiveBar()
        {
            if (VertexAppManager.Instance.ClientService == null)
            {
                return "";
            }
            // The same disconnected-and-busy rule as the symbol search. An empty string tells the
            // chart there is no bar this time.
            if (!VertexAppManager.Instance.ClientService.IsConnectedToServer && VertexAppManager.Instance.ClientService.IsBusy)
            {
                return "";
            }
            if (ChartViewModel.Symbol == null)
            {
                return "";
            }
            // If ChartHalfTick is null, JsonConvert produces the text "null" rather than an empty
            // string.
            return JsonConvert.SerializeObject(ChartViewModel.Symbol.ChartHalfTick);
        }

        public string SetSingleBar(string symbolName ,long refreshTime)
        {
            try
            {
                // The same null and disconnected-and-busy checks as GetLiveBar come first, and
                // each returns "".
                if (VertexAppManager.Instance.ClientService == null)
                { 
                    return ""; 
                }
                if (!VertexAppManager.Instance.ClientService.IsConnectedToServer && VertexAppManager.Instance.ClientService.IsBusy)
                {
                    return "";
                }
                // ChartViewModel.Symbol is not checked for null here. If it is null, the exception
                // is caught below and an empty string is returned.
                return JsonConvert.SerializeObject(ChartViewModel.Symbol.ChartHalfTick);
            }
            catch (Exception e)
            {
                Exception ex = new Exception($"is connected to internet={Connectivity.NetworkAccess}-- is loggedin ={(VertexAppManager.Instance.ClientService.IsConnectedToServer)}--- is client Service object is null ={VertexAppManager.Instance.ClientService == null}");
                return "";
            }
        }

        /// <summary>
        /// After this, SetLiveBar ignores ticks until a new ChartHalfTick is assigned, and the bar
        /// methods return "null".
        /// </summary>
        private void ResetBarParameteres()
        {
            ChartViewModel.Symbol.ChartHalfTick = null;
        }
        #region Chart Drawing

        public string GetHexString(Color color)
        {
            // Forms colour channels run from 0 to 1 and are scaled to bytes, so 0.5 becomes 127
            // after truncation. Alpha is dropped.
            int red = (int)(color.R * 255);
            int green = (int)(color.G * 255);
            int blue = (int)(color.B * 255);
            // For example, R = 1, G = 0.5 and B = 0 give 255, 127 and 0, formatted as "#FF7F00".
            string hex = String.Format("#{0:X2}{1:X2}{2:X2}", red, green, blue);

            return hex;
        }

        /// <summary>
        /// Handles a position line dragged to newPrice, an invariant-culture number, by turning it
        /// into a take-profit or stop-loss on that position. The position is looked up by ticketId,
        /// and the method does nothing if none is found.
        /// </summary>
        public void NewSLTPOrder(string ticketId, string newPrice)
        {
            bool IsSL = false;
            OpenPosition Position = VertexAppManager.Instance.DataBuffer.GetOpenPosition(ticketId);
            if (Position == null)
            {
                return;
            }
            string SL = Position.SLValues;
            string TP = Position.TPValues;
            // The side of a dragged line relative to the open price decides what it means. For a
            // buy (1), above the open is take-profit and below is stop-loss. For a sell (-1), this
            // is reversed. A price equal to the open price changes neither value, and IsSL stays
            // false.
            if (Position.BuySell == 1)
            {
                // newPrice is parsed without a try. Text that is not a number throws to whoever
                // called this method.
                if (decimal.Parse(newPrice, CultureInfo.InvariantCulture) > Position.OpenPrice)
                {
                    TP = newPrice;
                    IsSL = false;
                }
                else if (decimal.Parse(newPrice, CultureInfo.InvariantCulture) < Position.OpenPrice)
                {
                    SL = newPrice;
                    IsSL = true;
                }
            }
            else if (Position.BuySell == -1)
            {
                if (decimal.Parse(newPrice, CultureInfo.InvariantCulture) > Position.OpenPrice)
                {
                    SL = newPrice;
                    IsSL = true;
                }
                else if (decimal.Parse(newPrice, CultureInfo.InvariantCulture) < Position.OpenPrice)
                {
                    TP = newPrice;
                    IsSL = false;
                }
            }

            // The position line is redrawn at its open price straight away, so the dragged line
            // goes back to where it was whatever the outcome of the checks below.
            var data = new ChartOrderData
            {
                ticketId = Position.Id.ToString(),
                action = 0,
                type = 1,
                price = Position.OpenPrice,
                text = string.Format("{0} #{1}", Position.ChartPosDesc, Position.Id),
                color = GetHexString(Position.ChartColor)
            };
            MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            // Both stored legs are validated, not only the one that was dragged. An existing TP or
            // SL that no longer passes the checks blocks the new value too.
            if (string.IsNullOrEmpty(TP))
            {
                TP = "";
            }
            else
            {
                // A comma means the position already has several partial targets. These can't be
                // edited by dragging, so the request stops.
                if (TP.Contains(","))
                {
                    App.ToastMSG(LocalizationResourceManager.Current["CantPlacePartialFromChart"], true, false);
                    App.SaveInJournal($"Can't place a new partial manage from chart for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                // The price must be a whole multiple of PipValue × TickPip. For example, with
                // 0.0001 × 5 = 0.0005, a price of 1.1003 is rejected.
                if (decimal.Remainder(decimal.Parse(TP, NumberStyles.Float, CultureInfo.InvariantCulture), (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip)) != 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current["TPMustMulOf"] + $" {Position.PosSymbol.PipValue * Position.PosSymbol.TickPip}", true, false);
                    App.SaveInJournal($"TP must be multiplication of {Position.PosSymbol.PipValue * Position.PosSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                // A sell's take-profit must be at least the limit offset below the ask, and a
                // buy's must be at least the limit offset above the bid.
                if (Position.BuySell == -1 && decimal.Parse(TP, NumberStyles.Float, CultureInfo.InvariantCulture) >= (Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue))
                {
                    App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                    App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                else if (Position.BuySell == 1 && decimal.Parse(TP, NumberStyles.Float, CultureInfo.InvariantCulture) <= (Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue))
                {
                    App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                    App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
            }
            if (string.IsNullOrEmpty(SL))
            {
                SL = "";
            }
            else
            {
                if (SL.Contains(","))
                {
                    App.ToastMSG(LocalizationResourceManager.Current["PossitionManages"], true, false);
                    App.SaveInJournal($"Position managed partially can't update by draging position line for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                if (decimal.Remainder(decimal.Parse(SL, NumberStyles.Float, CultureInfo.InvariantCulture), (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip)) != 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current["SLMustMulOf"] + $" {Position.PosSymbol.PipValue * Position.PosSymbol.TickPip}", true, false);
                    App.SaveInJournal($"SL must be multiplication of {Position.PosSymbol.PipValue * Position.PosSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                // A stop-loss must sit on the losing side of the market by at least the stop
                // offset: above the ask for a sell, below the bid for a buy.
                if (Position.BuySell == -1 && decimal.Parse(SL, NumberStyles.Float, CultureInfo.InvariantCulture) <= (Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue))
                {
                    App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                    App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
                else if (Position.BuySell == 1 && decimal.Parse(SL, NumberStyles.Float, CultureInfo.InvariantCulture) >= (Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue))
                {
                    App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                    App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
            }
            // If manage orders already exist, the first one is updated instead of creating a new
            // one. Its ticket is prefixed "SL-" or "TP-" the same way line IDs are.
            if (Position.ManageOrders != null && Position.ManageOrders.Count > 0)
            {
                // For example, a manage order with ID 57 gives "SL-57" or "TP-57". UpdateOrder
                // then takes its manage-order branch and fills the other leg from that order.
                ticketId = IsSL ? "SL-" + Position.ManageOrders[0].Id.ToString() : "TP-" + Position.ManageOrders[0].Id.ToString();
                UpdateOrder(ticketId, newPrice);
            }
            else
            {
                // The confirm dialog is awaited off the calling thread, so this method returns
                // before the trader answers.
                Task.Run(async () =>
                {
                    if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync($"{LocalizationResourceManager.Current["ManageOrder"]} #{Position.Id} {LocalizationResourceManager.Current["At"]} {newPrice}?",
                             LocalizationResourceManager.Current["ManageOrder"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                    {
                        // The leg that is not set goes out as an empty string. The amount is the
                        // whole position amount.
                        VertexAppManager.Instance.ClientService.NewManageSLTP(Position.Id.ToString(), Position.PosSymbol.Id.ToString(), Position.Amount.ToString(), TP, SL, Position.PosSymbol.LastQuoteTime);
                    }
                });
            }
        }
        /// <summary>
        /// Moves an order line to newPrice. Tickets with a dash are single SL or TP legs of a
        /// manage order, and plain tickets are entry lines. Exceptions are tracked, not thrown.
        /// </summary>
        public void UpdateOrder(string ticketId, string newPrice)
        {
            try
            {
                // A dash marks an SL or TP line of a manage order. The part after the dash is the
                // order ID. Plain IDs are limit or stop orders moved by their entry price.
                if (ticketId.Contains("-"))
                {
                    bool isSL = ticketId.Contains("SL-");

                    // The text after the first dash is taken as the order ID. If no order is
                    // found, the next line throws and the catch below tracks it without redrawing
                    // the line.
                    var order = VertexAppManager.Instance.DataBuffer.GetOrder(ticketId.Split('-')[1]);
                    // Only the dragged leg takes the new price. The other leg keeps the order's
                    // current value.
                    string TP = isSL ? order.Tp.ToString(CultureInfo.InvariantCulture) : newPrice;
                    string SL = isSL ? newPrice : order.Sl.ToString(CultureInfo.InvariantCulture);
                    string Amount = order.Amount.ToString();

                    // The first comparison parses with NumberStyles.Float and the second with
                    // default settings. Failing either one snaps the line back.
                    if (decimal.Parse(Amount, NumberStyles.Float) < order.OrderSymbol.MinAmountPerDeal || decimal.Parse(Amount) > order.OrderSymbol.MaxAmountPerDeal)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current["InvalidAmount"], true, false);
                        App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        ReturnSLTPOrder(order, ticketId);
                        return;
                    }
                    if (string.IsNullOrEmpty(TP) & string.IsNullOrEmpty(SL))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current["SLTPEmpty"], true, false);
                        App.SaveInJournal($"SL & TP are empty for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        ReturnSLTPOrder(order, ticketId);
                        return;
                    }
                    if (string.IsNullOrEmpty(TP))
                    {
                        TP = "";
                    }
                    else
                    {
                        // This branch and the SL comma check return without ReturnSLTPOrder, so
                        // the dragged line is not redrawn at its old price.
                        if (TP.Contains(","))
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["PossitionManages"], true, false);
                            App.SaveInJournal($"Position managed partially can't update by draging position line for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            return;
                        }
                        if (decimal.Remainder(decimal.Parse(TP, NumberStyles.Float, CultureInfo.InvariantCulture), (order.OrderSymbol.PipValue * order.OrderSymbol.TickPip)) != 0)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["TPMustMulOf"] + $" {order.OrderSymbol.PipValue * order.OrderSymbol.TickPip}", true, false);
                            App.SaveInJournal($"TP must be multiplication of {order.OrderSymbol.PipValue * order.OrderSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            ReturnSLTPOrder(order, ticketId);
                            return;
                        }
                        if (order.ManagedPosition.BuySell == -1 && decimal.Parse(TP, NumberStyles.Float, CultureInfo.InvariantCulture) >= (order.OrderSymbol.AskWithSpread - order.OrderSymbol.LimitOffsetValue))
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                            App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            ReturnSLTPOrder(order, ticketId);
                            return;
                        }
                        else if (order.ManagedPosition.BuySell == 1 && TP != "0" &&
                            (decimal.Parse(TP, NumberStyles.Float, CultureInfo.InvariantCulture) <= (order.OrderSymbol.BidWithSpread + order.OrderSymbol.LimitOffsetValue)))
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                            App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            ReturnSLTPOrder(order, ticketId);
                            return;
                        }
                    }
                    if (string.IsNullOrEmpty(SL))
                    {
                        SL = "";
                    }
                    else
                    {
                        if (SL.Contains(","))
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["PossitionManages"], true, false);
                            App.SaveInJournal($"Position managed partially can't update by draging position line for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            return;
                        }
                        if (decimal.Remainder(decimal.Parse(SL, NumberStyles.Float, CultureInfo.InvariantCulture), (order.OrderSymbol.PipValue * order.OrderSymbol.TickPip)) != 0)
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["SLMustMulOf"] + $" {order.OrderSymbol.PipValue * order.OrderSymbol.TickPip}", true, false);
                            App.SaveInJournal($"SL must be multiplication of {order.OrderSymbol.PipValue * order.OrderSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            ReturnSLTPOrder(order, ticketId);
                            return;
                        }
                        // A sell's SL of "0" skips this check. A buy's SL of "0" passes its check
                        // anyway, because 0 is below bid minus offset for any positive bid.
                        if (order.ManagedPosition.BuySell == -1 && SL != "0" &&
                            decimal.Parse(SL, NumberStyles.Float, CultureInfo.InvariantCulture) <= (order.OrderSymbol.AskWithSpread + order.OrderSymbol.StopOffsetValue))
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                            App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            ReturnSLTPOrder(order, ticketId);
                            return;
                        }
                        else if (order.ManagedPosition.BuySell == 1 && decimal.Parse(SL, NumberStyles.Float, CultureInfo.InvariantCulture) >= (order.OrderSymbol.BidWithSpread - order.OrderSymbol.StopOffsetValue))
                        {
                            App.ToastMSG(LocalizationResourceManager.Current["InvalidPrice"], true, false);
                            App.SaveInJournal($"Invalid Price for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                            ReturnSLTPOrder(order, ticketId);
                            return;
                        }
                    }
                    // The new line is drawn after confirming, before the server replies. Declining
                    // the dialog redraws the line at its old value.
                    Task.Run(async () =>
                    {
                        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync($"{LocalizationResourceManager.Current["UpdateManageOrder"]} #{order.Id} ?",
                                                    LocalizationResourceManager.Current["UpdateManageOrder"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                        {
                            // The other leg goes to the server with its stored value, or "0" when
                            // it is absent.
                            VertexAppManager.Instance.ClientService.UpdateManageSLTP(order.Id.ToString(), order.Symbol.ToString(), Amount, TP, SL, order.OrderSymbol.LastQuoteTime);
                            if (isSL)
                            {
                                var newSLdata = new ChartOrderData
                                {
                                    ticketId = "SL-" + order.Id.ToString(),
                                    action = 0,
                                    type = 0,
                                    price = decimal.Parse(SL, CultureInfo.InvariantCulture),
                                    text = string.Format("{0} {1}  {2} #{3}", LocalizationResourceManager.Current["STOPLOSS"],
                                        LocalizationResourceManager.Current["At"], SL, order.Id),
                                    color = "#008080"
                                };
                                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(newSLdata));
                                return;
                            }
                            var newTPdata = new ChartOrderData
                            {
                                ticketId = "TP-" + order.Id.ToString(),
                                action = 0,
                                type = 0,
                                price = decimal.Parse(TP, CultureInfo.InvariantCulture),
                                text = string.Format("{0} {1}  {2} #{3}", LocalizationResourceManager.Current["TAKEPROFIT"],
                                    LocalizationResourceManager.Current["At"], TP, order.Id),
                                color = "#097C08"
                            };
                            MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(newTPdata));
                            return;
                        }
                        // Reached only when the trader declines. The leg named in ticketId is
                        // redrawn at the order's stored price.
                        ReturnSLTPOrder(order, ticketId);
                    });
                }
                else
                {
                    PendingOrder Order = VertexAppManager.Instance.DataBuffer.GetOrder(ticketId);

                    // TP and SL are written and parsed back in the current culture, while newPrice
                    // is parsed as invariant text.
                    string TP = Order.Tp.ToString();
                    string SL = Order.Sl.ToString();
                    string Amount = Order.Amount.ToString();


                    decimal at = decimal.Parse(newPrice, CultureInfo.InvariantCulture);
                    decimal tp = decimal.Parse(TP);
                    decimal sl = decimal.Parse(SL);
                    // The checks depend on BuySell: 1 and -1 are treated as limit-type entries
                    // measured against the opposite price, 2 and the remaining case as stop-type
                    // entries. In each case the entry must clear the market by an offset, TP and
                    // SL must clear the entry, and both at zero skips the TP/SL checks.
                    if (Order.BuySell == 1)
                    {
                        // For example, a BuySell 1 order with an ask of 1.2000 and a limit offset
                        // of 0.0010 must have an entry below 1.1990. A nonzero TP must then be
                        // above entry plus 0.0010, and a nonzero SL below entry minus the stop
                        // offset.
                        if (at >= (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (tp == 0 && sl == 0) { }
                        else if (tp != 0 && tp <= (at + Order.OrderSymbol.LimitOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (sl != 0 && sl >= (at - Order.OrderSymbol.StopOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                    }
                    else if (Order.BuySell == -1)
                    {
                        if (at <= (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (tp == 0 && sl == 0) { }
                        else if (tp != 0 && tp >= (at - Order.OrderSymbol.LimitOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (sl != 0 && sl <= (at + Order.OrderSymbol.StopOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                    }
                    else if (Order.BuySell == 2)
                    {
                        if (at <= (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }

                        else if (tp == 0 && sl == 0) { }
                        else if (tp != 0 && tp <= (at + Order.OrderSymbol.LimitOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (sl != 0 && sl >= (at - Order.OrderSymbol.StopOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                    }
                    else
                    {
                        if (at >= (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (tp == 0 && sl == 0) { }
                        else if (tp != 0 && tp >= (at - Order.OrderSymbol.LimitOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                        else if (sl != 0 && sl <= (at + Order.OrderSymbol.StopOffsetValue))
                        {
                            ReturnOrder(Order);
                            return;
                        }
                    }

                    // The tick-multiple checks run only after the price-distance checks pass, so a
                    // price that is both too close and off-grid gets no toast and just snaps back.
                    if (decimal.Remainder(at, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)) != 0)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current["AtPriceMustMulOf"] + $" {Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip}", true, false);
                        App.SaveInJournal($"At price must be multiplication of {Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        ReturnOrder(Order);
                        return;
                    }

                    if (tp != 0 && decimal.Remainder(tp, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)) != 0)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current["TPPriceMust"] + $" {Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip}", true, false);
                        App.SaveInJournal($"TP price must be multiplication of {Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        ReturnOrder(Order);
                        return;
                    }

                    if (sl != 0 && decimal.Remainder(sl, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)) != 0)
                    {
                        App.ToastMSG(LocalizationResourceManager.Current["SLPriceMust"] + $" {Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip}", true, false);
                        App.SaveInJournal($"SL price must be multiplication of {Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        ReturnOrder(Order);
                        return;
                    }
                    Task.Run(async () =>
                    {
                        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(LocalizationResourceManager.Current["Update"] + " " + Order.BuySellDesc + " " + Order.FormattedAmount + " " + Order.OrderSymbol.Name + " " + LocalizationResourceManager.Current["At"] + " " + newPrice + " ?",
                                                LocalizationResourceManager.Current["UpdateLimitOrder"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                        {
                            // Sends the stored TP and SL unchanged, so only the entry price moves.
                            // The last tick time and the symbol's quote time are sent with the
                            // update.
                            VertexAppManager.Instance.ClientService.UpdateLimitOrder(Order.Symbol, Order.Id, Order.BuySell, Amount.ToString(), newPrice, SL.ToString(), TP.ToString(), VertexAppManager.Instance.DataBuffer.LastTickTime, Order.OrderSymbol.LastQuoteTime, "", "");
                        }
                        else
                        {
                            // Declining puts the entry line back at the order's stored open price.
                            ReturnOrder(Order);
                        }
                    });

                }
            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }
        }

        private void ReturnOrder(PendingOrder pos)
        {
            // Snaps lines back to the order's stored prices. A nonzero open price means an entry
            // line. Otherwise only the SL and TP lines that are nonzero are redrawn.
            if (pos.OpenPrice != decimal.Zero)
            {
                var data = new ChartOrderData
                {
                    ticketId = pos.Id.ToString(),
                    action = 0,
                    type = 0,
                    price = pos.OpenPrice,
                    text = string.Format("{0} #{1}", pos.ChartOrderDesc, pos.Id),
                    color = GetHexString(pos.ChartColor)
                };
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            }
            else
            {
                if (pos.Sl != decimal.Zero)
                {
                    var data1 = new ChartOrderData
                    {
                        ticketId = "SL-" + pos.Id.ToString(),
                        action = 0,
                        price = pos.Sl,
                        type = 0,
                        text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["STOPLOSS"],
                            LocalizationResourceManager.Current["At"], pos.FormattedStopLoss, pos.Id),
                        color = "#008080"
                    };
                    MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data1));
                }
                if (pos.Tp != decimal.Zero)
                {
                    var data1 = new ChartOrderData
                    {
                        ticketId = "TP-" + pos.Id.ToString(),
                        action = 0,
                        price = pos.Tp,
                        type = 0,
                        text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["TAKEPROFIT"],
                            LocalizationResourceManager.Current["At"], pos.FormattedTakeProfit, pos.Id),
                        color = "#097C08"
                    };
                    MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data1));
                }
            }
        }

        /// <summary>
        /// Restores only the single leg named by the ticket prefix.
        /// </summary>
        private void ReturnSLTPOrder(PendingOrder pos, string ticketId)
        {
            // Any ticket containing "SL-" restores the stop-loss leg, and any other restores the
            // take-profit leg.
            if (ticketId.Contains("SL-"))
            {
                var data = new ChartOrderData
                {
                    ticketId = "SL-" + pos.Id.ToString(),
                    action = 0,
                    price = pos.Sl,
                    type = 0,
                    text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["STOPLOSS"],
                        LocalizationResourceManager.Current["At"], pos.FormattedStopLoss, pos.Id),
                    color = "#008080"
                };
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            }
            else
            {
                var data = new ChartOrderData
                {
                    ticketId = "TP-" + pos.Id.ToString(),
                    action = 0,
                    price = pos.Tp,
                    type = 0,
                    text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["TAKEPROFIT"],
                        LocalizationResourceManager.Current["At"], pos.FormattedTakeProfit, pos.Id),
                    color = "#097C08"
                };
                MessagingCenter.Send(this, "callback", JsonConvert.SerializeObject(data));
            }
        }

        public void CancelOrder(string ticketId)
        {
            // Ticket IDs with a dash name one leg of a manage order. The order ID is the part
            // after the dash, as in UpdateOrder.
            if (ticketId.Contains("-"))
            {
                bool isSL = ticketId.Contains("SL-");
                var order = VertexAppManager.Instance.DataBuffer.GetOrder(ticketId.Split('-')[1]);
                if (order == null)
                {
                    return;
                }
                // When both legs exist, only the dragged leg is zeroed and the order is updated.
                // When there is only one leg, the whole manage order is cancelled. The data object
                // built below is never sent.
                if (order.Sl != decimal.Zero && order.Tp != decimal.Zero)
                {
                    string SL = isSL ? "0" : order.Sl.ToString();
                    string TP = isSL ? order.Tp.ToString() : "0";
                    var data = new ChartOrderData
                    {
                        ticketId = ticketId,
                        action = 2,
                        type = 0,
                        price = order.Sl,
                        text = string.Format("Stop Loss at {0} #{1} ", order.FormattedStopLoss, order.Id),
                        color = "#008080"
                    };
                    Task.Run(async () =>
                    {
                        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync($"{LocalizationResourceManager.Current["UpdateManageOrder"]} #{order.Id} ?",
                                                LocalizationResourceManager.Current["CancelManageOrder"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                        {
                            // The removed leg goes out as "0" and the kept leg as its stored value
                            // in current-culture text. For example, cancelling "SL-57" sends SL
                            // "0" and keeps the TP.
                            VertexAppManager.Instance.ClientService.UpdateManageSLTP(order.Id.ToString(), order.Symbol.ToString(), order.Amount.ToString(), TP, SL, order.OrderSymbol.LastQuoteTime);
                        }
                    });

                }
                else
                {
                    Task.Run(async () =>
                    {
                        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync($"{LocalizationResourceManager.Current["CancelManageOrder"]} #{order.Id} ?",
                                                   LocalizationResourceManager.Current["CancelManageOrder"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                        {
                            VertexAppManager.Instance.ClientService.CancelSelectedManages(order.Id.ToString());
                        }
                    });
                }
            }
            else
            {
                // No null check here, so a ticket that matches no order throws to the caller.
                PendingOrder order = VertexAppManager.Instance.DataBuffer.GetOrder(ticketId);
                if (order.TransType == "LO")
                {
                    Task.Run(async () =>
                    {
                        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(LocalizationResourceManager.Current["Cancel"] + " " + order.BuySellDesc + " " + order.FormattedAmount + " " + order.OrderSymbol.Name + " " + LocalizationResourceManager.Current["At"] + " " + order.FormattedOpenPrice + " ?",
                                        LocalizationResourceManager.Current["CancelLimitOrder"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                        {
                            VertexAppManager.Instance.ClientService.CancelSelectedLimits(order.Id.ToString());
                        }
                    });
                }
                else if (order.TransType == "ST")
                {
                    // Orders of type "ST" are cancelled at once, with no confirmation dialog.
                    VertexAppManager.Instance.ClientService.CancelSelectedManages(order.Id.ToString());
                }
                else if (order.TransType == "DL")
                {
                    App.ToastMSG(LocalizationResourceManager.Current["CancelErrorOnDeliveryOrder"], true, false);
                    App.SaveInJournal($"Cannot cancel Delivery order {order.Id} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
                else
                {
                    App.ToastMSG(LocalizationResourceManager.Current["CancelErrorOnMarketOrder"], true, false);
                    App.SaveInJournal($"Cannot cancel market order {order.Id} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
            }
        }

        public void ClosePosition(string ticketId)
        {
            // Looked up by the plain position ID that position lines carry as their ticket.
            OpenPosition position = VertexAppManager.Instance.DataBuffer.GetOpenPosition(ticketId);
            if (position == null)
            {
                return;
            }
            Task.Run(async () =>
            {
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                    LocalizationResourceManager.Current["Close"] + " " + position.BuySellDesc + " " + position.FormattedAmount + " " + position.PosSymbol.Name + " " + LocalizationResourceManager.Current["AtMarket"] + "?",
                    LocalizationResourceManager.Current["ClosePosition"], LocalizationResourceManager.Current["Yes"], LocalizationResourceManager.Current["No"]))
                {
                    // Closes the full amount at market after the trader confirms. ticketId must
                    // parse as a long.
                    VertexAppManager.Instance.ClientService.CloseOrder(VertexAppManager.Instance.DataBuffer.SelectedAccount, position.Amount.ToString(), long.Parse(ticketId), "");
                }
            });
        }

        /// <summary>
        /// Returns a JSON array of add commands for every line on the current symbol. It returns ""
        /// when chart trading is off or no symbol is attached.
        /// </summary>
        public string SyncOrderPos()
        {
            if (!ChartViewModel.EnableDrawing)
            {
                return "";
            }
            if (ChartViewModel.Symbol != null)
            {
                // Rebuilds the line list for the current symbol, drawing at most 20 lines. The
                // count goes up for each item checked, even when the item is filtered out and
                // draws no line.
                LinesCount = 0;
                var data = new List<ChartOrderData>();

                // DrawnLines is not cleared first, so each call appends the IDs again on top of
                // earlier entries.
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.Where(a => a.SymbolId == ChartViewModel.Symbol.Id)
                    .ToList().ForEach(a =>
                    {
                        // Positions use up the 20-line limit before pending orders do.
                        if (LinesCount < 20)
                        {
                            LinesCount++;
                            if (a.TransType != "Market Order" && a.TransType != "Close" &&
                                a.TransType != "DL" && ChartViewModel.Symbol != null)
                            {
                                var sData = new ChartOrderData
                                {
                                    ticketId = a.Id.ToString(),
                                    action = 0,
                                    type = 1,
                                    price = a.OpenPrice,
                                    text = string.Format("{0} #{1}", a.ChartPosDesc, a.Id),
                                    color = GetHexString(a.ChartColor)
                                };
                                data.Add(sData);
                                DrawnLines.Add(a.Id.ToString());
                            }
                        }
                    });

                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Where(pos => pos.Symbol == ChartViewModel.Symbol.Id).ToList().ForEach(pos =>
                {
                    if (LinesCount < 20)
                    {
                        LinesCount++;
                        if (pos.TransType != "Market Order" && pos.TransType != "Close" &&
                                pos.TransType != "DL" && ChartViewModel.Symbol != null)
                        {
                            if (pos.OpenPrice != decimal.Zero)
                            {
                                var dataO = new ChartOrderData
                                {
                                    ticketId = pos.Id.ToString(),
                                    action = 0,
                                    type = 0,
                                    price = pos.OpenPrice,
                                    text = string.Format("{0} #{1}", pos.ChartOrderDesc, pos.Id),
                                    color = GetHexString(pos.ChartColor)
                                };
                                data.Add(dataO);
                                DrawnLines.Add(pos.Id.ToString());
                            }
                            else
                            {
                                if (pos.Sl != decimal.Zero)
                                {
                                    var dataO = new ChartOrderData
                                    {
                                        ticketId = "SL-" + pos.Id.ToString(),
                                        action = 0,
                                        type = 0,
                                        price = pos.Sl,
                                        text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["STOPLOSS"],
                                            LocalizationResourceManager.Current["At"], pos.FormattedStopLoss, pos.Id),
                                        color = "#05717e"
                                    };
                                    data.Add(dataO);
                                    DrawnLines.Add(pos.Id.ToString());
                                }
                                if (pos.Tp != decimal.Zero)
                                {
                                    var dataO = new ChartOrderData
                                    {
                                        ticketId = "TP-" + pos.Id.ToString(),
                                        action = 0,
                                        type = 0,
                                        price = pos.Tp,
                                        text = string.Format("{0} {1} {2} #{3}", LocalizationResourceManager.Current["TAKEPROFIT"],
                                            LocalizationResourceManager.Current["At"], pos.FormattedTakeProfit, pos.Id),
                                        color = "#097C08"
                                    };
                                    data.Add(dataO);
                                    DrawnLines.Add(pos.Id.ToString());
                                }
                            }
                        }
                    }
                });
                return JsonConvert.SerializeObject(data);
            }
            return "";
        }

        #endregion
        /// <summary>
        /// The values match the type field sent in ChartOrderData: 0 for order lines and 1 for
        /// position lines.
        /// </summary>
        enum TypeEnum
        {
            Order,
            Position
        }
        /// <summary>
        /// Add is 0, Update 1, Remove 2, RemoveAll 3, SaveChart 4 and RemoveAllWithChart 5. The
        /// literal 0 and 2 used in the handlers match Add and Remove.
        /// </summary>
        enum ActionEnum
        {
            Add,
            Update,
            Remove,
            RemoveAll,
            SaveChart,
            RemoveAllWithChart
        }
        /// <summary>
        /// Attached to the chart's symbol in SetChartHistory and removed there when a first-time
        /// request replaces the symbol.
        /// </summary>
        private void SymbolPricesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Live-bar updates run only once the chart has signalled IsReady, and only on
            // BidWithSpread changes.
            if (e.PropertyName == "BidWithSpread" && IsReady)
            {
                SetLiveBar();
            }
        }
        private void CallbackFromJS(string data)
        {
            // Any message from the script is answered by calling c2Js('customData') on the main
            // thread. The payload passed in is ignored.
            Device.InvokeOnMainThreadAsync(() =>
            {
                // The script call is started but not awaited, and its result is not used.
                hybridWebView.EvaluateJavaScriptAsync("c2Js('customData')");
            });
        }

    }
}
