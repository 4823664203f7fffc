/*
 * Holds one pending or managing order read from JSON and keeps its display text, colors and
 * current price in step with live quotes. Setting Symbol subscribes to the matching entry in the
 * shared symbol buffer, and every change there reruns a refresh that picks bid or ask by order
 * kind and side. Setting TransType does the main formatting on the main thread: it resolves the
 * symbol, links a managed position, calls FormatValues and sets the description and chart color.
 * Setting ManagedTktid separately adds this order to its open position's ManageOrders. Most text
 * properties notify through SetProperty, while CurrentPrice, ChartColor, Position and OrderSymbol
 * change silently.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.Responses
{
    /// <summary>
    /// Several setters defer their work to the main thread, so Position, transType and the
    /// formatted texts are only consistent once those callbacks have run.
    /// </summary>
    public class PendingOrder : INotifyPropertyChanged, INotifyCollectionChanged
        {
            /// <summary>
            /// Filled from ManagedTktid; the ST branches of the price refresh, BuySellDesc and the
            /// TransType setter read it, and do nothing or return empty text when it is null.
            /// </summary>
            public OpenPosition Position;
            /// <summary>
            /// managedTicket backs ManagedTktid; managedPosition is looked up again from that
            /// ticket in the TransType setter and supplies the price shown in OrderDesc and
            /// ChartOrderDesc for ST orders.
            /// </summary>
            private string managedTicket;
            private OpenPosition managedPosition;

            /// <summary>
            /// Set only in the TransType callback from kind and side; as a plain field its changes
            /// raise no notification.
            /// </summary>
            public Xamarin.Forms.Color ChartColor;
        private long _SymbolID;
        private decimal sl;
        private decimal tp;
        private string note;
        private string time;
        /// <summary>
        /// The JSON key is attached to the field, so Newtonsoft can write it directly, bypassing
        /// the Amount setter and its change notification.
        /// </summary>
        [JsonProperty("Amount")]
        private decimal amount;
        private string _TypeDesc;
        private string _BuySellDesc;
        private string _FormattedCurrentAndOpenPrice;
        private string formattedAmount;
        private string formattedCurrrentPrice;
        private string formattedCurrrentPriceAndOpenPrice;
        private string formattedOpenPrice;
        private string formattedStopLoss;
        private string formattedTakeProfit;
        private MWSymbol _OrderSymbol;
        /// <summary>
        /// Written only inside the TransType main-thread callback, so the getter returns the old
        /// value until that callback runs.
        /// </summary>
        private string transType;
        private bool _isChecked;
        /// <summary>
        /// Stored as Xamarin.Forms.Color even though PriceColor is exposed as System.Drawing.Color.
        /// </summary>
        private Xamarin.Forms.Color pricecolor;


        private void OrderSymbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
       
           
        }

        
        /// <summary>
        /// Computed on every read without notification: true when no server is selected, otherwise
        /// the inverse of the selected server's DisableCloseAll.
        /// </summary>
        public bool EnableCloseAll
            {
                get
                {
                    if (VertexAppManager.Instance.SelectedServer == null) { return true; }
                    return ! VertexAppManager.Instance.SelectedServer.DisableCloseAll;
                }
            }


            [JsonProperty("OpenPrice")]
            public decimal OpenPrice { get; set; }

            /// <summary>
            /// An empty string only stores the ticket; any other value queues a lookup of the open
            /// position and registers this order with it.
            /// </summary>
            [JsonProperty("ManagedTKTID")]
            public string ManagedTktid
            {
                get { return managedTicket; }
                set
                {
                    managedTicket = value;
                    if (value != "")
                    {
                        // Xamarin.Essentials runs this at once when already on the main thread and
                        // queues it from other threads, so Position may still hold its old value
                        // when the setter returns.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Position = VertexAppManager.Instance.DataBuffer.GetOpenPosition(value);

                            if (Position == null) return;

                            if (Position.BuySell == 1)
                            {
                                CurrentPrice = Position.CurrentPrice;
                                // Written to the backing field, so no PropertyChanged is raised
                                // for FormattedCurrrentPrice here.
                                formattedCurrrentPrice = Position.formattedCurrentPrice;
                            }
                            else
                            {
                                CurrentPrice = Position.CurrentPrice;
                                formattedCurrrentPrice = Position.formattedCurrentPrice;
                            }

                            // Dropping any entry with the same Id first keeps this order listed
                            // once in ManageOrders when the ticket is set again or a new copy of
                            // the order arrives.
                            var existSLTPOrder = Position.ManageOrders.FirstOrDefault(x => x.Id == this.Id);
                            if (existSLTPOrder != null)
                                Position.RemoveSLTPOrder(existSLTPOrder);

                            Position.ManageOrders.Add(this);
                            // Called only after ManageOrders already holds this order.
                            Position.BuildSLTPString();
                        });
                    }
                }
            }


            /// <summary>
            /// Plain accessors without notification; the TransType setter fills the field, while
            /// ManagedTktid fills the separate Position field.
            /// </summary>
            public OpenPosition ManagedPosition
            {
                get { return managedPosition; }
                set { managedPosition = value; }
            }

            /// <summary>
            /// Raw price with no notification; bindings see price changes through
            /// FormattedCurrrentPrice and PriceColor.
            /// </summary>
            [JsonProperty("CurrentPrice")]
            public decimal CurrentPrice { get; set; }

            [JsonProperty("Symbol")]
            public long Symbol
            {
                get { return _SymbolID; }
                // Each assignment detaches the handler from the previous symbol before attaching
                // it to the symbol that is found.
                set
                {
                    if (_OrderSymbol != null)
                        _OrderSymbol.PropertyChanged -= OrderSymbol_PropertyChanged1;
                    _SymbolID = value;
                    // The lookup uses the getter, which already returns the new id; when nothing
                    // is found no handler is attached, so the order gets no live updates.
                    VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Symbol, out _OrderSymbol);
                    if (_OrderSymbol != null)
                    {
                        OrderSymbol.PropertyChanged += OrderSymbol_PropertyChanged1;
                    }

                }
            }

        /// <summary>
        /// The accessors convert between System.Drawing.Color and the stored Xamarin.Forms.Color;
        /// the setter notifies under the name PriceColor only when the converted value differs.
        /// </summary>
        public System.Drawing.Color PriceColor
        {
            get
            {
                return pricecolor;
            }
            set
            {
                SetProperty<Xamarin.Forms.Color>(ref pricecolor, value);
            }
        }

        /// <summary>
        /// Refreshes CurrentPrice, its formatted text and PriceColor from the subscribed symbol or
        /// the managed position; FormatValues also calls it with null arguments, which it never
        /// reads.
        /// </summary>
        private void OrderSymbol_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
            // A null transType, as before the TransType callback has run, goes to default, as do
            // Market Order and Close.
            switch (transType)
            {
                case "LO":
                    {
                        // Codes -1 and -2 take the bid side and 1 and 2 the ask side; any other
                        // code leaves every value unchanged.
                        if (BuySell == -1 || BuySell == -2)
                        {
                            CurrentPrice = OrderSymbol.BidWithSpread;
                            FormattedCurrrentPrice = OrderSymbol.FormattedBidWithSpread;
                            // With open text 1.1000 and current text 1.1050 this gives
                            // 1.1000-->1.1050; an open text of Market is first replaced by its
                            // localized form through the FormattedOpenPrice getter.
                            FormattedCurrentAndOpenPrice = FormattedOpenPrice + "-->" + FormattedCurrrentPrice;
                            PriceColor = OrderSymbol.BidColor;
                        }
                        else if (BuySell == 1 || BuySell == 2)
                        {

                            CurrentPrice = OrderSymbol.AskWithSpread;
                            FormattedCurrrentPrice = OrderSymbol.FormattedAskWithSpread;
                            FormattedCurrentAndOpenPrice = FormattedOpenPrice + "-->" + FormattedCurrrentPrice;
                            PriceColor = OrderSymbol.AskColor;
                        }
                        break;
                    }
                case "ST":
                    {
                        // Stop orders follow the managed position's price instead of the symbol
                        // and clear the combined open/current text; without Position nothing
                        // changes.
                        if (Position == null) break;

                        CurrentPrice = Position.CurrentPrice;
                        FormattedCurrrentPrice = Position.formattedCurrentPrice;
                        PriceColor = Position.PosSymbol.BidColor;
                        FormattedCurrentAndOpenPrice = "";

                        break;
                    }
                case "DL":
                    {
                        // Only -1 takes the bid; every other code takes the ask, and the combined
                        // text is left as it was.
                        if (BuySell == -1)
                        {
                            CurrentPrice = OrderSymbol.BidWithSpread;
                            FormattedCurrrentPrice = OrderSymbol.FormattedBidWithSpread;
                            PriceColor = OrderSymbol.BidColor;
                        }
                        else
                        {
                            CurrentPrice = OrderSymbol.AskWithSpread;
                            FormattedCurrrentPrice = OrderSymbol.FormattedAskWithSpread;
                            PriceColor = OrderSymbol.AskColor;
                        }

                        break;
                    }
                default:
                    {
                        // Here code 1 takes the bid and everything else the ask, the opposite
                        // pairing to the LO branch, where 1 takes the ask.
                        if (BuySell == 1)
                        {
                            CurrentPrice = OrderSymbol.BidWithSpread;
                            FormattedCurrrentPrice = OrderSymbol.FormattedBidWithSpread;
                            PriceColor = OrderSymbol.BidColor;
                        }
                        else
                        {
                            CurrentPrice = OrderSymbol.AskWithSpread;
                            FormattedCurrrentPrice = OrderSymbol.FormattedAskWithSpread;
                            PriceColor = OrderSymbol.AskColor;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Changes notify only Sl; FormattedStopLoss is rebuilt only by FormatValues, where zero
        /// means no stop loss and gives an empty string.
        /// </summary>
        [JsonProperty("SL")]
            public decimal Sl
            {
                get { return sl; }
                set { SetProperty(ref sl, value); }
            }

            /// <summary>
            /// As with Sl, FormattedTakeProfit follows only through FormatValues, and zero gives an
            /// empty string.
            /// </summary>
            [JsonProperty("TP")]
            public decimal Tp
            {
                get { return tp; }
                set { SetProperty(ref tp, value); }
            }

            [JsonProperty("SymbolName")]
            public string SymbolName { get; set; }

            /// <summary>
            /// For LO, -1, -2, 1 and 2 select the SELLLIMIT, SELLSTOP, BUYLIMIT and BUYSTOP texts
            /// in BuySellDesc; the Market Order, Close and default branches test only for 1, and
            /// the DL price branch only for -1.
            /// </summary>
            [JsonProperty("BuySell")]
            public long BuySell { get; set; }

            public string Note
            {
                get { return note; }
                set { SetProperty(ref note, value); }
            }

            /// <summary>
            /// Compared with ManageOrders entries to avoid duplicates and printed after # in
            /// OrderDesc.
            /// </summary>
            [JsonProperty("ID")]
            public long Id { get; set; }

            [JsonProperty("Time")]
            public string Time
            {
                get { return time; }
                set
                {
                    // The raw server time is converted with the server GMT and the local offset
                    // and stored already formatted, so the getter never returns the raw value.
                    var newValue = VFXUtils.FormatDate(value, VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "dd/MM/yyyy HH:mm:ss", "Pending Order");
                    SetProperty(ref time, newValue, "Time");
                }
            }

            /// <summary>
            /// Changing Amount does not update FormattedAmount; only FormatValues does.
            /// </summary>
            public decimal Amount
            {
                get { return amount; }
                set { SetProperty(ref amount, value); }
            }

            public string FormattedAmount
            {
                get { return formattedAmount; }
                set { SetProperty(ref formattedAmount, value); }
            }

            public string FormattedCurrrentPrice
            {
                get
                {
                    // Only a stored value exactly equal to Market is swapped for the localized
                    // MarketPrice text; notifications still compare the raw stored value.
                    if (formattedCurrrentPrice == "Market")
                        return LocalizationResourceManager.Current.GetValue("MarketPrice");
               
                    return formattedCurrrentPrice;
                }
                set
                {
                    SetProperty(ref formattedCurrrentPrice, value);
                }

            }

            public string TypeDesc
            {
                get { return _TypeDesc; }
                set { SetProperty(ref _TypeDesc, value); }
            }

            public string FormattedOpenPrice
            {
                get
                {
                    if (formattedOpenPrice == "Market")
                        return LocalizationResourceManager.Current.GetValue("MarketPrice");

                    return formattedOpenPrice;
                }
                set { SetProperty(ref formattedOpenPrice, value); }
            }

            public string FormattedStopLoss
            {
                get { return formattedStopLoss; }
                set { SetProperty(ref formattedStopLoss, value); }
            }

            public string FormattedTakeProfit
            {
                get { return formattedTakeProfit; }
                set { SetProperty(ref formattedTakeProfit, value); }
            }

            public string BuySellDesc
            {
                // Computed on every read from TransType and BuySell, never from _BuySellDesc, so
                // assigning the property only raises PropertyChanged to make bindings read the
                // computed text again.
                get
                {
                    if (TransType == "LO")
                    {
                        if (BuySell == -1)
                            return LocalizationResourceManager.Current.GetValue("SELLLIMIT");
                        else if (BuySell == -2)
                            return LocalizationResourceManager.Current.GetValue("SELLSTOP");
                        else if (BuySell == 1)
                            return LocalizationResourceManager.Current.GetValue("BUYLIMIT");
                        else if (BuySell == 2)
                            return LocalizationResourceManager.Current.GetValue("BUYSTOP");
                        return "";
                    }
                    else if (TransType == "Market Order")
                    {
                        if (BuySell == 1)
                            return LocalizationResourceManager.Current.GetValue("BUY");
                        else
                            return LocalizationResourceManager.Current.GetValue("SELL");
                    }
                    else if (TransType == "ST")
                    {
                        // For ST the wording follows the managed position's side, not this order's
                        // BuySell: a position with BuySell 1 gives SellManage, any other gives
                        // BuyManage.
                        if (Position == null) return "";

                        if (Position.BuySell == 1)
                            return LocalizationResourceManager.Current.GetValue("SellManage");
                        return LocalizationResourceManager.Current.GetValue("BuyManage");
                    }
                    else if (TransType == "Close")
                    {
                        if (BuySell == 1)
                            return LocalizationResourceManager.Current.GetValue("SellClose");
                        return LocalizationResourceManager.Current.GetValue("BuyClose");
                    }
                    else if (TransType == "DL")
                    {
                        return LocalizationResourceManager.Current.GetValue("Delivery");
                    }
                    return LocalizationResourceManager.Current.GetValue("Undefined");
                }
                set { SetProperty(ref _BuySellDesc, value); }
            }

            public string OrderDesc
            {
                // For example an LO order with BuySell 1, amount text 1.00, symbol EURUSD, open
                // text 1.1000 and Id 42 gives the BUYLIMIT text, 1.00 EURUSD, the At text, 1.1000
                // and #42.
                get
                {
                    // ST orders show ManagedPosition's open price instead of their own, and a null
                    // ManagedPosition leaves that slot blank; kinds other than ST and LO give an
                    // empty string.
                    if (TransType == "ST")
                        return string.Format("{0} {1} {2} {3} {4} #{5}", BuySellDesc, FormattedAmount, SymbolName, LocalizationResourceManager.Current.GetValue("At"), ManagedPosition?.FormattedOpenPrice, Id);
                    else if (TransType == "LO")
                        return string.Format("{0} {1} {2} {3} {4} #{5}", BuySellDesc, FormattedAmount, SymbolName, LocalizationResourceManager.Current.GetValue("At"), FormattedOpenPrice, Id);

                    return "";
                }
            }

            public string ChartOrderDesc
            {
                get
                {
                    // Like OrderDesc but with no symbol or Id; ST uses the STOPLOSS text rather
                    // than BuySellDesc.
                    if (TransType == "ST")
                        return $"{LocalizationResourceManager.Current.GetValue("STOPLOSS")} {FormattedAmount} {LocalizationResourceManager.Current.GetValue("At")} {ManagedPosition?.FormattedOpenPrice}";
                    else if (TransType == "LO")
                    {
                        return $"{BuySellDesc} {FormattedAmount} {LocalizationResourceManager.Current.GetValue("At")} {FormattedOpenPrice}"; 
                    }

                    return "";
                }
            }


            public string FormattedCurrentAndOpenPrice
            {
                get
                {
                    // Combined strings such as 1.1000-->1.1050 pass through unchanged; only the
                    // exact text Market is localized.
                    if (_FormattedCurrentAndOpenPrice == "Market")
                        return LocalizationResourceManager.Current.GetValue("MarketPrice");
                    return _FormattedCurrentAndOpenPrice;
                }
                set { SetProperty(ref _FormattedCurrentAndOpenPrice, value); }
            }

            /// <summary>
            /// Assigning here raises no notification and does not move the PropertyChanged
            /// subscription, which only the Symbol setter manages.
            /// </summary>
            public MWSymbol OrderSymbol
            {
                get { return _OrderSymbol; }
                set
                {
                    _OrderSymbol = value;

                }
            }



            /// <summary>
            /// Setting this starts the main formatting pass, which reads Symbol, OpenPrice,
            /// BuySell, Amount, Sl, Tp, ManagedTktid and Position, so those should already hold
            /// their values when the callback runs.
            /// </summary>
            [JsonProperty("TransType")]
            public string TransType
            {
                get { return transType; }
                set
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        transType = value;
                        // transType is stored before this check, so with no DataBuffer the kind is
                        // known but nothing is formatted.
                        if (VertexAppManager.Instance.DataBuffer == null) return;

                        // Without the symbol in SymbolsBuffer nothing is formatted.
                        VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Symbol, out _OrderSymbol);
                        if (_OrderSymbol == null) return;
                        FormattedOpenPrice = VFXUtils.SetPrice(OpenPrice, OrderSymbol);
                        // Overwrites any SymbolName that came from JSON with the buffer's symbol
                        // name.
                        SymbolName = OrderSymbol.Name;


                        if (!string.IsNullOrEmpty(ManagedTktid))
                        {
                            // Looked up by ticket separately from Position; updateSLTP receives
                            // this order only when the position exists.
                            managedPosition = VertexAppManager.Instance.DataBuffer.GetOpenPosition(managedTicket);

                            if (managedPosition != null)
                            {
                                managedPosition.updateSLTP(this);
                            }
                        }

                        // Runs before the per-kind branch below, which for LO also resets the raw
                        // CurrentPrice; the chart colors in each branch are fixed per kind and
                        // side.
                        FormatValues();

                        if (transType == "LO")
                        {
                            if (BuySell == -1)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("SELLLIMIT");
                                CurrentPrice = OrderSymbol.BidWithSpread;
                                ChartColor = Xamarin.Forms.Color.FromHex("#8C067E");
                            }
                            else if (BuySell == -2)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("SELLSTOP");
                                CurrentPrice = OrderSymbol.BidWithSpread;
                                ChartColor = Xamarin.Forms.Color.Red;
                            }
                            else if (BuySell == 1)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("BUYLIMIT");

                                CurrentPrice = OrderSymbol.AskWithSpread;
                                ChartColor = Xamarin.Forms.Color.FromHex("#063b8c");
                            }
                            else if (BuySell == 2)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("BUYSTOP");
                                CurrentPrice = OrderSymbol.AskWithSpread;
                                ChartColor = Xamarin.Forms.Color.Sienna;
                            }

                        }
                        else if (transType == "Market Order")
                        {
                            if (BuySell == 1)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("BUY");
                                ChartColor = Xamarin.Forms.Color.IndianRed;
                            }
                            else
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("SELL");
                                ChartColor = Xamarin.Forms.Color.Lavender;
                            }
                        }

                        else if (transType == "ST")
                        {
                            // Needs Position from the ManagedTktid callback; if that has not run
                            // yet, the ST description, color and prices stay unset.
                            if (Position == null) return;

                            if (Position.BuySell == 1)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("SellManage");
                                ChartColor = Xamarin.Forms.Color.Red;
                            }
                            else
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("BuyManage");
                                ChartColor = Xamarin.Forms.Color.Teal;
                            }


                            CurrentPrice = Position.CurrentPrice;
                            FormattedCurrrentPrice = Position.formattedCurrentPrice;
                            FormattedCurrentAndOpenPrice = "";
                        }
                        else if(transType == "Close")
                        {
                            if (BuySell == 1)
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("SellClose");
                                ChartColor = Xamarin.Forms.Color.Tomato;
                            }
                            else
                            {
                                BuySellDesc = LocalizationResourceManager.Current.GetValue("BuyClose");
                                ChartColor = Xamarin.Forms.Color.DeepPink;
                            }

                        }
                        else if(transType == "DL")
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("Delivery");
                            ChartColor = Xamarin.Forms.Color.Gold;
                        }
                        else
                        {
                            BuySellDesc = LocalizationResourceManager.Current.GetValue("Undefined");
                            ChartColor = Xamarin.Forms.Color.Gray;
                        }
                    });
                }
            }


            public bool isChecked
            {
                get { return _isChecked; }
                set { SetProperty(ref _isChecked, value); }
            }

            /// <summary>
            /// Rebuilds every formatted text from the numeric fields and the symbol buffer; it
            /// needs DataBuffer to be set and is public, so it can be called again after values
            /// change.
            /// </summary>
            public void FormatValues()
            {
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Symbol, out _OrderSymbol);

                FormattedAmount = VFXUtils.SetAmmount(Amount, _OrderSymbol);

                // Pulls the live bid or ask for this kind and side before formatting, so
                // CurrentPrice below is the refreshed price.
                OrderSymbol_PropertyChanged1(null, null);
                // Replaces the formatted text the refresh just set with one formatted from
                // CurrentPrice itself; for ST this formats the position's price using the order's
                // symbol.
                FormattedCurrrentPrice = VFXUtils.SetPrice(CurrentPrice, _OrderSymbol);
                FormattedOpenPrice = VFXUtils.SetPrice(OpenPrice, _OrderSymbol);
                if (Sl != 0)
                    FormattedStopLoss = VFXUtils.SetPrice(Sl, _OrderSymbol);
                else
                    FormattedStopLoss = "";
                if (Tp != 0)
                    FormattedTakeProfit = VFXUtils.SetPrice(Tp, _OrderSymbol);
                else
                    FormattedTakeProfit = "";

                // Only LO orders get the combined open-->current text here; ST clears it in the
                // refresh and other kinds leave it untouched.
                if (transType == "LO")
                {
                    FormattedCurrentAndOpenPrice = FormattedOpenPrice + "-->" + FormattedCurrrentPrice;
                }
            }


            public event PropertyChangedEventHandler PropertyChanged;
            public event NotifyCollectionChangedEventHandler CollectionChanged;

            /// <summary>
            /// Returns false and raises nothing when the new value equals the old one under the
            /// default comparer; otherwise stores it, runs onChanged, then notifies under the
            /// caller's property name.
            /// </summary>
            protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
            {
                // For decimals 1.0 and 1.00 compare equal, so a change only in scale raises no
                // notification.
                if (EqualityComparer<T>.Default.Equals(backingStore, value))
                    return false;

                backingStore = value;
                onChanged?.Invoke();
                OnPropertyChanged(propertyName);
                return true;
            }

            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // Copies the handler first so an unsubscription between the null check and the
                // call cannot cause a null reference.
                var changed = PropertyChanged;
                if (changed == null)
                    return;

                changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
       

    }
}
