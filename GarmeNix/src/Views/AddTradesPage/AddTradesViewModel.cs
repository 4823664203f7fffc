/*
 * Drives a trade-entry screen for one symbol. It sends market buy or sell orders, and pending
 * orders (buy or sell limit or stop) that carry an entry price, an optional stop loss and an
 * optional take profit. The constructor sets TradeSymbol, which subscribes to the buffered
 * symbol's live quotes. Choosing a pending panel sets Buysell, AutomationType and the boundary
 * texts. The AtPrice, SL and TP setters seed and re-validate values through CheckAtPriceValue and
 * CheckSLTPValue, whose error flags drive field colours, helper texts and PlaceOrderDisabled.
 * PlaceOrder runs the same rules again through CheckPrices before sending; TradeSymbol must be set
 * before Amount or any price, because every setter reads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmHelpers;
using GarmeNix.MyResources;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;

namespace GarmeNix.Views.AddTradesPage
{
    /// <summary>
    /// All validation results are kept in error-flag properties. Each of them recomputes
    /// PlaceOrderDisabled with the same six-flag expression, so the copies in every setter must
    /// stay identical for the result to be consistent.
    /// </summary>
    public class AddTradesViewModel : BaseViewModel
    {
        private int _historySegmentIndex;
        /// <summary>
        /// Kind-and-direction code of the pending order, assigned in this class only by
        /// SelectedPendingOrderType: 1 buy limit, -1 sell limit, 2 buy stop, -2 sell stop. The
        /// validators judge any other value, including the initial 0, by the sell-stop rules, and
        /// PlaceOrder sends the value as it is.
        /// </summary>
        public int Buysell;
        private bool _isStopLossOpenned;
        private bool _isTakeProfitOpenned;

        /// <summary>
        /// Default input colour, chosen from the app resources by the theme in effect when the view
        /// model is created. The same expression is repeated wherever an error display is reset to
        /// neutral.
        /// </summary>
        private Color _AtPriceColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                : (Color)Application.Current.Resources["LightOnBackgroundColor"];
        private bool _isBuyLimitOpenend;
        private bool _isSellLimitOpenend;
        private bool _isSellStopOpenend;
        private bool _isBuyStopOpenend;
        private bool isEntryViewOpen;
        private bool _isSellLimit = true;
        private bool _ShowSell;
        /// <summary>
        /// Once a symbol is set, this refers to the instance held in SymbolsBuffer, whose quote
        /// properties raise PropertyChanged as they change.
        /// </summary>
        private MWSymbol _tradeSymbol;
        private string _amount;
        private string _automationType;
        /// <summary>
        /// Nullable so that "not entered" is distinct from zero. A null AtPrice is what arms focus
        /// seeding and what the checks treat as empty; a null SL or TP means the order is sent
        /// without that level.
        /// </summary>
        private decimal? _atPrice;
        private decimal? _tP;
        private decimal? _sL;
        private string _comment;
        /// <summary>
        /// Pending-panel index 0 to 3 that backs SelectedPendingOrderType; it is stored only after
        /// that setter has applied the matching type.
        /// </summary>
        private int _selectedAutomationTab;
        private string _atPriceCondition;
        private Color _atPriceLabelColor = Color.Gray;
        private Color _slLabelColor = Color.Gray;
        private Color _tpLabelColor = Color.Gray;

        private Color _slColor = AppInfo.RequestedTheme == AppTheme.Dark
            ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
            : (Color)Application.Current.Resources["LightOnBackgroundColor"];

        private Color _tpColor = AppInfo.RequestedTheme == AppTheme.Dark
            ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
            : (Color)Application.Current.Resources["LightOnBackgroundColor"];

        private string _slCondition;
        private string _tpCondition;
        private bool _hasError;
        private bool _atpriceEmpty;
        private string _errorType;
        private bool _hasAmountError;
        private bool _tpHasError;
        private string _tpError;
        private bool _slHasError;
        private string _atPriceHelperLabel;
        private string _slHelper;
        private string _tpHelper;
        private string _slError;
        private bool _placeOrderDisabled;
        private bool _tooLongNumber;
        /// <summary>
        /// Read once from the global buffer when the view model is constructed and cast to int; it
        /// is not refreshed afterwards.
        /// </summary>
        private int _ValidLotsLocation = (int)VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
        private bool _isFirstTabSelected = true;
        internal AddTradePage NewTradePage;
        private int _PipLocation;
        /// <summary>
        /// Tick size of the current symbol as a double, i.e. PipValue × TickPip.
        /// </summary>
        private double _StepValue;
        private bool _ComboIsOpened;
        private bool _MarketViewVisible;
        private bool _EntryViewVisible;
        public bool IsPageOpenned;

        public ObservableCollection<string> SegSource { get; set; }
        /// <summary>
        /// 0 selects the market (Trade) view and 1 the entry view, in the order of SegSource. The
        /// setter only stores the index; ChangeHistoryView applies it to the visibility flags.
        /// </summary>
        public int HistorySegmentIndex { get => _historySegmentIndex; set => SetProperty(ref _historySegmentIndex, value); }

        public bool IsSellLimit
        {
            get => _isSellLimit;
            set => SetProperty(ref _isSellLimit, value);
        }

        /// <summary>
        /// A new filtered list is built from SymbolsBuffer on every read. It keeps only symbols
        /// with Type 1 that are visible and used, and excludes Id 1.
        /// </summary>
        public IList<MWSymbol> Symbols => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.Where(symbol => symbol.Type == 1 && symbol.IsVisible && symbol.IsUsed && symbol.Id != 1).ToList();

        public bool IsStopLossOpenned { get => _isStopLossOpenned; set => SetProperty(ref _isStopLossOpenned, value); }

        public bool IsTakeProfitOpenned { get => _isTakeProfitOpenned; set => SetProperty(ref _isTakeProfitOpenned, value); }

        /// <summary>
        /// One of four mutually exclusive pending-order panels. Turning one on closes the other
        /// three and selects its order type. Each of the other setters receives false, so it skips
        /// the closing step and only recomputes IsEntryViewOpen, which keeps the chain from
        /// looping.
        /// </summary>
        public bool IsBuyLimitOpenend
        {
            get => _isBuyLimitOpenend;
            set
            {
                try
                {
                    SetProperty(ref _isBuyLimitOpenend, value);
                    // Opening the buy-limit panel selects type 0. That clears AtPrice, SL and TP,
                    // sets Buysell to 1 and writes the buy-limit boundary text.
                    if (value)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsSellLimitOpenend = false;
                            IsSellStopOpenend = false;
                            IsBuyStopOpenend = false;
                            SelectedPendingOrderType = 0;
                        });
                    }
                    // Runs whether the flag turned on or off, so closing the last open panel hides
                    // the entry view. The result is the OR of all four panel flags.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsEntryViewOpen = IsSellLimitOpenend || IsBuyLimitOpenend || IsBuyStopOpenend || _isSellStopOpenend;
                    });
                }
                catch (Exception e)
                {

                }
            }

        }

        /// <summary>
        /// Opening the sell-limit panel selects type 1, which maps to Buysell -1, and closes the
        /// other three panels.
        /// </summary>
        public bool IsSellLimitOpenend
        {
            get => _isSellLimitOpenend;
            set
            {
                try
                {
                    SetProperty(ref _isSellLimitOpenend, value);
                    if (value)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsBuyLimitOpenend = false;
                            IsSellStopOpenend = false;
                            IsBuyStopOpenend = false;
                            SelectedPendingOrderType = 1;
                        });
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsEntryViewOpen = IsSellLimitOpenend || IsBuyLimitOpenend || IsBuyStopOpenend || _isSellStopOpenend;
                    });
                }
                catch (Exception e)
                {

                }
            }
        }
        /// <summary>
        /// Opening the sell-stop panel selects type 3, which maps to Buysell -2, and closes the
        /// other three panels.
        /// </summary>
        public bool IsSellStopOpenend
        {
            get => _isSellStopOpenend;
            set
            {
                try
                {
                    SetProperty(ref _isSellStopOpenend, value);
                    if (value)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsSellLimitOpenend = false;
                            IsBuyLimitOpenend = false;
                            IsBuyStopOpenend = false;
                            SelectedPendingOrderType = 3;
                        });
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsEntryViewOpen = IsSellLimitOpenend || IsBuyLimitOpenend || IsBuyStopOpenend || _isSellStopOpenend;
                    });
                }
                catch (Exception e)
                {

                }
            }
        }
        /// <summary>
        /// Opening the buy-stop panel selects type 2, which maps to Buysell 2, and closes the other
        /// three panels.
        /// </summary>
        public bool IsBuyStopOpenend
        {
            get => _isBuyStopOpenend;
            set
            {
                try
                {
                    SetProperty(ref _isBuyStopOpenend, value);
                    if (value)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsSellLimitOpenend = false;
                            IsBuyLimitOpenend = false;
                            IsSellStopOpenend = false;
                            SelectedPendingOrderType = 2;
                        });
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsEntryViewOpen = IsSellLimitOpenend || IsBuyLimitOpenend || IsBuyStopOpenend || _isSellStopOpenend;
                    });
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Derived by the four panel setters as the OR of their flags; nothing else in this class
        /// sets it.
        /// </summary>
        public bool IsEntryViewOpen { get => isEntryViewOpen; set => SetProperty(ref isEntryViewOpen, value); }

        public bool ShowSell
        {
            get => _ShowSell;
            set => SetProperty(ref _ShowSell, value);
        }
        public MWSymbol TradeSymbol
        {
            get => _tradeSymbol;
            set
            {
                // The handler is detached from the previous symbol before replacement, so that
                // symbol's quote changes no longer rewrite this screen's boundary texts or re-run
                // its checks.
                if (TradeSymbol != null)
                {
                    TradeSymbol.PropertyChanged -= (Value_PropertyChanged);
                }
                SetProperty(ref _tradeSymbol, value);
                if (value != null)
                {
                    // Replaces the object just stored with the SymbolsBuffer instance that has the
                    // same Id, so the subscription below follows the live quotes. SetProperty has
                    // already raised the change notification for the object that was passed in.
                    VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(value.Id, out _tradeSymbol);
                    TradeSymbol.PropertyChanged += (Value_PropertyChanged);
                    // Assigning Amount validates it against this symbol's minimum and maximum, so
                    // it has to come after _tradeSymbol holds the new symbol.
                    Amount = TradeSymbol.FormattedMinAmount;

                    // The buffer may store PipLocation as a negative exponent, so the absolute
                    // value is exposed; for example -4 becomes 4.
                    PipLocation = Math.Abs(TradeSymbol.PipLocation);
                    // Read from the passed object rather than the buffered one. Only Fulltrade
                    // symbols show the sell action.
                    if (value.TradingType == MWSymbol.TrdaingTypeEnum.Fulltrade)
                    {
                        ShowSell = true;
                    }
                    else
                    {
                        ShowSell = false;
                    }
                    // Tick size = PipValue × TickPip; for example 0.0001 × 5 = 0.0005, the step
                    // used by the Increase methods and by the multiple-of-tick checks.
                    StepValue = (double)(TradeSymbol.PipValue * TradeSymbol.TickPip);
                    // Prices from the previous symbol are cleared. If AtPriceFocused is set while
                    // AtPrice is already null, the AtPrice setter replaces this null with a
                    // boundary price instead.
                    AtPrice = null;
                    SL = null;
                    TP = null;
                }
            }
        }

        /// <summary>
        /// Keeps the entry-price boundary text in step with live quotes and reacts only to
        /// spread-adjusted Ask or Bid changes. Buy types use Ask and sell types use Bid; limits
        /// apply LimitOffsetValue and stops apply StopOffsetValue. Example: Buy Limit with Ask
        /// 1.2050 and offset 0.0010 gives "LessThan 1.2040". CheckAtPriceValue then re-judges the
        /// entered price against the new quote, and the HasError setter copies the fresh text into
        /// AtPriceHelperLabel whenever there is no error.
        /// </summary>
        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AskWithSpread" || e.PropertyName == "BidWithSpread")
            {
                if (AutomationType == "Buy Limit")
                {
                    AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {TradeSymbol.AskWithSpread - TradeSymbol.LimitOffsetValue}";
                }
                else if (AutomationType == "Sell Limit")
                {
                    AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {TradeSymbol.BidWithSpread + TradeSymbol.LimitOffsetValue}";
                }
                else if (AutomationType == "Buy Stop")
                {
                    AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {TradeSymbol.AskWithSpread + TradeSymbol.StopOffsetValue}";
                }
                else if (AutomationType == "Sell Stop")
                {
                    AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {TradeSymbol.BidWithSpread - TradeSymbol.StopOffsetValue}";
                }
                CheckAtPriceValue();
            }
        }

        public string Amount
        {
            get => _amount;
            set
            {
                // The value is stored and announced without an equality check, so every assignment
                // raises a notification, even when the text is unchanged.
                _amount = value;
                OnPropertyChanged("Amount");
                // A decimal modulo by a zero minimum would throw DivideByZeroException, so
                // validation is skipped and HasAmountError keeps its previous value.
                if (TradeSymbol.MinAmountPerDeal == 0)
                    return;
                // Flags an error when the text does not parse, is not a whole multiple of the
                // minimum, or falls outside min..max. Example with min 0.01 and max 100: "0.015"
                // leaves remainder 0.005 and fails, "0.5" passes, and "150" fails the maximum.
                if (!decimal.TryParse(Amount, out _) || decimal.Parse(Amount) % TradeSymbol.MinAmountPerDeal != 0 || decimal.Parse(Amount, NumberStyles.Float) < TradeSymbol.MinAmountPerDeal || decimal.Parse(Amount, NumberStyles.Float) > TradeSymbol.MaxAmountPerDeal)
                {
                    HasAmountError = true;
                }
                else
                {
                    HasAmountError = false;
                }

            }
        }
        /// <summary>
        /// Display name of the pending type: "Buy Limit", "Sell Limit", "Buy Stop" or "Sell Stop".
        /// The setters and Increase methods branch on these exact strings, while the validators
        /// branch on Buysell.
        /// </summary>
        public string AutomationType { get => _automationType; set => SetProperty(ref _automationType, value); }
        public decimal? AtPrice
        {
            get => _atPrice;
            set
            {
                // When the field is empty and AtPriceFocused is set, the incoming value is
                // replaced by the boundary price for the current type, and the flag is cleared so
                // the seeding happens only once until the flag is set again. Example: Sell Limit
                // with Bid 1.2030 and offset 0.0010 gives 1.2040. If AutomationType matches none
                // of the four names, the incoming value is kept.
                if (AtPrice == null && AtPriceFocused)
                {
                    AtPriceFocused = false;
                    if (AutomationType == "Buy Limit")
                    {
                        value = TradeSymbol.AskWithSpread - TradeSymbol.LimitOffsetValue;
                    }
                    else if (AutomationType == "Sell Limit")
                    {
                        value = TradeSymbol.BidWithSpread + TradeSymbol.LimitOffsetValue;
                    }
                    else if (AutomationType == "Buy Stop")
                    {
                        value = TradeSymbol.AskWithSpread + TradeSymbol.StopOffsetValue;
                    }
                    else if (AutomationType == "Sell Stop")
                    {
                        value = TradeSymbol.BidWithSpread - TradeSymbol.StopOffsetValue;
                    }
                    SetProperty(ref _atPrice, value);
                }
                else
                {
                    SetProperty(ref _atPrice, value);
                }
                // A cleared entry price leaves nothing to measure SL and TP against, so both
                // boundary texts are emptied and no check runs.
                if (value == null)
                {
                    SLCondition = "";
                    TPCondition = "";
                    return;
                }
                // Stop-loss boundary: buys need SL below AtPrice − StopOffsetValue and sells need
                // SL above AtPrice + StopOffsetValue. Example: Buy Limit at 1.2035 with a stop
                // offset of 0.0010 shows "LessThan 1.2025".
                if (AutomationType == "Buy Limit")
                {
                    SLCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {_atPrice - TradeSymbol.StopOffsetValue}";
                }
                else if (AutomationType == "Sell Limit")
                {
                    SLCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {_atPrice + TradeSymbol.StopOffsetValue}";
                }
                else if (AutomationType == "Buy Stop")
                {
                    SLCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {_atPrice - TradeSymbol.StopOffsetValue}";
                }
                else if (AutomationType == "Sell Stop")
                {
                    SLCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {_atPrice + TradeSymbol.StopOffsetValue}";
                }
                // Take-profit boundary: buys need TP above AtPrice + LimitOffsetValue and sells
                // need TP below AtPrice − LimitOffsetValue. Example: Sell Stop at 1.2005 with a
                // limit offset of 0.0010 shows "LessThan 1.1995".
                if (AutomationType == "Buy Limit")
                {
                    TPCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {_atPrice + TradeSymbol.LimitOffsetValue}";
                }
                else if (AutomationType == "Sell Limit")
                {
                    TPCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {_atPrice - TradeSymbol.LimitOffsetValue}";
                }
                else if (AutomationType == "Buy Stop")
                {
                    TPCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {_atPrice + TradeSymbol.LimitOffsetValue}";
                }
                else if (AutomationType == "Sell Stop")
                {
                    TPCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {_atPrice - TradeSymbol.LimitOffsetValue}";
                }
                // Both checks run again because moving the entry price can make a previously valid
                // SL or TP invalid, or the reverse.
                CheckAtPriceValue();
                CheckSLTPValue();
            }
        }
        public void ExpandMenusAsync()
        {
        }
        public decimal? TP
        {
            get => _tP;
            set
            {
                // Seeding on first focus. AtPrice is filled first if it is empty, and any
                // exception from that step is discarded. TP then becomes AtPrice ±
                // LimitOffsetValue for the type. If AtPrice is still null, the lifted decimal?
                // arithmetic yields null, so TP stays empty.
                if (TP == null && TPFocused)
                {
                    TPFocused = false;
                    try
                    {
                        if (AtPrice == null)
                            IncreaseAtPrice();
                    }
                    catch
                    {

                    }
                    if (AutomationType == "Buy Limit")
                    {
                        value = AtPrice + TradeSymbol.LimitOffsetValue;
                    }
                    else if (AutomationType == "Sell Limit")
                    {
                        value = AtPrice - TradeSymbol.LimitOffsetValue;
                    }
                    else if (AutomationType == "Buy Stop")
                    {
                        value = AtPrice + TradeSymbol.LimitOffsetValue;
                    }
                    else if (AutomationType == "Sell Stop")
                    {
                        value = AtPrice - TradeSymbol.LimitOffsetValue;
                    }
                    SetProperty(ref _tP, value);
                }
                else
                {
                    SetProperty(ref _tP, value);
                }
                // Runs on every assignment, including null. A null TP together with a null SL
                // clears both error flags.
                CheckSLTPValue();
            }
        }
        public decimal? SL
        {
            get => _sL;
            set
            {
                // Same one-shot seeding as TP, but with StopOffsetValue: buys get AtPrice − offset
                // and sells get AtPrice + offset. The result is null when no entry price could be
                // produced.
                if (SL == null && SLFocused)
                {
                    SLFocused = false;
                    try
                    {
                        if (AtPrice == null)
                            IncreaseAtPrice();
                    }
                    catch
                    {

                    }
                    if (AutomationType == "Buy Limit")
                    {
                        value = AtPrice - TradeSymbol.StopOffsetValue;
                    }
                    else if (AutomationType == "Sell Limit")
                    {
                        value = AtPrice + TradeSymbol.StopOffsetValue;
                    }
                    else if (AutomationType == "Buy Stop")
                    {
                        value = AtPrice - TradeSymbol.StopOffsetValue;
                    }
                    else if (AutomationType == "Sell Stop")
                    {
                        value = AtPrice + TradeSymbol.StopOffsetValue;
                    }
                    SetProperty(ref _sL, value);
                }
                else
                {
                    SetProperty(ref _sL, value);
                }
                // Rechecks both levels, so clearing SL can also clear a TP error when TP is empty
                // too.
                CheckSLTPValue();
            }
        }
        public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
        public int SelectedPendingOrderType
        {
            get => _selectedAutomationTab;
            set
            {
                // Every assignment, even of the same index, clears the three prices before the new
                // type is applied, so values entered for one type are not carried into another.
                SL = null;
                TP = null;
                AtPrice = null;
                // Index to code: 0 → Buysell 1 "Buy Limit", 1 → -1 "Sell Limit", 2 → 2 "Buy Stop",
                // 3 → -2 "Sell Stop". Each case writes the entry boundary from the current quote
                // and empties the SL and TP texts, since AtPrice is now null. Any other index
                // leaves Buysell, AutomationType and the boundary texts unchanged.
                switch (value)
                {
                    case 0:
                        //For Buy
                        //Price for buy limit should be lower than Ask
                        Buysell = 1;
                        AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {TradeSymbol.AskWithSpread - TradeSymbol.LimitOffsetValue}";
                        SLCondition = "";
                        TPCondition = "";
                        AutomationType = "Buy Limit";
                        break;
                    case 2:
                        //Price for buy stop should be higher than Ask
                        Buysell = 2;
                        AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {TradeSymbol.AskWithSpread + TradeSymbol.StopOffsetValue}";
                        SLCondition = "";
                        TPCondition = "";
                        AutomationType = "Buy Stop";
                        break;
                    case 1:
                        //For Sell
                        //Price for sell limit should be higher than Bid
                        Buysell = -1;
                        AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("GreaterThan")} {TradeSymbol.BidWithSpread + TradeSymbol.LimitOffsetValue}";
                        SLCondition = "";
                        TPCondition = "";
                        AutomationType = "Sell Limit";
                        break;
                    case 3:
                        AtPriceCondition = $"{LocalizationResourceManager.Current.GetValue("LessThan")} {TradeSymbol.BidWithSpread - TradeSymbol.StopOffsetValue}";
                        SLCondition = "";
                        TPCondition = "";
                        //price for sell stop should be lower than Bid
                        Buysell = -2;
                        AutomationType = "Sell Stop";
                        break;
                }
                // The helper text under the price field starts as the boundary text; the HasError
                // setter later swaps in an error message when one applies.
                AtPriceHelperLabel = AtPriceCondition;
                // Stored last, so the tab index changes only after the state for the new type has
                // been set up.
                SetProperty(ref _selectedAutomationTab, value);
            }
        }
        public string AtPriceCondition { get => _atPriceCondition; set => SetProperty(ref _atPriceCondition, value); }
        public Color AtPriceColor { get => _AtPriceColor; set => SetProperty(ref _AtPriceColor, value); }
        public Color AtPriceLabelColor { get => _atPriceLabelColor; set => SetProperty(ref _atPriceLabelColor, value); }
        public Color SLLabelColor { get => _slLabelColor; set => SetProperty(ref _slLabelColor, value); }
        public Color TPLabelColor { get => _tpLabelColor; set => SetProperty(ref _tpLabelColor, value); }
        public Color SLColor { get => _slColor; set => SetProperty(ref _slColor, value); }
        public Color TPColor { get => _tpColor; set => SetProperty(ref _tpColor, value); }
        public string SLCondition { get => _slCondition; set => SetProperty(ref _slCondition, value); }
        public string TPCondition { get => _tpCondition; set => SetProperty(ref _tpCondition, value); }
        public bool HasError
        {
            get => _hasError;
            set
            {
                // Nullable ToString returns an empty string when there is no value, so this tests
                // for an empty AtPrice. An empty field is shown neutral whatever flag value is
                // passed.
                if (string.IsNullOrEmpty(AtPrice.ToString()))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AtPriceLabelColor = Color.Gray;
                        AtPriceColor = AppInfo.RequestedTheme == AppTheme.Dark
                 ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                 : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        AtPriceHelperLabel = AtPriceCondition;
                    });
                }
                else
                    if (value)
                {
                    // Error display: the helper text shows ErrorType, and both the field and its
                    // label turn red.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AtPriceHelperLabel = ErrorType;
                        AtPriceColor = Color.Red;
                        AtPriceLabelColor = Color.Red;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AtPriceLabelColor = Color.Gray;
                        AtPriceColor = AppInfo.RequestedTheme == AppTheme.Dark
                 ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                 : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        AtPriceHelperLabel = AtPriceCondition;
                    });
                }
                // The flag is stored after the display update has been handed to the main thread.
                // PlaceOrderDisabled is then recomputed from all six flags.
                SetProperty(ref _hasError, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
            }
        }
        /// <summary>
        /// Set by CheckAtPriceValue. A true value keeps PlaceOrderDisabled false even when no other
        /// error is present.
        /// </summary>
        public bool AtPriceEmpty
        {
            get => _atpriceEmpty;
            set
            {
                SetProperty(ref _atpriceEmpty, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
            }
        }
        public string ErrorType
        {
            get => _errorType;
            set => SetProperty(ref _errorType, value);
        }

        /// <summary>
        /// Set by the Amount setter from the parse, multiple and range checks, and feeds the shared
        /// PlaceOrderDisabled expression.
        /// </summary>
        public bool HasAmountError
        {
            get => _hasAmountError;
            set
            {
                SetProperty(ref _hasAmountError, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
            }
        }
        /// <summary>
        /// Focus flags are plain auto-properties with no change notification. They arm the one-shot
        /// seeding in the AtPrice, SL and TP setters, which clear them.
        /// </summary>
        public bool SLFocused { get; set; }
        public bool TPFocused { get; set; }
        public bool AtPriceFocused { get; set; }
        public bool TPHasError
        {
            get => _tpHasError;
            set
            {
                // Unlike HasError and SLHasError, this setter stores the flag and recomputes
                // PlaceOrderDisabled before updating the display.
                SetProperty(ref _tpHasError, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
                // An empty TP is shown neutral and the setter returns, even when the flag passed
                // is true.
                if (string.IsNullOrEmpty(TP.ToString()))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHelper = TPCondition;
                        TPColor = AppInfo.RequestedTheme == AppTheme.Dark
                 ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                 : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        TPLabelColor = Color.Gray;
                    });
                    return;
                }
                if (value)
                {
                    // Error display for TP: the label and field turn red and the helper text shows
                    // TPError.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPLabelColor = Color.Red;
                        TPHelper = TPError;
                        TPColor = Color.Red;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHelper = TPCondition;
                        TPLabelColor = Color.Gray;
                        TPColor = AppInfo.RequestedTheme == AppTheme.Dark
                 ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                 : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                    });
                }
            }

        }
        public string TPError
        {
            get => _tpError;
            set => SetProperty(ref _tpError, value);
        }
        public bool SLHasError
        {
            get => _slHasError;
            set
            {
                // An empty SL also resets the TP display to neutral here, unless TP has an error.
                if (string.IsNullOrEmpty(SL.ToString()))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (!TPHasError)
                        {
                            TPHelper = TPCondition;
                            TPLabelColor = Color.Gray;
                            TPColor = AppInfo.RequestedTheme == AppTheme.Dark
                     ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                     : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        }
                        SLHelper = SLCondition;
                        SLColor = AppInfo.RequestedTheme == AppTheme.Dark
                 ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                 : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        SLLabelColor = Color.Gray;
                    });
                }
                else
                        if (value)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLLabelColor = Color.Red;
                        SLColor = Color.Red;
                        SLHelper = SLError;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLHelper = SLCondition;
                        SLLabelColor = Color.Gray;
                        SLColor = AppInfo.RequestedTheme == AppTheme.Dark
                 ? (Color)Application.Current.Resources["DarkOnBackgroundColor"]
                 : (Color)Application.Current.Resources["LightOnBackgroundColor"];
                    });
                }
                // The flag is stored only after the display update has been handed off, so code
                // reading SLHasError inside the setter before this line still sees the old value.
                SetProperty(ref _slHasError, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
            }
        }
        public string AtPriceHelperLabel { get => _atPriceHelperLabel; set => SetProperty(ref _atPriceHelperLabel, value); }
        public string SLHelper { get => _slHelper; set => SetProperty(ref _slHelper, value); }
        public string TPHelper { get => _tpHelper; set => SetProperty(ref _tpHelper, value); }
        /// <summary>
        /// Recomputes PlaceOrderDisabled even though changing the message alone does not change any
        /// flag.
        /// </summary>
        public string SLError
        {
            get => _slError;
            set
            {
                SetProperty(ref _slError, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
            }
        }
        /// <summary>
        /// Recomputed by every error-flag setter. It is true exactly when none of HasAmountError,
        /// SLHasError, TPHasError, HasError, TooLongNumer or AtPriceEmpty is set.
        /// </summary>
        public bool PlaceOrderDisabled { get => _placeOrderDisabled; set => SetProperty(ref _placeOrderDisabled, value); }
        /// <summary>
        /// Set by both check methods when any of TP, SL or AtPrice is above 99999999. A null value
        /// compares false, so an empty field never trips it.
        /// </summary>
        public bool TooLongNumer
        {
            get => _tooLongNumber; set
            {
                SetProperty(ref _tooLongNumber, value);
                PlaceOrderDisabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer && !AtPriceEmpty;
            }
        }

        /// <summary>
        /// Raises a change notification on every assignment, with no equality check; the same holds
        /// for ValidLotsLocation and StepValue.
        /// </summary>
        public int PipLocation { get => _PipLocation; set { _PipLocation = value; OnPropertyChanged("PipLocation"); } }
        public int ValidLotsLocation { get => _ValidLotsLocation; set { _ValidLotsLocation = value; OnPropertyChanged("ValidLotsLocation"); } }
        public double StepValue { get => _StepValue; set { _StepValue = value; OnPropertyChanged("StepValue"); } }


        /// <summary>
        /// Switching between the market and entry tabs clears AtPrice, SL and TP before the tab is
        /// stored.
        /// </summary>
        public bool IsFirstTabSelected { get => _isFirstTabSelected; set { AtPrice = null;
                SL = null;
                TP = null;
                SetProperty(ref _isFirstTabSelected, value); } }

        public bool ComboIsOpened { get => _ComboIsOpened; set => SetProperty(ref _ComboIsOpened, value); }

        public bool MarketViewVisible { get => _MarketViewVisible; set => SetProperty(ref _MarketViewVisible, value); }

        public bool EntryViewVisible { get => _EntryViewVisible; set => SetProperty(ref _EntryViewVisible, value); }

        public ICommand BackCommand { get; }
        public ICommand OpendSymbolListCommand { get; }
        public ICommand BuyCommand { get; }
        public ICommand SellCommand { get; }
        public ICommand PlaceOrderCommand { get; }
        public ICommand OpenCloseComboCommand { get; }

        /// <summary>
        /// SetDefaultValues runs first, so TradeSymbol exists before any binding or command uses
        /// it. The symbol must not be null, because SetDefaultValues reads its properties right
        /// after assigning it.
        /// </summary>
        public AddTradesViewModel(MWSymbol symbol)
        {
            SetDefaultValues(symbol);
            BackCommand = new Command(ExecuteBackButton);
            BuyCommand = new Command(BuyTrade);
            SellCommand = new Command(SellTrade);
            PlaceOrderCommand = new Command(PlaceOrder);
            OpenCloseComboCommand = new Command(OpenCloseCombo);
            // The order of SegSource defines HistorySegmentIndex: 0 is Trade and 1 is Entry.
            SegSource = new ObservableCollection<string>
            {
                AppResources.Trade,
                AppResources.Entry
            };
        }

        public void OpenCloseCombo()
        {
            ComboIsOpened = !ComboIsOpened;
        }

        /// <summary>
        /// Applies HistorySegmentIndex: 0 shows the market view and 1 the entry view. Any other
        /// value leaves both visibility flags as they are.
        /// </summary>
        public void ChangeHistoryView()
        {
            if (HistorySegmentIndex == 0)
            {
                MarketViewVisible = true;
                EntryViewVisible = false;
            }
            else if (HistorySegmentIndex == 1)
            {
                MarketViewVisible = false;
                EntryViewVisible = true;
            }
            // Forces a full collection, waits for pending finalizers to run, then collects again
            // so that objects released by those finalizers are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        /// <summary>
        /// The TradeSymbol setter already derives Amount, PipLocation and StepValue. These lines
        /// read the same values again from the buffered symbol and start the order comment empty.
        /// </summary>
        public void SetDefaultValues(MWSymbol symbol)
        {
            TradeSymbol = symbol;
            PipLocation = Math.Abs(TradeSymbol.PipLocation);
            StepValue = (double)(TradeSymbol.PipValue * TradeSymbol.TickPip);
            Comment = "";
        }
        private void ExecuteBackButton(object obj)
        {
            // Starts the navigation pop without awaiting it, then detaches the quote handler so
            // the buffered symbol stops updating this view model after the page closes.
            Application.Current.MainPage.Navigation.PopAsync();
            TradeSymbol.PropertyChanged -= (Value_PropertyChanged);
        }

        /// <summary>
        /// Market buy. It checks that Amount parses and lies within min..max; the
        /// multiple-of-minimum rule is reflected only through HasAmountError. It then chooses the
        /// funds figure and sends the order at the current spread-adjusted Ask with direction 1.
        /// </summary>
        void BuyTrade()
        {
            // Each rejection shows a localized toast and writes a journal line with the logged-in
            // user's name and account id.
            if (!decimal.TryParse(Amount, out _))
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (decimal.Parse(Amount) < TradeSymbol.MinAmountPerDeal || decimal.Parse(Amount) > TradeSymbol.MaxAmountPerDeal)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            decimal margin;
            // Margin accounts send FreeMargin; other accounts send Balance + Credit − NetProfit,
            // for example 1000 + 50 − 20 = 1030.
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
            {
                margin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            }
            else
            {
                margin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
            }
            // The remaining arguments are fixed empty strings and constants, with the order
            // comment taken from Comment.
            VertexAppManager.Instance.ClientService.NewBuyOrder(TradeSymbol.Id, 1, decimal.Parse(Amount, NumberStyles.Float), TradeSymbol.AskWithSpread, margin, VertexAppManager.Instance.DataBuffer.LastTickTime, TradeSymbol.LastQuoteTime, "", Comment, "", 0L, -1L, "", "");
        }

        /// <summary>
        /// Market sell, matching BuyTrade except that it sends direction -1 at the current
        /// spread-adjusted Bid.
        /// </summary>
        void SellTrade()
        {
            if (!decimal.TryParse(Amount, out _))
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (decimal.Parse(Amount) < TradeSymbol.MinAmountPerDeal || decimal.Parse(Amount, NumberStyles.Float) > TradeSymbol.MaxAmountPerDeal)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            decimal margin;
            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
            {
                margin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
            }
            else
            {
                margin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
            }
            VertexAppManager.Instance.ClientService.newSellOrder(TradeSymbol.Id, -1, decimal.Parse(Amount, NumberStyles.Float), TradeSymbol.BidWithSpread, margin, VertexAppManager.Instance.DataBuffer.LastTickTime, TradeSymbol.LastQuoteTime, "", Comment, "", 0L, -1L, "", "");
        }
        /// <summary>
        /// Pending order. Both checks run first so the fields show current errors, then Amount is
        /// validated as in BuyTrade, then CheckPrices decides. HideLoading is called on every exit
        /// path, so any loading dialog shown is dismissed whether or not the order goes out.
        /// </summary>
        void PlaceOrder()
        {
            CheckAtPriceValue();
            CheckSLTPValue();
            if (!decimal.TryParse(Amount, out _))
            {
                UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (decimal.Parse(Amount) < TradeSymbol.MinAmountPerDeal || decimal.Parse(Amount, NumberStyles.Float) > TradeSymbol.MaxAmountPerDeal)
            {
                UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"));
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            if (CheckPrices())
            {
                // Prices are sent as strings. An empty SL or TP becomes an empty string, because
                // Nullable ToString returns "" when there is no value. Amount is sent as the raw
                // text, and Buysell carries both the kind and the direction.
                VertexAppManager.Instance.ClientService.newLimitOrder(TradeSymbol.Id, Buysell, Amount, AtPrice.ToString(), SL.ToString(), TP.ToString(), VertexAppManager.Instance.DataBuffer.LastTickTime, TradeSymbol.LastQuoteTime, "", Comment);
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
        }
        /// <summary>
        /// A pure yes/no form of CheckAtPriceValue plus CheckSLTPValue: the same rules, but it sets
        /// no flags or messages. When a rule changes, all three methods have to change together.
        /// </summary>
        public bool CheckPrices()
        {
            if (AtPrice == null)
            {
                UserDialogs.Instance.HideLoading();
                return false;
            }
            //check whether at price is a multiple of the tick size
            if (decimal.Remainder(AtPrice.Value, TradeSymbol.PipValue * TradeSymbol.TickPip) != 0)
            {
                return false;
            }
            if (TP != null)
            {//check whether tp is a multiple of the tick size
                if (decimal.Remainder(TP.Value, TradeSymbol.PipValue * TradeSymbol.TickPip) != 0)
                {
                    return false;
                }
            }
            if (SL != null)
            {//check whether sl is a multiple of the tick size
                if (decimal.Remainder(SL.Value, TradeSymbol.PipValue * TradeSymbol.TickPip) != 0)
                {
                    return false;
                }
            }
            // Buy limit: the entry must be strictly below Ask − LimitOffsetValue. With Ask 1.2050
            // and offset 0.0010, 1.2035 passes and 1.2040 fails. TP and SL are each optional, and
            // each is checked only when present.
            if (Buysell == 1)
            {
                //buy limit
                if (AtPrice >= (TradeSymbol.AskWithSpread - TradeSymbol.LimitOffsetValue))
                {
                    //buy limit price should be less than AskWithSpread - LimitOffsetValue
                    return false;
                }
                if (TP == null && SL == null)
                {
                    return true;
                }
                if (TP != null && (TP <= AtPrice + TradeSymbol.LimitOffsetValue))
                {
                    //tz should be higher than the pending price by limitoffsets
                    return false;
                }
                if (SL != null && (SL >= AtPrice - TradeSymbol.StopOffsetValue))
                {
                    //sz should be lower than the pending price by stopoffsets
                    return false;
                }
                return true;
            }
            // Sell limit: the entry must be strictly above Bid + LimitOffsetValue. With Bid 1.2030
            // and offset 0.0010, 1.2045 passes and 1.2040 fails. TP must lie below the entry and
            // SL above it, each by its offset.
            if (Buysell == -1)
            {
                //sell limit
                if (AtPrice <= (TradeSymbol.BidWithSpread + TradeSymbol.LimitOffsetValue))
                {
                    //sell limit price should be higher than BidWithSpread + LimitOffsetValue
                    return false;
                }
                if (TP == null && SL == null)
                {

                    return true;
                }

                if (TP != null && (TP >= AtPrice - TradeSymbol.LimitOffsetValue))
                {
                    //tz should be lower than the pending price by limitoffsets
                    return false;
                }
                if (SL != null && SL <= AtPrice + TradeSymbol.StopOffsetValue)
                {
                    //sz should be higher than tl + stopoffsets
                    return false;
                }
                return true;
            }
            // Buy stop: the entry must be strictly above Ask + StopOffsetValue. With Ask 1.2050
            // and stop offset 0.0020, 1.2075 passes and 1.2070 fails. TP and SL use the same rules
            // as a buy limit.
            if (Buysell == 2)
            {
                //buy stop
                if (AtPrice <= (TradeSymbol.AskWithSpread + TradeSymbol.StopOffsetValue))
                {
                    //buy stop price should be higher than ask + StopOffsets
                    return false;
                }
                if (TP == null && SL == null)
                {
                    return true;
                }
                if (TP != null && (TP <= AtPrice + TradeSymbol.LimitOffsetValue))
                {
                    //tz should be higher than tl + limit offsets
                    return false;
                }
                if (SL != null && (SL >= AtPrice - TradeSymbol.StopOffsetValue))
                {
                    //sz should be lower than tl - stopoffsets
                    return false;
                }
                return true;
            }
            // Any Buysell other than 1, -1 or 2 reaches this point and is judged as a sell stop.
            // The entry must be strictly below Bid − StopOffsetValue; with Bid 1.2030 and offset
            // 0.0020, 1.2005 passes and 1.2010 fails.
            if (AtPrice >= (TradeSymbol.BidWithSpread - TradeSymbol.StopOffsetValue))
            {
                //sell stop -> Bidwithspread - stopoffset
                return false;
            }
            if (TP == null && SL == null)
            {

                return true;
            }

            if (TP != null && (TP >= AtPrice - TradeSymbol.LimitOffsetValue))
            {
                //tz should be lower than tl - limitoffsets
                return false;
            }
            if (SL != null && (SL <= AtPrice + TradeSymbol.StopOffsetValue))
            {
                //sz should be higher than tl + stopoffsets
                return false;
            }
            return true;

        }

        /// <summary>
        /// Sets AtPriceEmpty, ErrorType and HasError for the entry price, and the HasError setter
        /// turns them into field colour and helper text. TooLongNumer is refreshed first so that it
        /// is current even when the method returns early.
        /// </summary>
        public void CheckAtPriceValue()
        {
            int tooLong = 99999999;
            TooLongNumer = TP > tooLong || SL > tooLong || AtPrice > tooLong;
            // An empty price is not shown as an error, but setting AtPriceEmpty still makes
            // PlaceOrderDisabled false.
            if (string.IsNullOrEmpty(AtPrice.ToString()))
            {
                HasError = false;
                AtPriceEmpty = true;
                return;
            }
            AtPriceEmpty = false;
            // ErrorType is assigned before HasError so that the error display picks up this
            // message. The message shows the tick size itself, for example 0.0005.
            if (decimal.Remainder(AtPrice.Value, TradeSymbol.PipValue * TradeSymbol.TickPip) != 0)
            {
                ErrorType = $"price must be multiplication of {TradeSymbol.PipValue * TradeSymbol.TickPip}";
                HasError = true;
                return;
            }
            // The per-type boundaries match CheckPrices, and the comparisons are strict, so a
            // price exactly on the boundary is flagged. The message embeds the current
            // AtPriceCondition text.
            if (Buysell == 1)
            {
                //buy limit
                if (AtPrice >= (TradeSymbol.AskWithSpread - TradeSymbol.LimitOffsetValue))
                {
                    //buy limit price should be less than AskWithSpread - LimitOffsetValue
                    ErrorType = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {AtPriceCondition})";
                    HasError = true;
                    return;
                }
                HasError = false;
                return;
            }
            if (Buysell == -1)
            {//sell limit
                if (AtPrice <= (TradeSymbol.BidWithSpread + TradeSymbol.LimitOffsetValue))
                {//sell limit price should be higher than BidWithSpread + LimitOffsetValue
                    ErrorType = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {AtPriceCondition})";
                    HasError = true;
                    return;
                }
                HasError = false;
                return;
            }
            if (Buysell == 2)
            {//buy stop
                if (AtPrice <= (TradeSymbol.AskWithSpread + TradeSymbol.StopOffsetValue))
                {//buy stop price should be higher than ask + StopOffsets
                    ErrorType = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {AtPriceCondition})";
                    HasError = true;
                    return;
                }
                HasError = false;
                return;
            }
            // The sell-stop rule, also applied to any other Buysell value.
            if (AtPrice >= (TradeSymbol.BidWithSpread - TradeSymbol.StopOffsetValue))
            {//sell stop -> Bidwithspread - stopoffset
                ErrorType = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {AtPriceCondition})";
                HasError = true;
                return;
            }
            HasError = false;
        }

        public void IncreaseAtPrice()
        {
            // Clears the error display first; each AtPrice assignment below runs the checks again
            // through the setter anyway.
            HasError = false;
            // With no price set, the seed depends on which panel is open, not on AutomationType.
            // If no panel is open, AtPrice stays null.
            if (AtPrice == null)
            {
                if (IsBuyLimitOpenend)
                {
                    // Buy limit: the boundary minus one pip, rounded down to the tick grid. With
                    // Ask 1.2050, offset 0.0010, pip 0.0001 and tick 0.0005: 1.2040 − 0.0001 =
                    // 1.2039, remainder 0.0004, result 1.2035, which is strictly below the
                    // boundary and on the grid.
                    AtPrice = TradeSymbol.AskWithSpread - TradeSymbol.LimitOffsetValue;
                    AtPrice -= TradeSymbol.PipValue;
                    decimal remain = decimal.Remainder(AtPrice.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    AtPrice -= remain;
                    return;
                }
                else if (IsSellLimitOpenend)
                {
                    // Sell limit: the boundary plus one pip, rounded up. With Bid 1.2030 and
                    // offset 0.0010: 1.2041, remainder 0.0001, plus 0.0004 gives 1.2045. When the
                    // remainder is already 0, a whole extra tick is added.
                    AtPrice = TradeSymbol.BidWithSpread + TradeSymbol.LimitOffsetValue;
                    AtPrice += TradeSymbol.PipValue;
                    decimal remain = decimal.Remainder(AtPrice.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    AtPrice += (TradeSymbol.PipValue * TradeSymbol.TickPip - remain);
                    return;
                }
                else if (IsBuyStopOpenend)
                {
                    // Buy stop: the boundary plus one pip, rounded up. With Ask 1.2050 and stop
                    // offset 0.0020: 1.2071, remainder 0.0001, result 1.2075.
                    AtPrice = TradeSymbol.AskWithSpread + TradeSymbol.StopOffsetValue;
                    AtPrice += TradeSymbol.PipValue;
                    decimal remain = decimal.Remainder(AtPrice.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    AtPrice += (TradeSymbol.PipValue * TradeSymbol.TickPip) - remain;
                    return;
                }
                else if (IsSellStopOpenend)
                {
                    // Sell stop: the boundary minus one pip, rounded down. With Bid 1.2030 and
                    // stop offset 0.0020: 1.2009, remainder 0.0004, result 1.2005.
                    AtPrice = TradeSymbol.BidWithSpread - TradeSymbol.StopOffsetValue;
                    AtPrice -= TradeSymbol.PipValue;
                    decimal remain = decimal.Remainder(AtPrice.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    AtPrice -= remain;
                    return;
                }
            }
            else
            {
                // With a price present, one tick is added for every type, so for buy limit and
                // sell stop the step moves toward the boundary.
                AtPrice += TradeSymbol.PipValue * TradeSymbol.TickPip;
            }
        }
        public void IncreaseSL()
        {
            SLHasError = false;
            if (SL == null)
            {
                try
                {
                    // The AtPrice seed is wrapped so that a failure is reported to TrackError and
                    // the SL seeding still runs. If AtPrice stays null, SL is left null.
                    if (AtPrice == null)
                        IncreaseAtPrice();
                }
                catch (Exception e)
                {
                    VertexAppManager.Instance.TrackError(e);
                }
                if (AtPrice == null)
                    return;
                // Buy limit: AtPrice − StopOffsetValue − one pip, rounded down. With AtPrice
                // 1.2035, offset 0.0010 and tick 0.0005: 1.2024, remainder 0.0004, result 1.2020.
                if (AutomationType == "Buy Limit")
                {
                    SL = AtPrice - TradeSymbol.StopOffsetValue;
                    SL -= TradeSymbol.PipValue;
                    var sub = decimal.Remainder(SL.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    SL -= sub;
                    return;
                }
                else if (AutomationType == "Sell Limit")
                {
                    // Sell limit: AtPrice + StopOffsetValue + one pip, rounded up. With AtPrice
                    // 1.2045 and offset 0.0010: 1.2056, remainder 0.0001, result 1.2060. A value
                    // already on the grid is left as it is.
                    SL = AtPrice + TradeSymbol.StopOffsetValue;
                    SL += TradeSymbol.PipValue;
                    var sub = decimal.Remainder(SL.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        SL += (TradeSymbol.PipValue * TradeSymbol.TickPip) - sub;
                        return;
                    }
                }
                else if (AutomationType == "Buy Stop")
                {
                    // Buy stop: the same rounding-down seed as a buy limit. The remainder is
                    // subtracted only when it is non-zero.
                    SL = AtPrice - TradeSymbol.StopOffsetValue;
                    SL -= TradeSymbol.PipValue;
                    var sub = decimal.Remainder(SL.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        SL -= (sub);
                        return;
                    }
                }
                else if (AutomationType == "Sell Stop")
                {
                    // Sell stop: the same rounding-up seed as a sell limit, placing SL above the
                    // entry.
                    SL = AtPrice + TradeSymbol.StopOffsetValue;
                    SL += TradeSymbol.PipValue;
                    var sub = decimal.Remainder(SL.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        SL += TradeSymbol.PipValue * TradeSymbol.TickPip - sub;
                        return;
                    }
                }
                // Reached when AutomationType matches none of the four names, or when the seeded
                // value was already on the tick grid.
                return;
            }
            // With an SL present, one tick is added whatever the type.
            SL += TradeSymbol.PipValue * TradeSymbol.TickPip;
        }
        /// <summary>
        /// Mirrors IncreaseSL for take profit, using LimitOffsetValue: buys are seeded above
        /// AtPrice and rounded up, and sells below AtPrice and rounded down.
        /// </summary>
        public void IncreaseTP()
        {
            TPHasError = false;
            if (TP == null)
            {
                try
                {
                    if (AtPrice == null)
                        IncreaseAtPrice();
                }
                catch (Exception e)
                {
                    VertexAppManager.Instance.TrackError(e);
                }
                if (AtPrice == null)
                    return;
                if (AutomationType == "Buy Limit")
                {
                    // Buy limit: with AtPrice 1.2035 and limit offset 0.0010: 1.2045 + 0.0001 =
                    // 1.2046, remainder 0.0001, plus 0.0004 gives 1.2050.
                    TP = AtPrice + TradeSymbol.LimitOffsetValue;
                    TP += TradeSymbol.PipValue;
                    var sub = decimal.Remainder(TP.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        TP += (TradeSymbol.PipValue * TradeSymbol.TickPip) - sub;
                        return;
                    }

                }
                else if (AutomationType == "Sell Limit")
                {
                    // Sell limit: with AtPrice 1.2045 and limit offset 0.0010: 1.2035 − 0.0001 =
                    // 1.2034, remainder 0.0004, result 1.2030.
                    TP = AtPrice - TradeSymbol.LimitOffsetValue;
                    TP -= TradeSymbol.PipValue;
                    var sub = decimal.Remainder(TP.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        TP -= (sub);
                        return;
                    }
                }
                else if (AutomationType == "Buy Stop")
                {
                    TP = AtPrice + TradeSymbol.LimitOffsetValue;
                    TP += TradeSymbol.PipValue;
                    var sub = decimal.Remainder(TP.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        TP += (TradeSymbol.PipValue * TradeSymbol.TickPip) - sub;
                        return;
                    }
                }
                else if (AutomationType == "Sell Stop")
                {
                    TP = AtPrice - TradeSymbol.LimitOffsetValue;
                    TP -= TradeSymbol.PipValue;
                    var sub = decimal.Remainder(TP.Value, TradeSymbol.PipValue * TradeSymbol.TickPip);
                    if (sub != 0)
                    {
                        TP -= sub;
                        return;
                    }
                }
                return;
            }
            // With a TP present, one tick is added whatever the type.
            TP += TradeSymbol.PipValue * TradeSymbol.TickPip;
        }

        /// <summary>
        /// Sets the SL and TP error flags and messages for the current Buysell; each message embeds
        /// the current SLCondition or TPCondition text. With AtPrice null, the lifted comparisons
        /// are all false, so neither level is flagged.
        /// </summary>
        private void CheckSLTPValue()
        {
            int tooLong = 99999999;
            TooLongNumer = TP > tooLong || SL > tooLong || AtPrice > tooLong;
            if (Buysell == 1)
            {//buy limit
                // With no SL and no TP there is nothing to check, so both flags are cleared.
                if (TP == null && SL == null)
                {
                    TPHasError = false;
                    SLHasError = false;
                    return;
                }
                // In the buy and limit branches, TP is judged without returning, so the TP and SL
                // fields can both show an error at once.
                if (TP != null && (TP <= AtPrice + TradeSymbol.LimitOffsetValue))
                {//tz should be higher than the pending price by limitoffsets
                    TPHasError = true;
                    TPError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {TPCondition})";
                }
                else
                {
                    TPHasError = false;
                }
                if (SL != null && (SL >= AtPrice - TradeSymbol.StopOffsetValue))
                {//sz should be lower than the pending price by stopoffsets
                    SLError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {SLCondition})";
                    SLHasError = true;
                    return;
                }
                SLHasError = false;
                return;
            }
            if (Buysell == -1)
            {//sell limit
                if (TP == null && SL == null)
                {
                    TPHasError = false;
                    SLHasError = false;
                    return;
                }
                if (TP != null && (TP >= AtPrice - TradeSymbol.LimitOffsetValue))
                {//tz should be lower than the pending price by limitoffsets
                    TPHasError = true;
                    TPError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {TPCondition})";
                }
                else
                {
                    TPHasError = false;
                }
                if (SL != null && SL <= AtPrice + TradeSymbol.StopOffsetValue)
                {//sz should be higher than tl + stopoffsets
                    SLError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {SLCondition})";
                    SLHasError = true;
                    return;
                }
                SLHasError = false;
                return;
            }
            if (Buysell == 2)
            {//buy stop
                if (TP == null && SL == null)
                {
                    TPHasError = false;
                    SLHasError = false;
                    return;
                }
                if (TP != null && (TP <= AtPrice + TradeSymbol.LimitOffsetValue))
                {//tz should be higher than tl + limit offsets
                    TPHasError = true;
                    TPError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {TPCondition})";
                }
                else
                {
                    TPHasError = false;
                }
                if (SL != null && (SL >= AtPrice - TradeSymbol.StopOffsetValue))
                {//sz should be lower than tl - stopoffsets
                    SLError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {SLCondition})";
                    SLHasError = true;
                    return;
                }
                SLHasError = false;
                return;
            }

            // The sell-stop rules, also applied to any Buysell other than 1, -1 or 2.
            if (TP == null && SL == null)
            {
                SLHasError = false;
                TPHasError = false;
                return;
            }

            // Unlike the branches above, a TP error here returns before SL is judged, so
            // SLHasError keeps the value it had before.
            if (TP != null && (TP >= AtPrice - TradeSymbol.LimitOffsetValue))
            {//tz should be lower than tl - limitoffsets
                TPError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {TPCondition})";
                TPHasError = true;
                return;
            }
            TPHasError = false;
            if (SL != null && (SL <= AtPrice + TradeSymbol.StopOffsetValue))
            {//sz should be higher than tl + stopoffsets
                SLError = $"{LocalizationResourceManager.Current.GetValue("InvalidPrice")} ({LocalizationResourceManager.Current.GetValue("MustBe")} {SLCondition})";
                SLHasError = true;
                return;
            }
            SLHasError = false;
        }
    }
}
