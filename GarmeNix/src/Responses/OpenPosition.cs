/*
 * Models one open trading position read from JSON and keeps its display values current. Setting
 * SymbolId looks the symbol up in the shared symbol buffer and subscribes to its PropertyChanged.
 * Bid and ask ticks then recompute ProfitLoss and the formatted prices while the relevant page is
 * showing, and Detach removes that subscription. Setting Amount computes commission and profit and
 * queues FormatValues on the main thread, so SymbolId, BuySell, OpenPrice and Interest need to be
 * set before Amount for those results to use them. Stop-loss and take-profit orders tied to the
 * position are kept in ManageOrders and flattened into comma-separated SLValues and TPValues.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.Responses
{
    //Models the server response wheh listing all the open positions for the login
    public class OpenPosition : INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Backing text for SLValues and TPValues. An empty string means no value yet, which
        /// updateSLTP checks before deciding whether to prepend a comma.
        /// </summary>
        public string slValue = "";
        public string tPValue = "";
        /// <summary>
        /// The orders attached to this position; BuildSLTPString rebuilds both strings from this
        /// list in its current order.
        /// </summary>
        public ObservableCollection<GarmeNix.Responses.PendingOrder> ManageOrders;

        public OpenPosition()
        {
            ManageOrders = new ObservableCollection<GarmeNix.Responses.PendingOrder>();
        }

        /// <summary>
        /// True when no server is selected; otherwise the inverse of the selected server's
        /// DisableCloseAll flag.
        /// </summary>
        public bool EnableCloseAll
        {
            get
            { 
                if (VertexAppManager.Instance.SelectedServer == null)
                    return true;
                return !VertexAppManager.Instance.SelectedServer.DisableCloseAll; 
            }
        }

        public string Key { get; set; }
        [JsonProperty("ClosePrice")]
        public decimal ClosePrice { get; set; }
        private decimal PL;
        [JsonProperty("ProfitLoss")]
        public decimal ProfitLoss
        {
            get { return PL; }
            set
            {
                // The colour is picked before the value is stored, and it is picked even when the
                // value is unchanged. Only a strictly positive amount takes the first colour; zero
                // is coloured like a loss.
                if (value > 0)
                    ProfitColor = Xamarin.Forms.Color.FromHex("66A659");
                else
                    ProfitColor = Xamarin.Forms.Color.FromHex("C4453E");

                SetProperty(ref PL, value);
            }
        }
        private decimal _Commission;
        [JsonProperty("Commission")]
        public decimal Commission
        {
            get { return _Commission; }
            // Rounded to two places with midpoints away from zero before the equality check, e.g.
            // -1.005 becomes -1.01, so changes smaller than that precision raise nothing.
            set { SetProperty(ref _Commission, Math.Round(value, 2, MidpointRounding.AwayFromZero)); }
        }
        private decimal _interest;
        [JsonProperty("Interest")]
        public decimal Interest { 
            get { return _interest; } 
            set { 
                // Rounds like Commission, then always refreshes FormatedInterest from the rounded
                // backing value, even when SetProperty saw no change.
                SetProperty(ref _interest, Math.Round(value, 2, MidpointRounding.AwayFromZero));
                FormatedInterest = _interest.ToString();
            } 
        }

        private string formatedinterest;

        public string FormatedInterest { 
            get {
                return formatedinterest; 
            } 
            set {
                // Null or empty is treated as 0. Parsing and formatting both use the current
                // culture, so the round trip from Interest.ToString matches. With invariant-style
                // settings, 1234.5 becomes 1,234.50, and text that isn't a number makes
                // decimal.Parse throw.
                if (string.IsNullOrEmpty(value))
                    value = "0";
                SetProperty(ref formatedinterest, decimal.Parse(value).ToString("#,##0.00")); 
            } 
        }

        [JsonProperty("IsFreezed")]
        public bool IsFreezed { get; set; }
        [JsonProperty("OpenPrice")]
        public decimal OpenPrice { get; set; }
        [JsonProperty("CurrentPrice")]
        public decimal CurrentPrice
        {
            get
            {
                // A buy (BuySell 1) is valued at the symbol's bid and anything else at its ask.
                // PosSymbol must already have been resolved through SymbolId.
                if (BuySell == 1)
                    return PosSymbol.BidWithSpread;
                else
                    return PosSymbol.AskWithSpread;
            }
        }

        private long _SymbolID;
        [JsonProperty("Symbol")]
        public long SymbolId
        {
            get { return _SymbolID; }
            set
            {
                try 
                {
                    _SymbolID = value;

                    // Zero or negative IDs only store the number; only a positive ID triggers the
                    // symbol lookup and subscription.
                    if (value > 0)
                    {
                        // The lookup writes straight into the backing field, bypassing the
                        // PosSymbol setter. Each positive assignment that finds a symbol adds one
                        // more handler, and Detach removes one.
                        VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymbolId, out _PosSymbol);
                        if (_PosSymbol != null)
                            SymbolName = _PosSymbol.Name;

                        if (PosSymbol != null)
                            PosSymbol.PropertyChanged += Symbol_PropertyChanged;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public string NetHedge
        {
            get { if (_NetHedge == "") return ""; else return _NetHedge; }
            set
            {
                SetProperty(ref _NetHedge, value);
            }
        }

        [JsonProperty("SL")]
        public decimal Sl { get; set; }
        [JsonProperty("TP")]
        public decimal Tp { get; set; }
        [JsonProperty("SymbolName")]
        public string SymbolName { get; set; }

        private int buysell;
        [JsonProperty("BuySell")]
        public int BuySell
        {
            get { return buysell; }
            // 1 means buy and any other value means sell. Only the description and chart colour
            // are set here; no PropertyChanged is raised for BuySell and ProfitLoss is not
            // recomputed.
            set { buysell = value; if (value == 1) { BuySellDesc = LocalizationResourceManager.Current.GetValue("BUY"); ChartColor = Xamarin.Forms.Color.Blue; } else { BuySellDesc = LocalizationResourceManager.Current.GetValue("SELL"); ChartColor = Xamarin.Forms.Color.Maroon; } }
        }

        private string formattedProfit;
        public string FormattedProfit
        {
            get { return formattedProfit; }
            set
            {
                SetProperty(ref formattedProfit, value);
            }
        }


        private string _FormattedOpenAndCurrent;

        public string FormattedOpenAndCurrent
        {
            get { return _FormattedOpenAndCurrent; }
            set { SetProperty(ref _FormattedOpenAndCurrent, value); }
        }

        public long PosCounts;

        #region Protected members
        [JsonProperty("RefPrice")]
        public decimal RefPrice { get; set; }

        [JsonProperty("Note")]
        private string note;
        public string Note
        {
            get { return note; }
            set { SetProperty(ref note, value); }
        }

        [JsonProperty("ID")]
        public long Id { get; set; }

        public string SLValues { get { return slValue; } set
            {
                SetProperty(ref slValue, value);
            } 
        }
        public string TPValues
        {
            get { return tPValue; }
            set
            {
                SetProperty(ref tPValue, value);
            }
        }

        /// <summary>
        /// If the shared buffer already holds an order with this ID, its SL, TP and amount are
        /// copied onto that buffered instance and both strings are rebuilt from ManageOrders.
        /// Otherwise the incoming order is added to the list and its values are appended to the
        /// existing strings.
        /// </summary>
        public void updateSLTP(PendingOrder pendingOrder)
        {
            GarmeNix.Responses.PendingOrder order = VertexAppManager.Instance.DataBuffer.GetOrder(pendingOrder.Id);
            if (order != null)
            {
                order.Sl = pendingOrder.Sl;
                order.Tp = pendingOrder.Tp;
                order.Amount = pendingOrder.Amount;
                BuildSLTPString();
            }
            else
            {
                // When the order has a non-empty ManagedTktid, any equal entry is removed and the
                // strings are rebuilt first, so the append below starts from the list without the
                // old copy.
                RemoveSLTPOrder(pendingOrder);
                ManageOrders.Add(pendingOrder);
                // A zero SL or TP is skipped, and the first non-zero value is written without a
                // leading comma.
                if (SLValues == "")
                {
                    if (pendingOrder.Sl != 0)
                        SLValues = VFXUtils.SetPrice(pendingOrder.Sl, pendingOrder.OrderSymbol);
                }
                else
                {
                    if (pendingOrder.Sl != 0)
                        SLValues = SLValues + "," + VFXUtils.SetPrice(pendingOrder.Sl, pendingOrder.OrderSymbol);
                }

                if (TPValues == "")
                {
                    if (pendingOrder.Tp != 0)
                        TPValues = VFXUtils.SetPrice(pendingOrder.Tp, pendingOrder.OrderSymbol);
                }
                else
                {
                    if (pendingOrder.Tp != 0)
                        TPValues = TPValues + "," + VFXUtils.SetPrice(pendingOrder.Tp, pendingOrder.OrderSymbol);
                }

            }

        }

        public void RemoveSLTPOrder(GarmeNix.Responses.PendingOrder order)
        {
            // Orders with an empty ManagedTktid stay in the list untouched. Otherwise Remove
            // matches by Equals, and the strings are rebuilt even if nothing matched.
            if (order.ManagedTktid != "")
            {
                ManageOrders.Remove(order);
                BuildSLTPString();
            }
        }

        public void BuildSLTPString()
        {
            string slvals = "", tpvals = "";

            // The two strings are built independently, each skipping zeros. For example, orders
            // with SL 0/TP 1.5 and SL 1.2/TP 1.6 give SL "1.2" and TP "1.5,1.6", in SetPrice's
            // format.
            foreach (PendingOrder order in ManageOrders)
            {
                if (slvals == "")
                {
                    if (order.Sl != 0)
                        slvals = VFXUtils.SetPrice(order.Sl, order.OrderSymbol);
                }
                else
                {
                    if (order.Sl != 0)
                        slvals += "," + VFXUtils.SetPrice(order.Sl, order.OrderSymbol);
                }

                if (tpvals == "")
                {
                    if (order.Tp != 0)
                        tpvals = VFXUtils.SetPrice(order.Tp, order.OrderSymbol);
                }
                else
                {
                    if (order.Tp != 0)
                        tpvals += "," + VFXUtils.SetPrice(order.Tp, order.OrderSymbol);
                }
            }
            // Assigning through the properties raises PropertyChanged only when the joined text
            // actually differs.
            SLValues = slvals;
            TPValues = tpvals;
        }

        private string _NetHedge = "";
        [JsonProperty("Time")]
        public string Ftime;
        private string time;
        public string Time
        {
            get { return Ftime; }
            set
            {
                // The incoming text is converted with the server's GMT and the local offset, and
                // the converted string is what gets stored in Ftime. The getter returns Ftime
                // unchanged.
                value = VFXUtils.FormatDate(
                value,
                VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt,
                VertexAppManager.Instance.DataBuffer.GmtOffset,
                "dd/MM/yyyy HH:mm:ss",
                "Open Position");

                SetProperty(ref Ftime, value);
            }
        }

        private string _PosrDesc;
        public string PosDesc
        {
            // Composed on every read from the localized side, FormattedAmount, SymbolName and the
            // unformatted OpenPrice. No change notification is raised for it.
            get { return $"{BuySellDesc} {FormattedAmount} {SymbolName} {LocalizationResourceManager.Current.GetValue("At")} {OpenPrice}"; }
        }

        public string ChartPosDesc
        {
            get { return $"{BuySellDesc} {FormattedAmount} {LocalizationResourceManager.Current.GetValue("At")} {OpenPrice}"; }
        }

        private string _CloseButtonDesc = "";
        public string CloseButtonDesc
        {
            get { return _CloseButtonDesc; }
            set { SetProperty(ref _CloseButtonDesc, value); }
        }


        private decimal amount;
        [JsonProperty("Amount")]
        public decimal Amount
        {
            get { return amount; }
            set
            {
                try
                {
                    // The amount is stored first. If PosSymbol is null, the exception from the
                    // lookups below is passed to TrackError and the amount stays set without
                    // commission or profit.
                    SetProperty(ref amount, value);

                    // The same exit-side rule as CurrentPrice: bid for a buy, ask otherwise.
                    decimal PriceToUse;
                    if (BuySell == 1
                        )
                        PriceToUse = PosSymbol.BidWithSpread;
                    else
                        PriceToUse = PosSymbol.AskWithSpread;

                    // Symbol commission is charged per unit and stored as a negative cost, e.g.
                    // 0.5 on an amount of 2 gives -1.00. A zero symbol commission leaves any
                    // earlier Commission in place.
                    if (PosSymbol.Commission != 0)
                    {
                        Commission = -PosSymbol.Commission * value;
                    }

                    // Interest and the commission just set are passed in, so ProfitLoss reflects
                    // them; setting it also refreshes ProfitColor.
                    ProfitLoss = PosSymbol.DealProfit(
                        OpenPrice, 
                        PriceToUse, 
                        amount, BuySell, 
                        Interest, 
                        Commission,
                        true);

                    // FormatValues sets view-bound properties, so it is queued to the main thread
                    // and runs after this setter returns.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FormatValues();
                    });
                }
                catch (Exception ex)
                {
                    VertexAppManager.Instance.TrackError(ex);
                }
            }
        }

        private string formattedAmount;
        public string FormattedAmount
        {
            get { return formattedAmount; }
            set { SetProperty(ref formattedAmount, value); }
        }

        public string formattedCurrentPrice;
        public string FormattedCurrrentPrice
        {
            get { return formattedCurrentPrice; }
            set 
            { 
                SetProperty(ref formattedCurrentPrice, value); 
            }
        }

        public string FormattedOpenVal;

        public string FormattedClosePrice;

        private System.Drawing.Color profitColor;
        public System.Drawing.Color ProfitColor
        {
            get { return profitColor; }
            set { SetProperty(ref profitColor, value); }
        }

        public string formattedOpenPrice;
        public string FormattedOpenPrice
        {
            get { return formattedOpenPrice; }
            set
            {
            // The joined text uses the incoming value and the current-price backing field, and it
            // is built before the open price is stored, e.g. "1.10" and "1.12" give "1.10-->1.12".
            FormattedOpenAndCurrent = value + "-->" + formattedCurrentPrice;
            SetProperty(ref formattedOpenPrice, value);
            }
        }
        public string FormattedStopLoss;
        public string FormattedTakeProfit;

        private string _BuySellDesc;
        public string BuySellDesc
        {
            get
            {
                // The getter ignores what the setter stored. Each read recomputes the text from
                // BuySell and overwrites the backing field without notifying.
                if (BuySell == 1)
                    return _BuySellDesc = LocalizationResourceManager.Current.GetValue("BUY");
                else
                    return _BuySellDesc = LocalizationResourceManager.Current.GetValue("SELL");
            }
            set { SetProperty(ref _BuySellDesc, value); }
        }

        public string FormattedRefPrice;
        public Xamarin.Forms.Color ChartColor;
        [JsonProperty("TransType")]
        public string TransType { get; set; }

        MWSymbol _PosSymbol;
        public MWSymbol PosSymbol { get { return _PosSymbol; } set { _PosSymbol = value; } }

        /// <summary>
        /// Stops the symbol's price changes from reaching this position once it leaves the buffers.
        /// </summary>
        public void Detach()
        {
            // Removes one handler added by a SymbolId assignment; it does nothing when no symbol
            // was resolved.
            if (_PosSymbol != null)
                _PosSymbol.PropertyChanged -= Symbol_PropertyChanged;
        }

        bool _isChecked;
        public bool isChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        PendingOrder _MOrder;
        public PendingOrder MOrder { get { return _MOrder; } set { _MOrder = value; } }
        #endregion

        #region Event callbacks

        void Symbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the price on the side the position would close at matters: bid ticks update
            // buys, and ask ticks update sells, which here must be exactly -1. Other property
            // names are ignored.
            switch (e.PropertyName)
            {
                
                case "BidWithSpread":
                    {
                        if (BuySell == 1)
                        {

                            // The tick is used only when the main tab page is child 4 or 2, or the
                            // account summary is expanded with a positive PosCounts. The top of
                            // the navigation stack must also have FlyoutPage1's type; otherwise
                            // the tick is dropped.
                            if (VertexAppManager.Instance.MainPage.CurrentPage == VertexAppManager.Instance.MainPage.Children[4]
                                || VertexAppManager.Instance.MainPage.CurrentPage == VertexAppManager.Instance.MainPage.Children[2]
                                || (VertexAppManager.Instance.DataBuffer.AccountSummary.isExpaneded && PosCounts > 0))
                            {
                                if (Application.Current.MainPage.Navigation.NavigationStack.Last().GetType() == VertexAppManager.Instance.FlyoutPage1.GetType())
                                {
                                    // FormattedCurrrentPrice is set before the joined string is
                                    // built, so the string carries the new price.
                                    ProfitLoss = PosSymbol.DealProfit(OpenPrice, PosSymbol.BidWithSpread, Amount, BuySell, Interest, Commission, true);
                                    FormattedCurrrentPrice = PosSymbol.FormattedBidWithSpread;

                                    FormattedOpenAndCurrent = FormattedOpenPrice + "-->" + formattedCurrentPrice;
                                }
                            }
                        }
                    }
                    break;
                case "AskWithSpread":
                    {
                        if (BuySell == -1)
                        {
                            if (VertexAppManager.Instance.MainPage.CurrentPage == VertexAppManager.Instance.MainPage.Children[4]
                                || VertexAppManager.Instance.MainPage.CurrentPage == VertexAppManager.Instance.MainPage.Children[2]
                                || (VertexAppManager.Instance.DataBuffer.AccountSummary.isExpaneded && PosCounts > 0))
                            {
                                if (Application.Current.MainPage.Navigation.NavigationStack.Last().GetType() == VertexAppManager.Instance.FlyoutPage1.GetType())
                                {
                                    ProfitLoss = PosSymbol.DealProfit(OpenPrice, PosSymbol.AskWithSpread, Amount, BuySell, Interest, Commission, true);
                                    FormattedCurrrentPrice = PosSymbol.FormattedAskWithSpread;
                                    FormattedOpenAndCurrent = FormattedOpenPrice + "-->" + formattedCurrentPrice;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion


        public void FormatValues()
        {
            // The current price goes straight to the backing field and raises no notification. It
            // must be set before FormattedOpenPrice, whose setter joins it into
            // FormattedOpenAndCurrent.
            formattedCurrentPrice = VFXUtils.SetPrice(CurrentPrice, PosSymbol);
            FormattedAmount = VFXUtils.SetAmmount(Amount, PosSymbol);
            // Close and reference prices are plain fields, so views bound to them are not
            // notified.
            FormattedClosePrice = VFXUtils.SetPrice(ClosePrice,PosSymbol);
            FormattedOpenPrice = VFXUtils.SetPrice(OpenPrice, PosSymbol);
            FormattedRefPrice = VFXUtils.SetPrice(RefPrice, PosSymbol);
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected bool SetProperty<T>(ref T backingStore, T value,
            [System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = "",
            Action onChanged = null)
        {
            // Same rule as the other models: an equal value under default equality returns false
            // and raises nothing.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            if (onChanged != null)
                onChanged();

            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = "")
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null reference.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
