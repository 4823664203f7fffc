/*
 * Bindable model of one order row. Raw prices and amounts arrive as plain properties. FormatValues
 * turns them into display strings using the symbol looked up by ID in the shared VertexAppManager
 * symbols buffer. Setting Symbol does the same lookup and copies the symbol's name, and the Time
 * setter reformats incoming timestamps against the server and local GMT offsets. Most
 * display-facing properties go through SetProperty, which raises PropertyChanged only when a value
 * really changes. Assign Symbol, the amounts and the prices before calling FormatValues, because
 * the formatted strings are not recomputed on their own.
 */
using GarmeNix.Responses;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using VFXConnections;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Helpers;
using System.Collections.Specialized;
using System.ComponentModel;
using MvvmHelpers;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace GarmeNix.Responses
{
    public class  FixedOrder : INotifyPropertyChanged, INotifyCollectionChanged
    {
        public Color ChartColor;
        /// <summary>
        /// Recomputed on every read from the currently selected server: it is true when no server
        /// is selected, and otherwise the inverse of that server's DisableCloseAll. It raises no
        /// change notification, so bindings do not refresh when the server changes.
        /// </summary>
        public bool EnableCloseAll
        {
            get {
                if (VertexAppManager.Instance.SelectedServer == null)
                {
                    return true;
                }
                return !VertexAppManager.Instance.SelectedServer.DisableCloseAll;
            }
        }
        /// <summary>
        /// OpenPrice and CurrentPrice hold raw values and raise no notification. The UI-facing text
        /// is FormattedOpenPrice and FormattedCurrrentPrice, which FormatValues fills.
        /// </summary>
        public decimal OpenPrice { get; set; }

        public decimal CurrentPrice { get; set; }

        
        private long _SymbolID;
        public long Symbol {
            get {
                return _SymbolID;
            }
            // The lookup reads the getter, so it already sees the new ID. SymbolName is
            // overwritten only when a symbol is found; otherwise it keeps its previous text. No
            // PropertyChanged is raised here.
            set {
                _SymbolID = value;
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Symbol, out _OrderSymbol);
                if (_OrderSymbol != null)
                {
                    SymbolName = _OrderSymbol.Name;
                }
            }
        }

        Color pricecolor;

        public System.Drawing.Color PriceColor {
            get {
                return pricecolor;
            }
            set {
                SetProperty<Color>(ref pricecolor, value);
            }
        }

        public string SymbolName { get; set; }

        private string note;

        public string Note
        {
            get
            {
                return note;
            }
            set
            {
                SetProperty(ref note, value);
            }
        }

        [JsonProperty("ID")]
        public long Id { get; set; }

        public long MainTicket { get; set; }

        private string time;
        [JsonProperty("Time")]
        public string Time { get {
                return time;
            } 
            // The assigned text goes through VFXUtils.FormatDate with the server and local GMT
            // offsets, and the getter returns that result. Reading Time therefore gives the
            // formatted string, not the assigned one. Json.NET deserialization also passes through
            // this setter.
            set {
                var tme = VFXUtils.FormatDate(value, VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "dd/MM/yyyy HH:mm:ss", "Pending Order");

                SetProperty(ref time, tme);
            } 
        }

        private decimal amount;
        public decimal Amount {
            get {
                return amount;
            }
            set {

                SetProperty(ref amount, value);
            }
        }

        private decimal _deliveredAmount;
        public decimal DeliveredAmount {
            get {
                return _deliveredAmount;
            }
            set {
                SetProperty(ref _deliveredAmount, value);
            }
        }

        private decimal _remainingAmount;

        public decimal RemainingAmount {
            get{
                return _remainingAmount;
            }
            set {
                SetProperty(ref _remainingAmount, value);
            }
        }

        private string formattedAmount;
        public string FormattedAmount {
            get {
                return formattedAmount;
            }
            set {
                SetProperty(ref formattedAmount, value);
;            }
        }


        private string _FormattedRemainingAmount;

        public string FormattedRemainingAmount {
            get {
                return _FormattedRemainingAmount;
            }
            set {
                SetProperty(ref _FormattedRemainingAmount, value);
                ; 
            }
        }

        private string formattedCurrrentPrice;
        public string FormattedCurrrentPrice {
            get {
                return formattedCurrrentPrice;
            }
            set {
                SetProperty(ref formattedCurrrentPrice, value);
                ;
            }
        }

        private string formattedCurrrentPriceAndOpenPrice;
        private string formattedOpenPrice;
        public string FormattedOpenPrice {
            get {
                return formattedOpenPrice;
            }
            set {

                SetProperty(ref formattedOpenPrice, value);
                ;
            }
        }

        private string formattedStopLoss;
        private string formattedTakeProfit;
        public MWSymbol OrderSymbol { get {
                return _OrderSymbol;
            } 
            set {
                _OrderSymbol = value;
            } 
        }
        private MWSymbol _OrderSymbol;
        private bool _isChecked;

        public bool isChecked {
            get {
                return _isChecked;
            } 
            set {
                SetProperty(ref _isChecked, value);
            }
        }

        /// <summary>
        /// Re-reads the symbol from the buffer first, so formatting does not depend on whatever
        /// OrderSymbol was set to directly. Each of the four assignments raises PropertyChanged
        /// only if the resulting text differs from the old text.
        /// </summary>
        public void FormatValues()
        {
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Symbol, out _OrderSymbol);

            FormattedAmount = VFXUtils.SetAmmount(Amount, _OrderSymbol);
            FormattedRemainingAmount = VFXUtils.SetAmmount(RemainingAmount, _OrderSymbol);
            FormattedCurrrentPrice = VFXUtils.SetPrice(CurrentPrice, _OrderSymbol);
            FormattedOpenPrice = VFXUtils.SetPrice(OpenPrice, _OrderSymbol);
        }

        /// <summary>
        /// When the new value equals the stored one by the type's default comparer, this returns
        /// false and raises nothing. Otherwise it stores the value, runs onChanged, raises
        /// PropertyChanged under the caller's property name and returns true. For example, setting
        /// Note to its current text does nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
