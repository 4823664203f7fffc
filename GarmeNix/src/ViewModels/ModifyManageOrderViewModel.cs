/*
 * Backs a screen for editing one pending order attached to a managed position: its amount,
 * take-profit (TP) and stop-loss (SL), then sending the change. FillData must be called with the
 * order before the bound view is used. It works out the allowed amount range, fills both the
 * string and the nullable-decimal forms of TP and SL, and subscribes to the order symbol's
 * PropertyChanged so live ask/bid changes refresh prices, limit texts and validation. Setting
 * TPvalue or SLvalue runs CheckTPValue or CheckSLValue, whose error flags feed isEnabled. The step
 * commands move the values, and ModifyManage checks everything again before sending the update and
 * leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using GarmeNix.Responses;
using Color = System.Drawing.Color;

namespace GarmeNix.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged through SetProperty or OnPropertyChanged, and exposes
    /// CollectionChanged, which only OnCollectionChanged raises. Nearly all logic reads the current
    /// order's OrderSymbol and ManagedPosition, so members that touch prices or sides need Order to
    /// be set first.
    /// </summary>
    public class ModifyManageOrderViewModel : INotifyPropertyChanged, INotifyCollectionChanged
    {
        #region Filelds
        private bool _HasAmountError;
        private string _AmountError;
        private string _AmountHelperText;
        private bool _TPHasError;
        private string _TPError;
        private bool _SLHasError;
        private string _SLError;
        /// <summary>
        /// Submit state, recomputed as the AND of the four negated error flags each time one of
        /// those four setters runs; no other code writes it.
        /// </summary>
        private bool _isEnabled;
        #region Price fields
        decimal amount;
        private string _AskPrice;
        private string _BidPrice;
        private Color _AskColor;
        private Color _BidColor;
        private decimal? _TPvalue;
        private decimal? _SLvalue;
        private string _TP;
        private string _SL;
        private string _Amount;
        private string amountUnit;
        /// <summary>
        /// Upper bound for the amount steppers, set in FillData from what the position still has
        /// free; ModifyManage itself checks only against the symbol's per-deal limits.
        /// </summary>
        private decimal _MaxAmount;
        /// <summary>
        /// SLCond and TPCond hold the localized "greater than / less than price" texts that are
        /// appended to the invalid-price errors.
        /// </summary>
        private string _SLCond;
        private string _TPCond;
        #endregion
        /// <summary>
        /// Backing field for Order; several methods read it directly instead of the property, so
        /// both must refer to the same object.
        /// </summary>
        PendingOrder order;
        private ObservableCollection<PendingOrder> orders;
        private string _Unit;
        /// <summary>
        /// Set when TP or SL exceeds 99999999, and like the error flags it blocks isEnabled.
        /// </summary>
        private bool _tooLongNumber;

        #endregion

        /// <summary>
        /// The amount error flag; the shown code never writes it, so while it stays at its default
        /// it never blocks isEnabled.
        /// </summary>
        public bool HasAmountError
        {
            get => _HasAmountError;
            set
            {
                SetProperty(ref _HasAmountError, value);
                // The same expression appears in each error-flag setter, so a flag change always
                // updates isEnabled right away, including when the change comes from an action
                // posted to the main thread.
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }
        public string AmountError
        {
            get => _AmountError;
            set { SetProperty(ref _AmountError, value); }
        }
        public string AmountHelperText
        {
            get => _AmountHelperText;
            set { SetProperty(ref _AmountHelperText, value); }
        }
        #region Collection_Change_Handler
        /// <summary>
        /// Raises CollectionChanged with the given arguments; it is the only place that event is
        /// raised.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }
        #endregion

        public bool TPHasError
        {
            get => _TPHasError;
            set
            {
                SetProperty(ref _TPHasError, value);
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }
        public string TPError
        {
            get => _TPError;
            set { SetProperty(ref _TPError, value); }
        }
        public bool SLHasError
        {
            get => _SLHasError;
            set
            {
                SetProperty(ref _SLHasError, value);
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }
        public bool isEnabled
        {
            get => _isEnabled;
            set { SetProperty(ref _isEnabled, value); }
        }
        public string SLError
        {
            get => _SLError;
            set { SetProperty(ref _SLError, value); }
        }
        /// <summary>
        /// Submits the edit only if every check passes, and otherwise returns without saying
        /// anything, so the on-screen error flags are the user's only feedback. The string forms of
        /// TP and SL are first rebuilt from the nullable values, and a null value becomes an empty
        /// string. The prices are checked again here because the ask and bid may have moved since
        /// the last validation.
        /// </summary>
        async Task ModifyManage()
        {
            TP = TPvalue.ToString();
            SL = SLvalue.ToString();
            // The amount must parse and lie within the symbol's per-deal minimum and maximum;
            // MaxAmount from FillData is not checked here.
            if (!decimal.TryParse(Amount, System.Globalization.NumberStyles.Float, null, out decimal parsedAmount) || parsedAmount < order.OrderSymbol.MinAmountPerDeal || parsedAmount > order.OrderSymbol.MaxAmountPerDeal)
                return;
            // With neither TP nor SL there is nothing to change. An empty value on one side is
            // sent as an empty string.
            if (String.IsNullOrEmpty(TP) & String.IsNullOrEmpty(SL))
                return;
            else if (String.IsNullOrEmpty(TP))
                TP = "";
            else
            {
                // When BuySell is -1, TP must be below AskWithSpread minus LimitOffsetValue. When
                // it is 1, TP must be above BidWithSpread plus LimitOffsetValue; for example, with
                // bid 1.2000 and offset 0.0010, a TP of 1.2010 is refused.
                if (Order.ManagedPosition.BuySell == -1)
                {
                    if (decimal.Parse(TP, System.Globalization.NumberStyles.Float) >= order.OrderSymbol.AskWithSpread - order.OrderSymbol.LimitOffsetValue)
                        return;
                }
                if (Order.ManagedPosition.BuySell == 1)
                {
                    if (decimal.Parse(TP, System.Globalization.NumberStyles.Float) <= order.OrderSymbol.BidWithSpread + order.OrderSymbol.LimitOffsetValue)
                        return;
                }
            }
            if (String.IsNullOrEmpty(SL))
                SL = "";
            else
            {
                // SL is the mirror case: when BuySell is -1 it must be above AskWithSpread plus
                // StopOffsetValue, and when it is 1 it must be below BidWithSpread minus
                // StopOffsetValue.
                if (Order.ManagedPosition.BuySell == -1)
                {
                    if (decimal.Parse(SL, System.Globalization.NumberStyles.Float) <= order.OrderSymbol.AskWithSpread + order.OrderSymbol.StopOffsetValue)
                        return;
                }
                if (Order.ManagedPosition.BuySell == 1)
                {
                    if (decimal.Parse(SL, System.Globalization.NumberStyles.Float) >= order.OrderSymbol.BidWithSpread - order.OrderSymbol.StopOffsetValue)
                        return;
                }
            }
            // Sends the order id, the symbol, the amount text and the TP/SL strings, plus the
            // quote time the check relied on, and then closes the page through the shared
            // navigation.
            VertexAppManager.Instance.ClientService.UpdateManageSLTP(order.Id.ToString(), Order.Symbol.ToString(), Amount, TP, SL, Order.OrderSymbol.LastQuoteTime);
            await VertexAppManager.Instance.Navigation.PopAsync();

        }
        #region ICommands
        /// <summary>
        /// Each get of these expression-bodied properties returns a new Command wrapping the same
        /// handler.
        /// </summary>
        public ICommand IncreaseAmountCommand => new Command(IncreaseAmount);
        public ICommand DecreaseAmountCommand => new Command(DecreaseAmount);
        /// <summary>
        /// Assigned only in the constructor that takes an order; the parameterless constructor
        /// leaves it unset.
        /// </summary>
        public ICommand ModifyManageComand
        {
            get;
        }
        public ICommand IncreaseTPCommand => new Command(IncreaseTP);
        public ICommand DecreaseTPCommand => new Command(DecreaseTP);
        public ICommand IncreaseSLCommand => new Command(IncreaseSL);
        public ICommand DecreaseSLCommand => new Command(DecreaseSL);
        public ICommand BackCommand => new Command(ExecuteBackButton);

        /// <summary>
        /// Closes the page through the current main page's navigation stack, and does not wait for
        /// the pop.
        /// </summary>
        private void ExecuteBackButton(object obj)
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }
        /// <summary>
        /// Adds one MinAmountPerDeal to the parsed Amount and clamps to MaxAmount. With min 0.01,
        /// MaxAmount 1 and Amount "0.995", the sum is 1.005, which is over the limit, so Amount
        /// becomes MaxAmount formatted by SetAmmount. If Amount does not parse, nothing changes.
        /// </summary>
        public void IncreaseAmount()
        {
            // The class-level amount field is reused as scratch storage for the parse.
            if (decimal.TryParse(Amount, out amount))
            {
                amount += Order.OrderSymbol.MinAmountPerDeal;
                if (amount >= Order.OrderSymbol.MinAmountPerDeal && amount <= MaxAmount)
                    Amount = amount.SetAmmount(Order.OrderSymbol);
                else
                    Amount = MaxAmount.SetAmmount(Order.OrderSymbol);
            }
        }
        /// <summary>
        /// Same bounds as IncreaseAmount; a result below the minimum stops at the minimum.
        /// </summary>
        private void DecreaseAmount()
        {
            // Example: with min 0.01 and Amount "0.015", the result is 0.005, below the minimum,
            // so Amount is set to 0.01.
            if (decimal.TryParse(Amount, out amount))
            {
                amount -= Order.OrderSymbol.MinAmountPerDeal;
                if (amount >= Order.OrderSymbol.MinAmountPerDeal && amount <= MaxAmount)
                    Amount = amount.SetAmmount(Order.OrderSymbol);
                else
                    Amount = (amount < Order.OrderSymbol.MinAmountPerDeal ? Order.OrderSymbol.MinAmountPerDeal : MaxAmount).SetAmmount(Order.OrderSymbol);
            }
        }
        /// <summary>
        /// Moves SL one step upward. The error flag is cleared first so a stale message does not
        /// remain while the new value is being checked.
        /// </summary>
        public void IncreaseSL()
        {
            SLHasError = false;
            decimal remainder;
            // With no usable SL, it starts one PipValue past the allowed SL boundary, away from
            // the market, and snaps onto the grid of PipValue × TickPip. For BuySell 1 it rounds
            // down, otherwise up. Example for BuySell 1: bid 1.23456, StopOffsetValue 0.001,
            // PipValue 0.0001 and TickPip 1 give 1.23356 − 0.0001 = 1.23346; the remainder 0.00006
            // is subtracted, giving 1.2334.
            if (String.IsNullOrEmpty(SL))
            {
                if (Order.ManagedPosition.BuySell == 1)
                {
                    SLvalue = Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue;
                    SLvalue -= Order.OrderSymbol.PipValue;
                    remainder = decimal.Remainder((decimal)SLvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                    if (remainder != 0)
                        SLvalue -= remainder;
                }
                else
                {
                    SLvalue = Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue;
                    SLvalue += Order.OrderSymbol.PipValue;
                    remainder = decimal.Remainder((decimal)SLvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                    if (remainder != 0)
                        SLvalue += Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip - remainder;
                }
            }
            else
            {
                // Text that does not parse is handled like an empty field; the branches below
                // match the ones above.
                if (!decimal.TryParse(SL, out decimal num))
                {
                    if (Order.ManagedPosition.BuySell == 1)
                    {
                        SLvalue = Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue;
                        SLvalue -= Order.OrderSymbol.PipValue;
                        remainder = decimal.Remainder((decimal)SLvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                        if (remainder != 0)
                            SLvalue -= remainder;
                    }
                    else
                    {
                        SLvalue = Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue;
                        SLvalue += Order.OrderSymbol.PipValue;
                        remainder = decimal.Remainder((decimal)SLvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                        if (remainder != 0)
                            SLvalue += Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip - remainder;
                    }
                }
                else
                    SLvalue = decimal.Parse(SL, System.Globalization.NumberStyles.Float) + Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation);
            }
            // Every assignment to SLvalue above has already run CheckSLValue through its setter;
            // this only updates the text shown for the stepped value.
            SL = SLvalue.ToString();
        }
        /// <summary>
        /// Moves SL one step downward. Unlike IncreaseSL, an empty or unparsable SL starts exactly
        /// on the boundary with no grid rounding.
        /// </summary>
        private void DecreaseSL()
        {
            SLHasError = false;

            if (String.IsNullOrEmpty(SL))
            {
                if (Order.ManagedPosition.BuySell == 1)
                    SLvalue = Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue;
                else
                    SLvalue = Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue;
            }
            else
            {
                if (!decimal.TryParse(SL, out decimal num))
                {
                    if (Order.ManagedPosition.BuySell == 1)
                        SLvalue = Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue;
                    else
                        SLvalue = Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue;
                }
                else
                    SLvalue = decimal.Parse(SL, System.Globalization.NumberStyles.Float) - Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation);
            }
            // The SL text is updated only when the result is positive, but SLvalue, and so its
            // validation, has already changed even when it is not.
            if (SLvalue > 0)
                SL = SLvalue.ToString();


        }
        /// <summary>
        /// Mirror of IncreaseSL for TP. An empty start sits one PipValue beyond the TP boundary;
        /// for BuySell 1 that is above bid plus LimitOffsetValue and rounds up to the grid,
        /// otherwise it is below ask minus LimitOffsetValue and rounds down.
        /// </summary>
        public void IncreaseTP()
        {
            TPHasError = false;

            decimal remainder;
            if (String.IsNullOrEmpty(TP))
            {
                if (Order.ManagedPosition.BuySell == 1)
                {
                    TPvalue = Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue;
                    TPvalue += Order.OrderSymbol.PipValue;
                    remainder = decimal.Remainder((decimal)TPvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                    if (remainder != 0)
                        TPvalue += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                }
                else
                {
                    TPvalue = Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue;
                    TPvalue -= Order.OrderSymbol.PipValue;
                    remainder = decimal.Remainder((decimal)TPvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                    if (remainder != 0)
                        TPvalue -= remainder;
                }
            }
            else
            {
                // Unparsable text is treated like an empty field; a parsed TP moves by TickPip ×
                // 10^PipLocation.
                if (!decimal.TryParse(TP, out decimal num))
                {
                    if (Order.ManagedPosition.BuySell == 1)
                    {
                        TPvalue = Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue;
                        TPvalue += Order.OrderSymbol.PipValue;
                        remainder = decimal.Remainder((decimal)TPvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                        if (remainder != 0)
                            TPvalue += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                    }
                    else
                    {
                        TPvalue = Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue;
                        TPvalue -= Order.OrderSymbol.PipValue;
                        remainder = decimal.Remainder((decimal)TPvalue, Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip);
                        if (remainder != 0)
                            TPvalue -= remainder;

                    }
                }
                else
                    TPvalue = decimal.Parse(TP, System.Globalization.NumberStyles.Float) + Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation);

            }
            TP = TPvalue.ToString();

        }
        /// <summary>
        /// Mirror of DecreaseSL for TP: an empty or unparsable TP starts on the boundary, a parsed
        /// TP drops one step, and the text changes only if the result is positive.
        /// </summary>
        private void DecreaseTP()
        {
            TPHasError = false;

            if (String.IsNullOrEmpty(TP))
            {
                if (Order.ManagedPosition.BuySell == 1)
                    TPvalue = Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue;
                else
                    TPvalue = Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue;
            }
            else
            {
                if (!decimal.TryParse(TP, out decimal num))
                {
                    if (Order.ManagedPosition.BuySell == 1)
                        TPvalue = Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue;
                    else
                        TPvalue = Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue;
                }
                else
                    TPvalue = decimal.Parse(TP, System.Globalization.NumberStyles.Float) - Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation);

            }
            if (TPvalue > 0)
                TP = TPvalue.ToString();

        }
        #endregion
        #region Public_variables
        public string AskPrice
        {
            get => _AskPrice;
            set => SetProperty(ref _AskPrice, value);
        }
        public string BidPrice
        {
            get => _BidPrice;
            set => SetProperty(ref _BidPrice, value);
        }
        public Color AskColor
        {
            get => _AskColor;
            set => SetProperty(ref _AskColor, value);
        }

        public Color BidColor
        {
            get => _BidColor;
            set => SetProperty(ref _BidColor, value);
        }
        /// <summary>
        /// Validates an SL string in order: size limit, grid multiple, then side-specific boundary;
        /// the first failure wins. Empty input only clears the error. SLHasError is cleared at
        /// once, but failures are posted to the main thread, so the flag and the message show up
        /// later. A return inside a posted lambda exits only that lambda; the return after each
        /// post is what stops the checks that follow.
        /// </summary>
        private void CheckSLValue(string SL)
        {
            const int MaxValue = 99999999;
            SLHasError = false;
            if (!string.IsNullOrEmpty(SL))
            {
                // The size check also looks at TPvalue, so TooLongNumer reflects both fields.
                if ((TPvalue) > MaxValue || decimal.Parse(SL, System.Globalization.NumberStyles.Float) > new decimal(99999999))
                    TooLongNumer = true;
                else
                    TooLongNumer = false;
                // Example: with PipValue 0.0001 and TickPip 5, the grid is 0.0005; 1.2342 leaves a
                // remainder and is rejected, while 1.2340 passes.
                if (decimal.Remainder(decimal.Parse(SL, System.Globalization.NumberStyles.Float), order.OrderSymbol.PipValue * order.OrderSymbol.TickPip) != 0)
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLError = $"{LocalizationResourceManager.Current.GetValue("SLMustMulOf")} {order.OrderSymbol.PipValue * order.OrderSymbol.TickPip}";
                        SLHasError = true;
                        return;
                    });
                    return;
                }
                else
                {
                    // For BuySell values other than 1 and -1, only the grid check applies.
                    if (order.ManagedPosition.BuySell == -1)
                    {
                        if (decimal.Parse(SL, System.Globalization.NumberStyles.Float) <= order.OrderSymbol.AskWithSpread + order.OrderSymbol.StopOffsetValue)
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SLError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + SLCond + ")";
                                SLHasError = true;
                                return;
                            });
                            return;
                        }

                        // Clearing on the main thread as well keeps the order of posted actions,
                        // so an older queued error does not end up overriding a later valid
                        // result.
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = false;
                            return;
                        });
                    }
                    if (order.ManagedPosition.BuySell == 1)
                    {
                        if (decimal.Parse(SL, System.Globalization.NumberStyles.Float) >= order.OrderSymbol.BidWithSpread - order.OrderSymbol.StopOffsetValue)
                        {

                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SLError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + SLCond + ")";
                                SLHasError = true;
                                return;
                            });
                            return;
                        }

                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = false;
                            return;
                        });

                    }
                }
            }
            else
                SLHasError = false;


        }
        /// <summary>
        /// Assigning a new TP always runs CheckTPValue. If the field is empty and the entry is
        /// marked TPFocused, the incoming value is replaced by the TP boundary price and the focus
        /// mark is cleared, so the first edit after focusing an empty field starts at the nearest
        /// allowed price.
        /// </summary>
        public decimal? TPvalue
        {
            get => _TPvalue;
            set
            {
                // The getter is read before SetProperty, so this tests the old value, not the
                // incoming one.
                if ((TPvalue == null) && TPFocused)
                {
                    TPFocused = false;
                    if (Order.ManagedPosition.BuySell == 1)
                        value = Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue;
                    else
                        value = Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue;
                    SetProperty(ref _TPvalue, value);
                    CheckTPValue(value.ToString());
                }
                else
                {
                    SetProperty(ref _TPvalue, value);
                    // Validation runs even if SetProperty saw no change, so assigning the same
                    // value checks it again against current prices.
                    CheckTPValue(value.ToString());
                }
            }


        }
        /// <summary>
        /// SL version of the TPvalue setter; the seed is the SL boundary, bid minus StopOffsetValue
        /// for BuySell 1 or ask plus StopOffsetValue otherwise.
        /// </summary>
        public decimal? SLvalue
        {
            get => _SLvalue;
            set
            {
                if ((SLvalue == null) && SLFocused)
                {
                    SLFocused = false;
                    if (Order.ManagedPosition.BuySell == 1)
                        value = Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue;
                    else
                        value = Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue;
                    SetProperty(ref _SLvalue, value);
                    CheckSLValue(value.ToString());
                }
                else
                {
                    SetProperty(ref _SLvalue, value);
                    CheckSLValue(value.ToString());
                }
            }
        }
        /// <summary>
        /// Same sequence and posting rules as CheckSLValue, for TP. The grid and boundary values
        /// here come from order.ManagedPosition.PosSymbol, while the SL checks and ModifyManage
        /// read order.OrderSymbol.
        /// </summary>
        private void CheckTPValue(string TP)
        {
            const int MaxValue = 99999999;
            TPHasError = false;
            // An empty TP, including a null TPvalue rendered as text, skips every check and leaves
            // only the error flag cleared.
            if (String.IsNullOrEmpty(TP))
                TP = "";
            else
            {
                if (decimal.Parse(TP, System.Globalization.NumberStyles.Float) > new Decimal(99999999) || SLvalue > MaxValue)
                    TooLongNumer = true;
                else
                    TooLongNumer = false;
                if (decimal.Remainder(decimal.Parse(TP, System.Globalization.NumberStyles.Float), order.ManagedPosition.PosSymbol.PipValue * order.ManagedPosition.PosSymbol.TickPip) != 0)
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPError = $"{LocalizationResourceManager.Current.GetValue("TPMustMulOf")} {order.ManagedPosition.PosSymbol.PipValue * order.ManagedPosition.PosSymbol.TickPip}";
                        TPHasError = true;
                        return;
                    });
                    return;
                }
                else
                {
                    if (order.ManagedPosition.BuySell == -1)
                    {
                        if (decimal.Parse(TP, System.Globalization.NumberStyles.Float) >= order.ManagedPosition.PosSymbol.AskWithSpread - order.ManagedPosition.PosSymbol.LimitOffsetValue)
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                TPError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + TPCond + ")";
                                TPHasError = true;
                                return;
                            });
                            return;
                        }
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPHasError = false;
                            return;
                        });
                    }
                    if (order.ManagedPosition.BuySell == 1)
                    {
                        if (decimal.Parse(TP, System.Globalization.NumberStyles.Float) <= order.ManagedPosition.PosSymbol.BidWithSpread + order.ManagedPosition.PosSymbol.LimitOffsetValue)
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                TPError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + TPCond + ")";
                                TPHasError = true;
                                return;
                            });
                            return;
                        }
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPHasError = false;
                            return;
                        });
                    }
                }
            }

        }
        /// <summary>
        /// TP and SL are the text forms shown to the user; TPvalue and SLvalue hold the numbers
        /// that get checked. The text setters do no validation.
        /// </summary>
        public string TP
        {
            get => _TP;
            set { SetProperty(ref _TP, value); }
        }
        public string SL
        {
            get => _SL;
            set { SetProperty(ref _SL, value); }
        }
        public string AmountUnit
        {
            get => amountUnit;
            set { SetProperty(ref amountUnit, value); }
        }
        /// <summary>
        /// Unlike the other setters, Amount and MaxAmount raise PropertyChanged even when the value
        /// is unchanged.
        /// </summary>
        public string Amount
        {
            get => _Amount;
            set
            {
                _Amount = value;
                OnPropertyChanged("Amount");
            }
        }
        public decimal MaxAmount
        {
            get => _MaxAmount;
            set
            {
                _MaxAmount = value;
                OnPropertyChanged("MaxAmount");
            }
        }
        /// <summary>
        /// The amount-unit entry matching the symbol's AmountUnitId, or null if the buffer has
        /// none.
        /// </summary>
        public Unit UnitItem
        {
            get;
            private set;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Only wires the submit command; the order is loaded later through FillData.
        /// </summary>
        public ModifyManageOrderViewModel(PendingOrder ord)
        {
            ModifyManageComand = new Command(async () => await ModifyManage());
        }
        /// <summary>
        /// Loads an order into the editor and can be called again. The handler is detached from the
        /// previous order's symbol first, so quotes for that symbol no longer update this view.
        /// </summary>
        public void FillData(PendingOrder ord)
        {
            if (Order != null)
                Order.OrderSymbol.PropertyChanged -= Value_PropertyChanged;
            Order = ord;
            MaxAmount = Order.Amount;
            decimal managedAmount = 0;
            // The free amount is the position amount minus all manage orders except this one.
            // Example: position 10, manage orders 3 (this one) and 4: sum 7, so MaxAmount = 10 −
            // (7 − 3) = 6, then capped at MaxAmountPerDeal.
            Order.ManagedPosition.ManageOrders.ForEach(x => { managedAmount += x.Amount; });
            MaxAmount = order.ManagedPosition.Amount - (managedAmount - order.Amount);
            if (MaxAmount > order.OrderSymbol.MaxAmountPerDeal)
                MaxAmount = order.OrderSymbol.MaxAmountPerDeal;
            // Relies on Unit having been set by the Order setter above.
            AmountHelperText = LocalizationResourceManager.Current.GetValue("Min") + ":" + Order.OrderSymbol.FormattedMinAmount + ", " + LocalizationResourceManager.Current.GetValue("Max") + $":{MaxAmount} {Unit}";
            AmountUnit = Order.OrderSymbol.AmountUnitDescription;
            UnitItem = VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Where(a => a.Id == Order.OrderSymbol.AmountUnitId).FirstOrDefault();
            AskPrice = Order.OrderSymbol.FormattedAskWithSpread;
            BidPrice = Order.OrderSymbol.FormattedBidWithSpread;
            Amount = order.Amount.SetAmmount(Order.OrderSymbol);
            // Each assignment runs validation through the setter. A stored 0 means no value, so it
            // is replaced with null, which the checks treat as empty.
            SLvalue = order.Sl;
            TPvalue = order.Tp;
            if (order.Tp == 0)
                TPvalue = null;
            if (order.Sl == 0)
                SLvalue = null;
            // The text fields are filled from the order, and "0" is turned into an empty field to
            // match the null values above.
            SL = Order.Sl.ToString();
            TP = Order.Tp.ToString();
            if (TP == "0")
                TP = "";
            if (SL == "0")
                SL = "";
            // Subscribes only after the fields are filled, so quote updates do not run against a
            // half-loaded state.
            Order.OrderSymbol.PropertyChanged += Value_PropertyChanged;
            // The limit texts are built on the main thread, so they can appear shortly after
            // FillData returns. The boundaries follow the same formulas as the checks.
            if (Order.ManagedPosition.BuySell == -1)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    TPCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue).SetPrice(Order.OrderSymbol);
                    SLCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue).SetPrice(Order.OrderSymbol);
                    return;
                });
            }
            if (Order.ManagedPosition.BuySell == 1)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    TPCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue).SetPrice(Order.OrderSymbol);
                    SLCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue).SetPrice(Order.OrderSymbol);
                    return;
                });
            }
        }
        /// <summary>
        /// Handles quote changes for the current order's symbol. An ask change refreshes the ask
        /// display and, when BuySell is -1, the limit texts; a bid change does the same for BuySell
        /// 1.
        /// </summary>
        public void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {
                case nameof(Order.OrderSymbol.AskWithSpread):
                    AskPrice = Order.OrderSymbol.FormattedAskWithSpread;
                    AskColor = Order.OrderSymbol.AskColor;
                    if (Order.ManagedPosition.BuySell == -1)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue).SetPrice(Order.OrderSymbol);
                            SLCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue).SetPrice(Order.OrderSymbol);
                            return;
                        });
                    }
                    break;
                case nameof(Order.OrderSymbol.BidWithSpread):
                    BidPrice = Order.OrderSymbol.FormattedBidWithSpread;
                    BidColor = Order.OrderSymbol.BidColor;
                    if (Order.ManagedPosition.BuySell == 1)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue).SetPrice(Order.OrderSymbol);
                            SLCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue).SetPrice(Order.OrderSymbol);
                            return;
                        });
                    }
                    break;
            }
            // Runs after any property change from the symbol, not just the two prices handled
            // above, so TP and SL are re-checked against the latest quote every time.
            CheckSLValue(SLvalue.ToString());
            CheckTPValue(TPvalue.ToString());
        }
        public string SLCond
        {
            get => _SLCond;
            set => SetProperty(ref _SLCond, value);
        }
        public string TPCond
        {
            get => _TPCond;
            set => SetProperty(ref _TPCond, value);
        }
        #endregion
        /// <summary>
        /// Leaves the order, the submit command and all fields unset until FillData is called.
        /// </summary>
        public ModifyManageOrderViewModel()
        {

        }

        /// <summary>
        /// Setting the order also looks up its amount unit; Unit is changed only if a match is
        /// found, so an old unit can stay after switching orders.
        /// </summary>
        public PendingOrder Order
        {
            get => order;
            set
            {
                SetProperty(ref order, value);
                UnitItem = VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Where(a => a.Id == Order.OrderSymbol.AmountUnitId).FirstOrDefault();
                if (UnitItem != null)
                    Unit = UnitItem.Desc;
            }
        }

        public string Unit
        {
            get => _Unit;
            set { SetProperty(ref _Unit, value); }
        }

        public ObservableCollection<PendingOrder> ManageOrders
        {
            get => orders;
            set { SetProperty(ref orders, value); }
        }

        /// <summary>
        /// Res and ManageOrders are not read or written anywhere else in this class.
        /// </summary>
        public OperationResult.Result<long, string> Res { get; private set; }
        /// <summary>
        /// Focus marks set from outside; the TPvalue and SLvalue setters read them once and clear
        /// them to seed an empty field.
        /// </summary>
        public bool TPFocused { get; set; }
        public bool SLFocused { get; set; }
        public bool TooLongNumer
        {
            get => _tooLongNumber;
            private set
            {
                SetProperty(ref _tooLongNumber, value);
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }

        #region INotifyProperties
        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value, runs onChanged, and then notifies under the calling
        /// property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
