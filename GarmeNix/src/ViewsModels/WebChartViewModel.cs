/*
 * Drives a chart page and quick buy and sell trades for one symbol. LoadData records the request,
 * sets Symbol and asks the client service for chart history, passing itself as the receiver.
 * OnCallBack then hands the symbol's ChartHistory to the page and marks it ready. Setting Symbol
 * rebuilds the min/max helper text and resets Amount to the symbol's minimum, and the Amount
 * setter validates the entry and updates HasAmountError and AmountError. SellTrade and BuyTrade
 * check the symbol and amount again, compute free margin from the account summary and place a
 * market order through the client service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Plugin.Connectivity;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using GarmeNix;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
    public class WebChartViewModel : BaseViewModel,INotifyPropertyChanged, INotifyCollectionChanged
    {
    
        MWSymbol symbol;
        bool enableDrawing;
        string amount;

        string _AmountHelperText;
        bool _HasAmountError;
        string _AmountError;


        /// <summary>
        /// This and the next three properties are written only by LoadData and keep the last chart
        /// request.
        /// </summary>
        public long ChartSymbolID
        {
            get;
            private set;
        }
        public int ChartPeriod
        {
            get;
            private set;
        }
        public string ChartToDate
        {
            get;
            private set;
        }
        public bool getChartHalfTick
        {
            get;
            private set;
        }

        /// <summary>
        /// The helper text is set before Amount. The Amount setter copies AmountHelperText into its
        /// error message, so the order matters. With no symbol, the helper text is empty and Amount
        /// becomes "1".
        /// </summary>
        public MWSymbol Symbol
        {
            get => symbol;
            set
            {
                SetProperty(ref symbol, value);
                AmountHelperText = value != null ? LocalizationResourceManager.Current.GetValue("Min") + ":" + value.FormattedMinAmount + ", "
                    + LocalizationResourceManager.Current.GetValue("Max") + ":" + value.FormattedMaxAmount + " " + value.AmountUnitDescription : "";
                Amount = value != null ? value.MinAmountPerDeal.ToString() : "1";
            }
        }


        public bool EnableDrawing
        {
            get => enableDrawing;
            set
            {
                SetProperty(ref enableDrawing, value);
            }
        }
        /// <summary>
        /// Read live from the globals buffer on each access.
        /// </summary>
        public long ValidLotsLocation
        {
            get => VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
        }

        /// <summary>
        /// Must be assigned before the history reply arrives, because OnCallBack reads it without a
        /// null check.
        /// </summary>
        public WebChartPage ChartPage { get; internal set; }

        /// <summary>
        /// The history is passed to ChartPage.tcs first. A live bar is set only when the symbol has
        /// ChartHalfTick data, and IsReady is set last.
        /// </summary>
        public override void OnCallBack()
        {
            ChartPage.tcs.SetResult(Symbol.ChartHistory);
            if (this.Symbol.ChartHalfTick != null)
            {
                ChartPage.SetLiveBar();
            }
            ChartPage.IsReady = true;
        }
        /// <summary>
        /// Assigning Symbol here also resets Amount to the symbol's minimum. Every '-' in both
        /// dates becomes '/'. Only the converted to-date is stored, while the from-date is used
        /// only for the request.
        /// </summary>
        public void LoadData(MWSymbol symbolid, int period, string fromdate, string todate, bool getHalfTick)
        {
            this.Symbol= symbolid;
            fromdate = fromdate.Replace('-', '/');
            this.ChartSymbolID = symbolid.Id;
            this.ChartPeriod = period;
            todate = todate.Replace('-', '/');
            this.ChartToDate = todate;
            this.getChartHalfTick = getHalfTick;
            VertexAppManager.Instance.ClientService.GetChartHistory(symbolid.Id, period, fromdate, todate, this, getHalfTick);
        }

        public ICommand SellCommand => new Command(SellTrade);

        /// <summary>
        /// Checks run in this order: the symbol must exist and be visible, then Amount must parse,
        /// then it must fall within the symbol's min and max. Unlike the Amount setter, this method
        /// does not check for a multiple of the minimum.
        /// </summary>
        async void SellTrade()
        {
            if (Symbol == null || !Symbol.IsVisible)
            {
                App.SaveInJournal($"Invalid Symbol for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidSymbol"));
                return;
            }

            if (!decimal.TryParse(Amount, out decimal amt))
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (decimal.Parse(Amount) < Symbol.MinAmountPerDeal || decimal.Parse(Amount) > Symbol.MaxAmountPerDeal)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            decimal FreeMargin;
            // A margin account uses the reported free margin. Any other account uses Balance +
            // Credit - NetProfit, so a balance of 1000, credit of 200 and net profit of 50 give
            // 1150.
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            else
                FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit -
                 VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;

            // A sell is sent with -1 and priced at BidWithSpread, along with the last tick time
            // and the symbol's last quote time.
            VertexAppManager.Instance.ClientService.newSellOrder(Symbol.Id, -1, amt,
                Symbol.BidWithSpread, FreeMargin, VertexAppManager.Instance.DataBuffer.LastTickTime, Symbol.LastQuoteTime, "",
                "", "", 0L, -1L, "", "");


        }

        public ICommand BuyCommand => new Command(BuyTrade);

        /// <summary>
        /// Runs the same checks and free-margin rule as SellTrade.
        /// </summary>
        async void BuyTrade()
        {
            if (Symbol == null || !Symbol.IsVisible)
            {
                App.SaveInJournal($"Invalid Symbol for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidSymbol"));
                return;
            }
            if (!decimal.TryParse(Amount, out decimal amt))
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (decimal.Parse(Amount) < Symbol.MinAmountPerDeal || decimal.Parse(Amount) > Symbol.MaxAmountPerDeal)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }

            decimal FreeMargin;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            else
                FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit -
                 VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;

            // A buy is sent with 1 and priced at AskWithSpread.
            VertexAppManager.Instance.ClientService.NewBuyOrder(Symbol.Id, 1, amt,
                Symbol.AskWithSpread, FreeMargin, VertexAppManager.Instance.DataBuffer.LastTickTime, Symbol.LastQuoteTime, "",
                "", "", 0L, -1L, "", "");
        }

        /// <summary>
        /// This setter stores the value and raises the change event on every assignment, even when
        /// the value is unchanged, and then validates it.
        /// </summary>
        public string Amount
        {
            get => amount;
            set
            {
                amount = value;
                OnPropertyChanged("Amount");

                if (Symbol != null)
                {
                    // When the minimum is zero, validation stops here and HasAmountError keeps its
                    // previous value.
                    if (Symbol.MinAmountPerDeal == 0)
                    {
                        return;
                    }
                    if (!decimal.TryParse(Amount, out decimal amt))
                    {
                        AmountError = "Invalid Amount (" + AmountHelperText + ")";
                        HasAmountError = true;
                        return;
                    }
                    // The amount must be a whole multiple of the minimum. With a minimum of 0.01,
                    // an amount of 0.015 leaves 0.005 and fails, while 0.03 leaves 0 and passes.
                    if (decimal.Parse(Amount) % Symbol.MinAmountPerDeal != 0)
                    {
                        AmountError = "Invalid Amount (" + AmountHelperText + ")";
                        HasAmountError = true;
                        return;
                    }
                    if (amt < Symbol.MinAmountPerDeal || amt > Symbol.MaxAmountPerDeal)
                    {
                        AmountError = "Invalid Amount (" + AmountHelperText + ")";
                        HasAmountError = true;
                        return;
                    }
                }
                // Reached when there is no symbol or every check passed. AmountError is not
                // cleared, and only the flag changes.
                HasAmountError = false;
            }

        }

        public string AmountHelperText
        {
            get => _AmountHelperText;
            set
            {
                SetProperty(ref _AmountHelperText, value);
            }
        }
        public bool HasAmountError
        {
            get => _HasAmountError;
            set
            {
                SetProperty(ref _HasAmountError, value);
            }
        }
        public string AmountError
        {
            get => _AmountError;
            set
            {
                SetProperty(ref _AmountError, value);
            }
        }


        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value, runs onChanged, then raises PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged Implementation

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copies the handler into a local, so a handler removed between the check and the call
            // cannot cause a null dereference.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region INotifyCollectionChanged Implementation
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion
        /// <summary>
        /// Leaves Symbol and ChartPage unset. LoadData and the page assignment must come before any
        /// command or callback that reads them.
        /// </summary>
        public WebChartViewModel()
        {  
        }
    }
}
