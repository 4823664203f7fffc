using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using GarmeNix.Responses;
using System.ComponentModel;
using System.Collections.Specialized;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ViewsModels 
{
    /// <summary>
    /// View model for editing a pending order. BuySell 1 is checked against Ask minus the limit
    /// offset, 2 against Ask plus the stop offset, -1 against Bid plus the limit offset, and any
    /// other value against Bid minus the stop offset.
    /// </summary>
    public class ModifyOrderViewModel : INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// FillData assigns this; most members dereference it and Order.OrderSymbol without a null
        /// check.
        /// </summary>
        public PendingOrder Order;
        /// <summary>
        /// Scratch target for decimal.TryParse in IncreaseAmount and DecreaseAmount, holding the
        /// last parsed and stepped amount. ModifyOrderAsync declares a local of the same name, so
        /// its parse never touches this field.
        /// </summary>
        decimal amount;
        /// <summary>
        /// Backing value for TPvalue, where null means no take-profit. FillData maps a stored zero
        /// to null. checkPrices and ModifyOrderAsync format null as an empty string.
        /// </summary>
        decimal? _TPvalue;
        /// <summary>
        /// Backing value for SLvalue, where null means no stop-loss. It follows the same
        /// zero-to-null and null-to-empty-text rules as the take-profit value.
        /// </summary>
        decimal? _SLvalue;

        /// <summary>
        /// Submit availability. Only the HasError, HasAmountError, TPHasError and SLHasError
        /// setters recompute it. A change to TooLongNumer alone therefore shows up here only the
        /// next time one of those flags is set.
        /// </summary>
        bool _isEnabled;
        public bool isEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value, "isEnabled", null); }
        }

        /// <summary>
        /// Rule text for the entry price: a localized comparison word followed by the bound.
        /// FillData and OrderSymbol_PropertyChanged rebuild it from the live quote. It becomes the
        /// helper label when there is no error and is embedded in ErrorType when there is.
        /// </summary>
        string _AtPriceCondition;
        public string AtPriceCondition
        {
            get { return _AtPriceCondition; }
            set { SetProperty(ref _AtPriceCondition, value, "AtPriceCondition", null); }
        }
        /// <summary>
        /// Rule text for the stop-loss, rebuilt by the AtPrice setter from the new price and the
        /// stop offset. FillData blanks it after its AtPrice assignments. The SLHasError setter
        /// shows it as SLHelper when SL is empty or valid, and CheckSLTPValue embeds it in SLError.
        /// </summary>
        string _SLCondition;
        public string SLCondition
        {
            get { return _SLCondition; }
            set { SetProperty(ref _SLCondition, value, "SLCondition", null); }
        }
        /// <summary>
        /// Rule text for the take-profit, built by the AtPrice setter from the new price and the
        /// limit offset. The TPHasError setter shows it as TPHelper when TP is empty or valid, and
        /// CheckSLTPValue embeds it in TPError.
        /// </summary>
        string _TPCondition;
        public string TPCondition
        {
            get { return _TPCondition; }
            set { SetProperty(ref _TPCondition, value, "TPCondition", null); }
            
        }

        /// <summary>
        /// Each read of these properties builds a new Command instance.
        /// </summary>
        public ICommand IncreaseAmountCommand => new Command(IncreaseAmount);
        /// <summary>
        /// Like the command above it, each read of this property creates a fresh Command around the
        /// same private handler. The handlers read Order and its symbol, so FillData has to run
        /// before any of them fire.
        /// </summary>
        public ICommand DecreaseAmountCommand => new Command(DecreaseAmount);
        public ICommand IncreaseAtPriceCommand => new Command(IncreaseAtPrice);
        public ICommand DecreaseAtPriceCommand => new Command(DecreaseAtPrice);

        /// <summary>
        /// The parameter is ignored. The page is popped from Application.Current.MainPage's
        /// navigation stack, while ModifyOrderAsync pops through
        /// VertexAppManager.Instance.Navigation. PopAsync is not awaited, so the command returns
        /// before the navigation finishes.
        /// </summary>
        public ICommand BackCommand => new Command<object>(ExecuteBackButton);

        void ExecuteBackButton(object obj)
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Steps the entry price up. With a price present it adds one tick. With no price it seeds
        /// a tick-aligned value on the valid side of the bound CheckAtPriceValue uses: the bound,
        /// one pip further out, then snapped away from the bound. Order types are matched on
        /// literal English descriptions here, unlike the localized texts used by the SL and TP
        /// steppers. A description matching none leaves AtPrice null.
        /// </summary>
        void IncreaseAtPrice()
        {
            if (AtPrice == null)
            {
                if (Order.BuySellDesc == "Buy Limit")
                {

                    // Each of these three assignments goes through the AtPrice setter, so the
                    // hints and both checks run for every intermediate value; only the last leaves
                    // the final state. Example: Ask 1.2050, limit offset 0.0010, PipValue 0.0001
                    // and TickPip 5 give 1.2040, then 1.2039, then the remainder 0.0004 is
                    // removed, leaving 1.2035.
                    AtPrice = (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue);
                    AtPrice -= Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)AtPrice, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    AtPrice -= remainder;
                }
                else if (Order.BuySellDesc == "Sell Limit")
                {
                    // Sell Limit rounds up so the seed stays above its bound. Example: Bid 1.2000
                    // and limit offset 0.0010 give 1.2010. One pip more is 1.2011, whose remainder
                    // 0.0001 leaves 0.0004 to add, ending at 1.2015.
                    AtPrice = (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue);
                    AtPrice += Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)AtPrice, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    // The guard skips the addition when the value is already aligned. Without it,
                    // adding a full tick minus a zero remainder would push the price one whole
                    // tick further out.
                    if (remainder != 0)
                        AtPrice += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                }
                else if (Order.BuySellDesc == "Buy Stop")
                {
                    // Buy Stop works like Sell Limit but from Ask plus the stop offset. Example:
                    // Ask 1.2050 and stop offset 0.0020 give 1.2070, then 1.2071, which rounds up
                    // to 1.2075.
                    AtPrice = (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue);
                    AtPrice += Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)AtPrice, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                        AtPrice += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                }
                else if (Order.BuySellDesc == "Sell Stop")
                {
                    // Sell Stop works like Buy Limit but from Bid minus the stop offset. Example:
                    // Bid 1.2000 and stop offset 0.0020 give 1.1980, then 1.1979, and removing the
                    // remainder 0.0004 gives 1.1975.
                    AtPrice = (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue);
                    AtPrice -= Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)AtPrice, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    // Subtracting a zero remainder changes nothing, so the round-down sides need
                    // no guard.
                    AtPrice -= remainder;
                }
            }
            else
            {
                // When a price is present, the step is one tick. Example: PipValue 0.0001 and
                // TickPip 5 move 1.2000 to 1.2005.
                var pip = Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip;
                // The step does not snap, so a price that is off the tick stays off it by the same
                // remainder. For example, 1.2047 becomes 1.2052 and is still flagged.
                AtPrice += pip;
            }
        }

        /// <summary>
        /// Steps the entry price down by one tick. Unlike IncreaseAtPrice, seeding here adds no pip
        /// and does no snapping, so the seed can be off the tick. Because every entry check is
        /// strict, a seed lying exactly on the bound is flagged until it is moved past it.
        /// </summary>
        void DecreaseAtPrice()
        {
            // With no price, this seeds at the order type's bound, the same level
            // CheckAtPriceValue compares against.
            if (AtPrice == null)
            {
                if (Order.BuySellDesc == "Buy Limit")
                {
                    AtPrice = (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue);
                }
                else if (Order.BuySellDesc == "Sell Limit")
                {
                    AtPrice = (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue);
                }
                else if (Order.BuySellDesc == "Buy Stop")
                {
                    AtPrice = (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue);
                }
                else if (Order.BuySellDesc == "Sell Stop")
                {
                    AtPrice = (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue);
                }
            }
            else
            {
                // This branch needs an existing price and does not realign it. Example: 1.2035
                // with tick 0.0005 becomes 1.2030, while an unaligned 1.2047 becomes an equally
                // unaligned 1.2042.
                var pip = Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip;
                AtPrice -= pip;
            }
        }

        /// <summary>
        /// Take-profit steppers. IncreaseTP is public, while DecreaseTP is private and is reached
        /// through this command.
        /// </summary>
        public ICommand IncreaseTPCommand => new Command(IncreaseTP);
        public ICommand DecreaseTPCommand => new Command(DecreaseTP);

        /// <summary>
        /// Stop-loss steppers, with the same public and private split as the take-profit pair.
        /// </summary>
        public ICommand IncreaseSLCommand => new Command(IncreaseSL);
        public ICommand DecreaseSLCommand => new Command(DecreaseSL);
        
        /// <summary>
        /// Sets ErrorType and HasError from the tick rule and the side's live bound. Every outcome
        /// except the null case is posted to the main thread, so HasError changes after this method
        /// returns, and ErrorType reads AtPriceCondition when the callback runs. A tick of zero
        /// makes decimal.Remainder throw DivideByZeroException. It is called from the AtPrice
        /// setter, FillData, the quote handler and ModifyOrderAsync.
        /// </summary>
        public void CheckAtPriceValue()
        {
            // No price counts as no error here; checkPrices still refuses to send without one.
            if (AtPrice == null)
            {
                // This flag is set directly on the caller's thread rather than posted. The
                // HasError setter still posts its own colour and label changes.
                HasError = false;
                return;

            }

            // The price must be a whole number of ticks, where tick = PipValue * TickPip. With
            // PipValue 0.0001 and TickPip 5 the tick is 0.0005: 1.2345 passes, while 1.2347 leaves
            // 0.0002 and is rejected.
            if (decimal.Remainder((decimal)AtPrice, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip))
                          != 0)
            {
                // Flags are set on the main thread because the HasError setter rewrites bound
                // colours and labels. ErrorType is assigned before HasError inside the same
                // callback, since the HasError setter copies ErrorType into AtPriceHelperLabel.
                MainThread.BeginInvokeOnMainThread(() =>
                {

                    // Example: with a tick of 0.0005 the message is the localized AtPriceMustMulOf
                    // text followed by 0.0005.
                    ErrorType = $"{LocalizationResourceManager.Current.GetValue("AtPriceMustMulOf")} {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)}";
                    HasError = true;
                });

                return;
            }
            else if (Order.BuySell == 1)
            {
                // Entry must lie strictly below Ask minus the limit offset, so equality is already
                // an error. Example: Ask 1.2050 and offset 0.0010 make 1.2035 pass and 1.2040
                // fail.
                if (AtPrice >= (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The error text joins the localized InvalidPrice and MustBe words with
                        // the current rule in parentheses, for example the less-than word and
                        // 1.2040.
                        ErrorType = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + AtPriceCondition + ")";
                        HasError = true;

                    });
                    return;
                }
                else
                {
                    // Clearing the flag makes the HasError setter restore the neutral colours and
                    // show AtPriceCondition as the helper label.
                    MainThread.BeginInvokeOnMainThread(() => {
                        HasError = false;

                    });
                    return;
                }
            }
            else if (Order.BuySell == -1)
            {
                // Entry must lie strictly above Bid plus the limit offset.
                if (AtPrice <= (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ErrorType = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + AtPriceCondition + ")";
                        HasError = true;

                    });
                    return;
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        HasError = false;

                    });
                    return;
                }
            }
            else if (Order.BuySell == 2)
            {
                // Entry must lie strictly above Ask plus the stop offset.
                if (AtPrice <= (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue))
                {
                    // Example for BuySell 2: Ask 1.2050 and stop offset 0.0020 put the bound at
                    // 1.2070, so 1.2070 fails and 1.2075 passes.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ErrorType = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + AtPriceCondition + ")";
                        HasError = true;

                    });
                    return;
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        HasError = false;

                    });
                    return;
                }
            }
            else
            {
                // Any BuySell value other than 1, -1 and 2 lands here: entry must lie strictly
                // below Bid minus the stop offset.
                if (AtPrice >= (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue))
                {
                    // Example: Bid 1.2000 and stop offset 0.0020 put the bound at 1.1980, so
                    // 1.1980 fails and 1.1975 passes.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ErrorType = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + AtPriceCondition + ")";
                        HasError = true;

                    });
                    return;
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        HasError = false;

                    });
                    
                    return;
                }
            }
        }

        /// <summary>
        /// Backing entry price. Null means no price has been entered: CheckAtPriceValue treats that
        /// as no error, while checkPrices refuses to send.
        /// </summary>
        decimal? _AtPrice;
        public decimal? AtPrice
        {
            get { return _AtPrice; }
            set
            {
                // Any of the three values above 99999999 sets TooLongNumer, which blocks
                // submission through isEnabled.
                if (TPvalue > 99999999 || SLvalue > 99999999 || AtPrice > 99999999)
                    TooLongNumer = true;
                else TooLongNumer = false;
                // SetProperty raises PropertyChanged for AtPrice before the hints below are
                // rebuilt. A listener reacting to AtPrice therefore still sees the previous SL and
                // TP hints.
                SetProperty(ref _AtPrice, value, "AtPrice", null);

                // The SL and TP hints are rebuilt from the new price before validating, because
                // CheckSLTPValue puts SLCondition and TPCondition into its error text. Example:
                // BuySell 1, price 1.2000, stop offset 0.0010, limit offset 0.0015 gives "less
                // than 1.1990" for SL and "greater than 1.2015" for TP.
                if (Order.BuySell == 1)
                {
                    // With a null value the sum is null and the hint ends after the word, because
                    // string concatenation prints null as nothing. A BuySell outside 1, -1, 2 and
                    // -2 leaves both hints as they were.
                    SLCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (value - Order.OrderSymbol.StopOffsetValue);
                }
                else if (Order.BuySell == -1)
                {
                    SLCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (value + Order.OrderSymbol.StopOffsetValue);
                }
                else if (Order.BuySell == 2)
                {
                    SLCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (value - Order.OrderSymbol.StopOffsetValue);
                }
                else if (Order.BuySell == -2)
                {
                    SLCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (value + Order.OrderSymbol.StopOffsetValue);
                }
                // TP hints use the limit offset. Example: BuySell -1 at 1.2000 with limit offset
                // 0.0015 gives the less-than word and 1.1985.
                if (Order.BuySell == 1)
                {
                    TPCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (value + Order.OrderSymbol.LimitOffsetValue);
                }
                else if (Order.BuySell == -1)
                {
                    TPCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (value - Order.OrderSymbol.LimitOffsetValue);
                }
                else if (Order.BuySell == 2)
                {
                    TPCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (value + Order.OrderSymbol.LimitOffsetValue);
                }
                else if (Order.BuySell == -2)
                {
                    TPCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (value - Order.OrderSymbol.LimitOffsetValue);
                }
                // These run even when SetProperty saw no change, so assigning the same price again
                // re-evaluates it against the latest Bid and Ask.
                CheckAtPriceValue();
                CheckSLTPValue();
            }
        }

        /// <summary>
        /// For BuySell 1 and 2, TP must be strictly above AtPrice plus the limit offset and SL
        /// strictly below AtPrice minus the stop offset; the other sides mirror this. An empty
        /// field clears its own flag. With AtPrice null the lifted comparisons are false, so no TP
        /// or SL error is raised.
        /// </summary>
        void CheckSLTPValue()
        {
            // This is recomputed here as well as in the setters, because the quote handler,
            // FillData and ModifyOrderAsync call this method without going through a setter. The
            // limit is inclusive, so 99999999 itself passes.
            if (TPvalue > 99999999 || SLvalue > 99999999 || AtPrice > 99999999)
                TooLongNumer = true;
            else TooLongNumer = false;
            // Each branch tests TP and SL independently and posts each flag to the main thread.
            // Both fields can be in error at once, and both flags change only after this method
            // returns.
            if (Order.BuySell == 1)
            {
                // With both fields empty, both flags are cleared and nothing else is checked.
                if (TPvalue == null && SLvalue == null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                        SLHasError = false;

                    });
                    return;
                }
                if (TPvalue != null)
                {
                    // Example: AtPrice 1.2000 and limit offset 0.0010 make TP 1.2010 fail and
                    // 1.2015 pass.
                    if (TPvalue <= (AtPrice + Order.OrderSymbol.LimitOffsetValue))
                    {
                        // TPError is assigned before TPHasError inside the callback, because the
                        // TPHasError setter copies TPError into TPHelper.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPError = LocalizationResourceManager.Current.GetValue("TPPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + TPCondition + ")";
                            TPHasError = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPHasError = false;
                        });
                    }
                }
                else
                {
                    // An empty TP clears its flag, and the TPHasError setter then shows
                    // TPCondition in neutral colours.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                    });
                }

                if (SLvalue != null)
                {
                    // Example: AtPrice 1.2000 and stop offset 0.0010 require SL below 1.1990.
                    if (SLvalue >= (AtPrice - Order.OrderSymbol.StopOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLError = LocalizationResourceManager.Current.GetValue("SLPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + SLCondition + ")";
                            SLHasError = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLHasError = false;
                    });

                }

                return;
            }
            else if (Order.BuySell == -1)
            {
                // Emptiness in this branch and the two below is judged on the TP and SL text
                // rather than on TPvalue and SLvalue.
                if (TP == null && SL == null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                        SLHasError = false;

                    });
                    return;
                }
                else if (TPvalue != null)
                {
                    // On this side TP must lie strictly below AtPrice minus the limit offset.
                    if (TPvalue >= (AtPrice - Order.OrderSymbol.LimitOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Example: BuySell -1 at 1.2000 with limit offset 0.0015 needs TP
                            // below 1.1985, and 1.1985 itself fails.
                            TPError = LocalizationResourceManager.Current.GetValue("TPPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + TPCondition + ")";
                            TPHasError = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                    });
                }

                if (SLvalue != null)
                {
                    // On this side SL must lie strictly above AtPrice plus the stop offset.
                    if (SLvalue <= (AtPrice + Order.OrderSymbol.StopOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = true;
                            SLError = LocalizationResourceManager.Current.GetValue("SLPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + SLCondition + ")";
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLHasError = false;
                    });
                }
                return;
            }
            else if (Order.BuySell == 2)
            {
                // BuySell 2 applies the same TP and SL bounds as BuySell 1. Both are measured from
                // AtPrice, not from the live quote.
                if (TP == null && SL == null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                        SLHasError = false;

                    });
                    return;
                }
                else if (TPvalue != null)
                {
                    if (TPvalue <= (AtPrice + Order.OrderSymbol.LimitOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPError = LocalizationResourceManager.Current.GetValue("TPPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + TPCondition + ")";
                            TPHasError = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                    });
                }

                if (SLvalue != null)
                {
                    if (SLvalue >= (AtPrice - Order.OrderSymbol.StopOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = true;
                            SLError = LocalizationResourceManager.Current.GetValue("SLPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + SLCondition + ")";
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLHasError = false;
                    });
                }
                return;
            }
            else
            {
                // Any BuySell other than 1, -1 and 2 uses the sell rules.
                if (TP == null && SL == null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLHasError = false;
                        TPHasError = false;

                    });
                    return;
                }
                else if (TPvalue != null)
                {
                    // Example: AtPrice 1.1975 with limit offset 0.0015 requires TP below 1.1960.
                    if (TPvalue >= (AtPrice - Order.OrderSymbol.LimitOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPError = LocalizationResourceManager.Current.GetValue("TPPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + TPCondition + ")";
                            TPHasError = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        TPHasError = false;
                    });
                }

                if (SLvalue != null)
                {
                    // SL must sit strictly above AtPrice plus the stop offset. For example, 1.1975
                    // with offset 0.0020 needs more than 1.1995.
                    if (SLvalue <= (AtPrice + Order.OrderSymbol.StopOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLError = LocalizationResourceManager.Current.GetValue("SLPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " (" + SLCondition + ")";
                            SLHasError = true;
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLHasError = false;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SLHasError = false;
                    });
                }
            }
        }

        /// <summary>
        /// Text of the TP field. Within this class it is written by the TP step methods, FillData
        /// and checkPrices, each from TPvalue. The numeric value is set separately.
        /// </summary>
        string _TP;
        public string TP
        {
            get { return _TP; }
            set { SetProperty(ref _TP, value, "TP", null); }
        }
        /// <summary>
        /// Text of the SL field, written from SLvalue by the SL step methods, FillData and
        /// checkPrices.
        /// </summary>
        string _SL;
        public string SL
        {
            get { return _SL; }
            set { SetProperty(ref _SL, value, "SL", null); }
        }
        /// <summary>
        /// This raises PropertyChanged on every set, even for an equal value, and does no range
        /// checking; the step commands and ModifyOrderAsync do that.
        /// </summary>
        public string Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }
        /// <summary>
        /// Take-profit price. Every set reruns CheckSLTPValue, even when the value is unchanged.
        /// </summary>
        public decimal? TPvalue
        {
            get => _TPvalue;
            set
            {
                if (TPvalue > 99999999 || SLvalue > 99999999 || AtPrice > 99999999)
                    TooLongNumer = true;
                else TooLongNumer = false;
                // When the field is empty and focused, the incoming value is replaced by a seed
                // one limit offset from AtPrice on the profit side. TPFocused is cleared, so this
                // happens once per focus. Example: BUYLIMIT at 1.2000 with offset 0.0010 seeds
                // 1.2010.
                if (TPvalue == null && TPFocused)
                {
                    // The flag is cleared before storing. Any later set while the field is still
                    // empty therefore keeps the incoming value instead of seeding again.
                    TPFocused = false;
                    // Unlike the SLvalue setter, this setter does not fill AtPrice, so with no
                    // price the base is zero. For example, a BUYLIMIT seed with limit offset
                    // 0.0010 becomes 0.0010.
                    decimal i = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                    // The order type is matched against the localized BUYLIMIT, SELLLIMIT, BUYSTOP
                    // and SELLSTOP texts; a description matching none keeps the incoming value.
                    if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                        value = (decimal?)(i + (decimal)Order.OrderSymbol.LimitOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                        value = (decimal?)(i - (decimal)Order.OrderSymbol.LimitOffsetValue);
                    else if(Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                        value = (decimal?)(i + (decimal)Order.OrderSymbol.LimitOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                        value = (decimal?)(i - Order.OrderSymbol.LimitOffsetValue);

                    // The seed replaces whatever value the caller passed. IncreaseTP's and
                    // DecreaseTP's first assignments compute the same number for each order type,
                    // so focus seeding does not change their result.
                    SetProperty(ref _TPvalue, value, "TPvalue", null);
                    CheckSLTPValue();
                    return;
                }
                SetProperty(ref _TPvalue, value, "TPvalue", null);
                CheckSLTPValue();
            }
        }
        /// <summary>
        /// Stop-loss price. A set may first fill AtPrice, which runs both checks through the
        /// AtPrice setter, and then runs CheckSLTPValue again with the new SL.
        /// </summary>
        public decimal? SLvalue
        {
            get => _SLvalue;
            set
            {
                if (TPvalue > 99999999 || SLvalue > 99999999 || AtPrice > 99999999)
                    TooLongNumer = true;
                else TooLongNumer = false;
                // Setting SL fills a missing entry price from the order's open price. That goes
                // through the AtPrice setter, which rebuilds the hints and revalidates.
                if (AtPrice == null)
                {
                    AtPrice = Order.OpenPrice;
                }
                // This seeds one stop offset from the entry on the loss side. Example: SELLSTOP at
                // 1.2000 with offset 0.0010 seeds 1.2010.
                if (SLvalue == null && SLFocused)
                {
                    // Cleared before storing, so the seed happens only once per focus.
                    SLFocused = false;
                    // Example: BUYLIMIT at 1.2000 with stop offset 0.0010 seeds 1.1990. That lies
                    // exactly on the bound, so CheckSLTPValue flags it until it is moved lower.
                    decimal i = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                    if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                        value = (decimal?)(i - Order.OrderSymbol.StopOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                        value = (decimal?)(i + (decimal)Order.OrderSymbol.StopOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                        value = (decimal?)(i - (decimal)Order.OrderSymbol.StopOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                        value = (decimal?)(i + (decimal)Order.OrderSymbol.StopOffsetValue);

                    // When IncreaseSL or DecreaseSL is the caller, their first assignment equals
                    // this seed for every order type, so the outcome is the same.
                    SetProperty(ref _SLvalue, value, "SLvalue", null);
                    CheckSLTPValue();
                    return;
                }
                SetProperty(ref _SLvalue, value, "SLvalue", null);
                CheckSLTPValue();
            }
        }
        /// <summary>
        /// The step is MinAmountPerDeal, and a result outside [Min, Max] snaps to Max. Example: Min
        /// 1000 and Max 5000 turn 4500 into 5500, which snaps to 5000. Text that does not parse
        /// leaves Amount unchanged.
        /// </summary>
        void IncreaseAmount()
        {
            // TryParse uses the current culture's default number style. Text that fails leaves
            // both Amount and the field's meaning unchanged.
            if (decimal.TryParse(Amount, out amount))
            {
                amount += Order.OrderSymbol.MinAmountPerDeal;
                if (amount >= Order.OrderSymbol.MinAmountPerDeal && amount <= Order.OrderSymbol.MaxAmountPerDeal)
                {
                    // VFXUtils.SetAmmount turns the stepped decimal into the text that Amount
                    // stores. Amount's setter notifies even when the text is unchanged.
                    Amount = VFXUtils.SetAmmount(amount, Order.OrderSymbol);
                }
                else
                {
                    Amount = VFXUtils.SetAmmount(Order.OrderSymbol.MaxAmountPerDeal, Order.OrderSymbol);
                }

            }
        }
        /// <summary>
        /// A result outside the range snaps to Min. Example: 1500 becomes 500, which snaps to 1000.
        /// </summary>
        void DecreaseAmount()
        {
            if (decimal.TryParse(Amount, out amount))
            {
                // The step subtracts MinAmountPerDeal, the same step IncreaseAmount adds.
                amount -= Order.OrderSymbol.MinAmountPerDeal;
                if (amount >= Order.OrderSymbol.MinAmountPerDeal && amount <= Order.OrderSymbol.MaxAmountPerDeal)
                {
                    Amount = VFXUtils.SetAmmount(amount, Order.OrderSymbol);
                }
                else
                {
                    // Example: with Min 1000, stepping down from 1000 gives 0, which is out of
                    // range, so Amount is set to the minimum again.
                    Amount = VFXUtils.SetAmmount(Order.OrderSymbol.MinAmountPerDeal, Order.OrderSymbol);
                }

            }
        }

        /// <summary>
        /// With SL empty, the seed lands one pip beyond the stop-offset bound and is snapped
        /// outward to a tick, so it lies strictly past the bound CheckSLTPValue uses.
        /// </summary>
        public void IncreaseSL()
        {
            // This also serves as the TryParse target in the else branch, where only success or
            // failure matters. The value used there is parsed again with NumberStyles.Float.
            decimal atPrice;

            // Text emptiness, not SLvalue, decides between seeding and stepping. An SLvalue held
            // without any text is replaced by a fresh seed.
            if (string.IsNullOrEmpty(SL))
            {
                // An empty SL needs an entry to measure from. This assignment runs the AtPrice
                // setter, which rebuilds the hints and validates.
                if (AtPrice == null)
                {
                    AtPrice = Order.OpenPrice;
                }
                atPrice = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                {
                    // Each of these assignments goes through the SLvalue setter, which runs
                    // CheckSLTPValue. If SLFocused was set and SLvalue was null, the setter swaps
                    // this first value for its own seed, which is the same number.
                    SLvalue = (atPrice - Order.OrderSymbol.StopOffsetValue);
                    SLvalue -= Order.OrderSymbol.PipValue;
                    // Buy sides round down. Example: AtPrice 1.2000, stop offset 0.0010, PipValue
                    // 0.0001 and TickPip 5 give 1.1989; the remainder 0.0004 is removed, leaving
                    // 1.1985.
                    var remainder = decimal.Remainder((decimal)SLvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        SLvalue -= remainder;
                    }

                }
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                {
                    SLvalue = (atPrice + Order.OrderSymbol.StopOffsetValue);
                    SLvalue += Order.OrderSymbol.PipValue;
                    // Sell sides round up. Example: 1.2000 + 0.0010 + 0.0001 = 1.2011; the
                    // remainder is 0.0001, so 0.0004 is added, giving 1.2015.
                    var remainder = decimal.Remainder((decimal)SLvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        SLvalue += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder  ;
                    }
                }
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                {
                    // BUYSTOP uses the same loss-side arithmetic as BUYLIMIT. Example: AtPrice
                    // 1.2075, stop offset 0.0020 and PipValue 0.0001 give 1.2055, then 1.2054,
                    // which rounds down to 1.2050.
                    SLvalue = (atPrice - Order.OrderSymbol.StopOffsetValue);
                    SLvalue -= Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)SLvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        SLvalue -= remainder;
                    }

                }
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                {
                    // SELLSTOP mirrors SELLLIMIT. Example: AtPrice 1.1975 with stop offset 0.0020
                    // gives 1.1995, then 1.1996, which rounds up to 1.2000.
                    SLvalue = (atPrice + Order.OrderSymbol.StopOffsetValue);
                    SLvalue += Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)SLvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        SLvalue += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                    }
                }

            }
            else
            {
                // Text that does not parse is replaced by the bound value itself, without the
                // extra pip or the tick snapping.
                if (!decimal.TryParse(SL, out atPrice))
                {
                    if (AtPrice == null)
                    {
                        AtPrice = Order.OpenPrice;
                    }
                    decimal slVal = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                    if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                    {
                        SLvalue = (slVal - Order.OrderSymbol.StopOffsetValue);

                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                    {
                        SLvalue = (slVal + Order.OrderSymbol.StopOffsetValue);
                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                    {
                        SLvalue = (slVal - Order.OrderSymbol.StopOffsetValue);

                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                    {
                        SLvalue = (slVal + Order.OrderSymbol.StopOffsetValue);
                    }
                }
                else
                {
                    // A parsed value moves by TickPip * 10^PipLocation. Example: TickPip 5 and
                    // PipLocation -4 give a step of 0.0005.
                    SLvalue = (decimal.Parse(SL, System.Globalization.NumberStyles.Float) + ((decimal)Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation)));
                }

            }
            // The text is written back so the field shows the new value; an unset SLvalue gives an
            // empty string.
            SL = SLvalue.ToString();


        }
        /// <summary>
        /// Moves the SL down. When the text is empty or unreadable it seeds the stop-offset bound;
        /// otherwise it subtracts TickPip times ten to the PipLocation. A seed lying on the bound
        /// fails CheckSLTPValue's strict test and is flagged until it is stepped further.
        /// </summary>
        void DecreaseSL()
        {
            decimal atPrice;
            if (string.IsNullOrEmpty(SL))
            {
                if (AtPrice == null)
                {
                    AtPrice = Order.OpenPrice;
                }
                atPrice = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                // With SL empty, decrease seeds exactly at the bound, without the pip and tick
                // adjustment that IncreaseSL applies.
                if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                    SLvalue = (atPrice - Order.OrderSymbol.StopOffsetValue);
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                    SLvalue = (atPrice + Order.OrderSymbol.StopOffsetValue);
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                    SLvalue = (atPrice - Order.OrderSymbol.StopOffsetValue);
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                    SLvalue = (atPrice + Order.OrderSymbol.StopOffsetValue);
            }
            else
            {
                if (!decimal.TryParse(SL, out atPrice))
                {
                    if (AtPrice == null)
                    {
                        AtPrice = Order.OpenPrice;
                    }
                    decimal slVal = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                    if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                    {
                        SLvalue = (slVal - Order.OrderSymbol.StopOffsetValue);

                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                    {
                        SLvalue = (slVal + Order.OrderSymbol.StopOffsetValue);
                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                    {
                        SLvalue = (slVal - Order.OrderSymbol.StopOffsetValue);

                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                    {
                        SLvalue = (slVal + Order.OrderSymbol.StopOffsetValue);
                    }
                }
                else
                {
                    // A parsed value moves down by the same TickPip * 10^PipLocation step.
                    SLvalue = (decimal.Parse(SL, System.Globalization.NumberStyles.Float) - ((decimal)Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation)));
                }

            }
            // The text only follows a positive result; SLvalue itself keeps whatever was assigned
            // above.
            if (SLvalue > 0) 
                SL = SLvalue.ToString();
        }

        /// <summary>
        /// This mirrors IncreaseSL on the profit side using the limit offset: buy sides round up
        /// and sell sides round down.
        /// </summary>
        public void IncreaseTP()
        {
            decimal atPrice;

            // Text emptiness, not TPvalue, decides between seeding and stepping. A TPvalue held
            // without any text is replaced by a fresh seed.
            if (string.IsNullOrEmpty(TP))
            {
                if (AtPrice == null)
                {
                    // The AtPrice fill runs before the seed so the TP is measured from an entry.
                    // The TPvalue setter on its own would use zero.
                    AtPrice = Order.OpenPrice;
                }
                atPrice = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                {
                    TPvalue = (atPrice + Order.OrderSymbol.LimitOffsetValue);
                    TPvalue += Order.OrderSymbol.PipValue;
                    // Example: BUYLIMIT at 1.2000 with limit offset 0.0010, PipValue 0.0001 and
                    // TickPip 5 gives 1.2011, which rounds up to 1.2015.
                    var remainder = decimal.Remainder((decimal)TPvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        TPvalue += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                    }

                }
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                {
                    // Example: SELLLIMIT at 1.2000 with limit offset 0.0010 gives 1.1990, then
                    // 1.1989, and removing the remainder 0.0004 leaves 1.1985.
                    TPvalue = (atPrice - Order.OrderSymbol.LimitOffsetValue);
                    TPvalue -= Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)TPvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        TPvalue -=  remainder;
                    }
                }
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                {
                    // Example: BUYSTOP at 1.2075 with limit offset 0.0015 gives 1.2090, then
                    // 1.2091, which rounds up to 1.2095.
                    TPvalue = (atPrice + Order.OrderSymbol.LimitOffsetValue);
                    TPvalue += Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)TPvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        TPvalue += (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip) - remainder;
                    }

                }
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                {
                    // Example: SELLSTOP at 1.1975 with limit offset 0.0015 gives 1.1960, then
                    // 1.1959, and removing the remainder 0.0004 gives 1.1955.
                    TPvalue = (atPrice - Order.OrderSymbol.LimitOffsetValue);
                    TPvalue -= Order.OrderSymbol.PipValue;
                    var remainder = decimal.Remainder((decimal)TPvalue, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip));
                    if (remainder != 0)
                    {
                        TPvalue -= remainder;
                    }
                }

            }
            else
            {
                // Unreadable text is replaced by the bound itself, without the extra pip or
                // snapping. The result therefore fails the strict TP check until it is stepped
                // again.
                if (!decimal.TryParse(TP, out atPrice))
                {
                    if (AtPrice == null)
                    {
                        AtPrice = Order.OpenPrice;
                    }
                    decimal slVal = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                    if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                    {
                        TPvalue = (slVal + Order.OrderSymbol.LimitOffsetValue);
                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                    {
                        TPvalue = (slVal - Order.OrderSymbol.LimitOffsetValue);
                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                    {
                        TPvalue = (slVal + Order.OrderSymbol.LimitOffsetValue);
                    }
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                    {
                        TPvalue = (slVal - Order.OrderSymbol.LimitOffsetValue);
                    }
                }
                else
                {
                    // Example: TP text 1.2015 with TickPip 5 and PipLocation -4 becomes 1.2020.
                    // The sum is written back as text even if it is not a multiple of PipValue
                    // times TickPip.
                    TPvalue = (decimal.Parse(TP, System.Globalization.NumberStyles.Float) + ((decimal)Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation)));
                }

            }

            TP = TPvalue.ToString();
        }
        /// <summary>
        /// Moves the TP down one step. When the text is empty or unreadable it seeds the
        /// limit-offset bound, which fails CheckSLTPValue's strict comparison on every side until
        /// it is moved.
        /// </summary>
        void DecreaseTP()
        {
            decimal atPrice;
            if (string.IsNullOrEmpty(TP))
            {
                if (AtPrice == null)
                {
                    AtPrice = Order.OpenPrice;
                }
                atPrice = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                    TPvalue = (atPrice + Order.OrderSymbol.LimitOffsetValue);
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                    TPvalue = (atPrice - Order.OrderSymbol.LimitOffsetValue);
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                    TPvalue = (atPrice + Order.OrderSymbol.LimitOffsetValue);
                else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                    TPvalue = (atPrice - Order.OrderSymbol.LimitOffsetValue);
            }
            else
            {
                if (!decimal.TryParse(TP, out atPrice))
                {
                    if (AtPrice == null)
                    {
                        AtPrice = Order.OpenPrice;
                    }
                    decimal slVal = AtPrice == null ? default(decimal) : ((decimal)AtPrice);
                    if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYLIMIT"))
                        TPvalue = (slVal + Order.OrderSymbol.LimitOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLLIMIT"))
                        TPvalue = (slVal - Order.OrderSymbol.LimitOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("BUYSTOP"))
                        TPvalue = (slVal + Order.OrderSymbol.LimitOffsetValue);
                    else if (Order.BuySellDesc == LocalizationResourceManager.Current.GetValue("SELLSTOP"))
                        TPvalue = (slVal - Order.OrderSymbol.LimitOffsetValue);
                }
                else
                {
                    // Example: 1.2020 becomes 1.2015 with TickPip 5 and PipLocation -4.
                    TPvalue = (decimal.Parse(TP, System.Globalization.NumberStyles.Float) - ((decimal)Order.OrderSymbol.TickPip * (decimal)Math.Pow(10, Order.OrderSymbol.PipLocation)));
                }

            }
            // The text only follows a positive result; TPvalue itself keeps whatever was assigned
            // above.
            if (TPvalue > 0) TP = TPvalue.ToString();
        }

        public ICommand ModifyOrderComand => new Command(ModifyOrderAsync);
        /// <summary>
        /// Submit flow: refresh the inline errors, require a parseable amount within the per-deal
        /// limits, then let checkPrices decide. On success the order's symbol, id and side are sent
        /// with the amount, price, SL, TP, tick times and comment. The page is then popped without
        /// reading a reply. isEnabled is not consulted here.
        /// </summary>
        void ModifyOrderAsync()
        {
            // These two calls refresh the inline errors. Whether the order is sent depends only on
            // the amount range and checkPrices.
            CheckAtPriceValue();
            CheckSLTPValue();
            // This parses into a local that hides the amount field. Unparseable text takes the
            // same refusal path as an out-of-range amount.
            if (decimal.TryParse(Amount, out var amount))
            {
                // The amount must lie within the symbol's per-deal limits, inclusive at both ends.
                if (amount < Order.OrderSymbol.MinAmountPerDeal || amount > Order.OrderSymbol.MaxAmountPerDeal)
                {
                    // Each refusal is shown as a toast and written to the journal with the user's
                    // name and account id.
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true,false);
                    App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return;
                }
            }
            else
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true,false);
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            // checkPrices overwrites the TP and SL text from the numeric values before testing
            // them.
            if (checkPrices())
            {
                // An unset SLvalue or TPvalue formats to an empty string. No result from
                // UpdateLimitOrder is read before the page is popped.
                VertexAppManager.Instance.ClientService
                .UpdateLimitOrder(Order.Symbol, Order.Id,
                                          Order.BuySell, string.Format("{0}", Amount), string.Format("{0}",
                                          AtPrice), string.Format("{0}", SLvalue), string.Format("{0}",
                                          TPvalue), VertexAppManager.Instance.DataBuffer.LastTickTime,
                                          Order.OrderSymbol.LastQuoteTime, "", Comment);

                // The page is popped through VertexAppManager's navigation, not through
                // Application.Current.MainPage as BackCommand does.
                VertexAppManager.Instance.Navigation.PopAsync();

            }
            else
            {
                // The loading dialog is hidden here only when checkPrices refuses.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// TP and SL are rewritten from the numeric values first, so the text tests below check
        /// exactly what ModifyOrderAsync sends. A null value becomes an empty string and its checks
        /// are skipped.
        /// </summary>
        bool checkPrices()
        {
            TP = TPvalue.ToString();
            SL = SLvalue.ToString();
            // Checks run in a fixed order and stop at the first failure: missing price, price
            // tick, TP tick, SL tick, then the side-specific distances. Only the first problem is
            // reported.
            if (AtPrice == null)
            {
                // This refusal hides the loading dialog itself, and ModifyOrderAsync's else branch
                // hides it again.
                UserDialogs.Instance.HideLoading();
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true,false);
                App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return false;
            }
            else
            if (decimal.Remainder((decimal)AtPrice, (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip))
                          != 0)
            {
                // Example: with PipValue 0.0001 and TickPip 5 the toast is the localized
                // PriceMustMulOf text followed by 0.0005.
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("PriceMustMulOf") +
                    $" {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)}",true,false);
                App.SaveInJournal($"price must be multiplication of {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return false;

            }
            else if (!string.IsNullOrEmpty(TP) && decimal.Remainder(decimal.Parse(TP, System.Globalization.NumberStyles.Float), (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip))
                          != 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("TPMustMulOf") +
                    $" {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)}",true, false);
                App.SaveInJournal($"TP must be multiplication of {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return false;
            }
            else if (!string.IsNullOrEmpty(SL) && decimal.Remainder(decimal.Parse(SL, System.Globalization.NumberStyles.Float), (Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip))
                          != 0)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SLMustMulOf") +
                    $" {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)}",true, false);
                App.SaveInJournal($"SL must be multiplication of {(Order.OrderSymbol.PipValue * Order.OrderSymbol.TickPip)} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                return false;

            }
            else if (Order.BuySell == 1)
            {
                // These are the same bounds CheckAtPriceValue and CheckSLTPValue use. Keep both
                // sets in step, or the inline error and the send decision will disagree.
                if (AtPrice >= (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue))
                {
                    // Example: Ask 1.2050 with limit offset 0.0010 rejects 1.2040 and accepts
                    // 1.2035, as the inline check does.
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"),true, false);
                    App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                    return false;
                }
                // With no TP and no SL, only the entry price has to pass.
                if (string.IsNullOrEmpty(SL) && string.IsNullOrEmpty(TP))
                {
                    return true;
                }
                // TP cannot be null after the ToString above, so comparing with the empty string
                // is enough to detect that there is no TP.
                if (TP != "")
                {
                    // Parsing in the current culture reads back the text that decimal.ToString
                    // wrote above in the same culture.
                    var tp = decimal.Parse(TP, System.Globalization.NumberStyles.Float);
                    if (tp <= (AtPrice + Order.OrderSymbol.LimitOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        return false;
                    }
                }
                if (SL != "")
                {
                    var sl = decimal.Parse(SL, System.Globalization.NumberStyles.Float);
                    if (sl >= (AtPrice - Order.OrderSymbol.StopOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                        return false;
                    }

                }

                return true;
            }
            else if (Order.BuySell == -1)
            {
                // Example: Bid 1.2000 with limit offset 0.0015 rejects 1.2015 and accepts 1.2020.
                if (AtPrice <= (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                    App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                    return false;
                }
                if (string.IsNullOrEmpty(SL) && string.IsNullOrEmpty(TP))
                {
                    return true;
                }
                if (TP != "")
                {
                    var tp = decimal.Parse(TP, System.Globalization.NumberStyles.Float);
                    if (tp >= (AtPrice - Order.OrderSymbol.LimitOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        return false;
                    }
                }
                if (SL != "")
                {
                    var sl = decimal.Parse(SL, System.Globalization.NumberStyles.Float);
                    if (sl <= (AtPrice + Order.OrderSymbol.StopOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        return false;
                    }
                }

                return true;
            }
            else if (Order.BuySell == 2)
            {
                if (AtPrice <= (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue))
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                    App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                    return false;
                }
                if (string.IsNullOrEmpty(SL) && string.IsNullOrEmpty(TP))
                {
                    return true;
                }
                if (TP != "")
                {
                    // This branch and the last one parse with the default number style rather than
                    // Float. Both accept the plain text that decimal.ToString produces.
                    var tp = decimal.Parse(TP);
                    if (tp <= (AtPrice + Order.OrderSymbol.LimitOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        return false;
                    }
                }
                if (SL != "")
                {
                    var sl = decimal.Parse(SL);
                    if (sl >= (AtPrice - Order.OrderSymbol.StopOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        return false;
                    }

                }

                return true;
            }
            else
            {
                // On this side a failing entry price returns false without a toast or journal
                // line. ModifyOrderAsync then only hides the loading dialog.
                if (AtPrice >= (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(SL) && string.IsNullOrEmpty(TP))
                {
                    return true;
                }
                if (TP != "")
                {
                    var tp = decimal.Parse(TP);
                    // Example: AtPrice 1.1975 with limit offset 0.0015 rejects TP 1.1960 and
                    // accepts 1.1955.
                    if (tp >= (AtPrice - Order.OrderSymbol.LimitOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        return false;
                    }
                }
                if (SL != "")
                {
                    var sl = decimal.Parse(SL);
                    if (sl <= (AtPrice + Order.OrderSymbol.StopOffsetValue))
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidPrice"), true, false);
                        App.SaveInJournal($"Invalid Prices for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

                        return false;
                    }

                }

                return true;
            }
        }
        /// <summary>
        /// Formatted quote texts shown beside the fields. They stay empty until FillData copies
        /// them from the symbol.
        /// </summary>
        string _AskPrice = "";
        string _BidPrice = "";
        /// <summary>
        /// The default entry-field colour follows the system theme at construction time.
        /// </summary>
        Color _AtPriceColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
        /// <summary>
        /// Label colours start grey, the neutral state the error setters return to.
        /// </summary>
        Color _AtPriceLabelColor = Color.Gray;
        Color _SLLabelColor = Color.Gray;
        Color _TPLabelColor = Color.Gray;
        string _Unit;
        string _Comment;
        decimal _Amount;
        decimal _MinAmount;
        decimal _MaxAmount;
        decimal _Increment;
        /// <summary>
        /// Quote colours, copied from the symbol in FillData and on each Ask or Bid change.
        /// </summary>
        Color _AskColor;
        Color _BidColor;

        /// <summary>
        /// Leaves Order null, so FillData has to attach an order before the commands or the price
        /// setters are used.
        /// </summary>
        public ModifyOrderViewModel()
        {
        }
        /// <summary>
        /// The order argument is not stored by this constructor; FillData is what attaches an
        /// order.
        /// </summary>
        public ModifyOrderViewModel(PendingOrder order)
        {
           
        }
        /// <summary>
        /// This must run before any setter that reads Order, since the AtPrice, SLvalue and TPvalue
        /// setters dereference Order and its symbol.
        /// </summary>
        public void FillData(PendingOrder order)
        {
            // Detaching from the previous symbol keeps a reused view model from reacting to its
            // quotes or adding a second handler.
            if (Order != null)
            {
                Order.OrderSymbol.PropertyChanged -= OrderSymbol_PropertyChanged;
            }
            Order = order;
            // From here every change on the symbol reaches OrderSymbol_PropertyChanged, until the
            // next FillData detaches the handler.
            order.OrderSymbol.PropertyChanged += OrderSymbol_PropertyChanged;
            // These copy the symbol's limits for binding. The amount steppers and ModifyOrderAsync
            // read the symbol directly. Increment takes the limit offset.
            MAxAmount = Order.OrderSymbol.MaxAmountPerDeal;
            MinAmount = order.OrderSymbol.MinAmountPerDeal;
            Increment = order.OrderSymbol.LimitOffsetValue;
            // Setting AtPrice also rebuilds the SL and TP hints and runs both checks.
            AtPrice = order.OpenPrice;
            AskPrice = Order.OrderSymbol.FormattedAskWithSpread;
            BidPrice = Order.OrderSymbol.FormattedBidWithSpread;
            AskColor = Order.OrderSymbol.AskColor;
            BidColor = Order.OrderSymbol.BidColor;
            // The amount text comes from the order's amount through ToString, not through
            // VFXUtils.SetAmmount.
            Amount = order.Amount.ToString();
            // This second assignment finds an equal value, so SetProperty raises nothing. The
            // setter still rebuilds the hints and reruns both checks.
            AtPrice = order.OpenPrice;
            // The note is sent back as the last argument of UpdateLimitOrder.
            Comment = order.Note;
            // FirstOrDefault gives null when the symbol's unit is not in the buffer; Unit then
            // keeps its previous text.
            UnitItem = VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Where(a => a.Id == Order.OrderSymbol.AmountUnitId).FirstOrDefault();
            if (UnitItem != null)
            {
                Unit = UnitItem.Desc;
            }
           
            // The text holds the localized Min and Max words, the symbol's formatted limits, then
            // Unit. With no matching unit it ends with whatever Unit already held.
            AmountHelperText = LocalizationResourceManager.Current.GetValue("Min") + ":" + Order.OrderSymbol.FormattedMinAmount + ", "
                + LocalizationResourceManager.Current.GetValue("Max") + ":" + Order.OrderSymbol.FormattedMaxAmount + " " + Unit;
            // A stored SL or TP of zero means none, so it becomes null and an empty field.
            SLvalue = order.Sl == decimal.Zero ? null : (decimal?)order.Sl;
            // If TPFocused is false the value is stored as given. Each of these two setters also
            // runs CheckSLTPValue.
            TPvalue = order.Tp == decimal.Zero ? null : (decimal?)order.Tp;
            // A null value formats to an empty string, so the field shows nothing.
            SL = SLvalue.ToString();
            if (SL == "0") SL = "";
            TP = TPvalue.ToString();
            if (TP == "0") TP = "";

            // The switch clears the SL and TP hints that the AtPrice assignments above produced;
            // they return on the next AtPrice change.
            switch (order.BuySell)
            {
                // Example: Ask 1.2050 with limit offset 0.0010 gives the less-than word and
                // 1.2040, the same bound CheckAtPriceValue uses.
                case 1:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (order.OrderSymbol.AskWithSpread - order.OrderSymbol.LimitOffsetValue).ToString();
                    SLCondition = "";
                    TPCondition = "";
                    break;
                case 2:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (order.OrderSymbol.AskWithSpread + order.OrderSymbol.StopOffsetValue).ToString();
                    SLCondition = "";
                    TPCondition = "";
                    break;
                case -1:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (order.OrderSymbol.BidWithSpread +  order.OrderSymbol.LimitOffsetValue).ToString();
                    SLCondition = "";
                    TPCondition = "";
                    break;
                // Only these four sides are listed. Any other BuySell keeps the previous
                // AtPriceCondition and the hints built by the AtPrice setter.
                case -2:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (order.OrderSymbol.BidWithSpread - order.OrderSymbol.StopOffsetValue).ToString();
                    SLCondition = "";
                    TPCondition = "";
                    break;
            }

           
            // Set directly so the label shows the rule at once. HasError callbacks posted by the
            // checks can replace it with the error text afterwards.
            AtPriceHelperLabel =  AtPriceCondition;
            CheckAtPriceValue();
            CheckSLTPValue();
        }

        /// <summary>
        /// Unit record from the data buffer whose Id matches the symbol's AmountUnitId, or null
        /// when none matches.
        /// </summary>
        public Unit UnitItem
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public string Unit
        {
            get { return _Unit; }
            set { SetProperty(ref _Unit, value, "Unit", null); }
        }

        /// <summary>
        /// Every symbol property change, not only Ask or Bid, rebuilds the entry-price rule and
        /// revalidates, because the bounds follow the live quote.
        /// </summary>
        public void OrderSymbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {
                // Only these two quote names refresh the displayed price and colour. Every name,
                // these included, then falls through to the rule rebuild.
                case "AskWithSpread":
                    {
                        AskPrice = Order.OrderSymbol.FormattedAskWithSpread;
                        AskColor = Order.OrderSymbol.AskColor;
                        break;
                    }
                case "BidWithSpread":
                    {
                        BidPrice = Order.OrderSymbol.FormattedBidWithSpread;
                        BidColor = Order.OrderSymbol.BidColor;
                        break;
                    }
            }
            // Each rule text shows the same bound that CheckAtPriceValue compares against for that
            // BuySell value.
            switch (Order.BuySell)
            {
                case 1:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (Order.OrderSymbol.AskWithSpread - Order.OrderSymbol.LimitOffsetValue).ToString();
                    break;
                case 2:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (Order.OrderSymbol.AskWithSpread + Order.OrderSymbol.StopOffsetValue).ToString();
                    break;
                case -1:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + (Order.OrderSymbol.BidWithSpread + Order.OrderSymbol.LimitOffsetValue).ToString();
                    break;
                case -2:
                    AtPriceCondition = LocalizationResourceManager.Current.GetValue("LessThan") + " " + (Order.OrderSymbol.BidWithSpread - Order.OrderSymbol.StopOffsetValue).ToString();
                    break;
            }
            // Both checks run on every symbol change, so an entry that was valid can become
            // invalid as the quote moves.
            CheckAtPriceValue();
            CheckSLTPValue();

        }

       

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment
        {
            get { return _Comment; }
            set { SetProperty(ref _Comment, value, "Comment", null); }
        }

        /// <summary>
        /// Gets or sets the minimum amount.
        /// </summary>
        /// <value>The minimum amount.</value>
        public decimal MinAmount
        {
            get { return _MinAmount; }
            set { SetProperty(ref _MinAmount, value, "MinAmount", null); }
        }

        /// <summary>
        /// Copied from MaxAmountPerDeal in FillData. The notification carries the property's own
        /// name.
        /// </summary>
        public decimal MAxAmount
        {
            get { return _MaxAmount; }
            set { SetProperty(ref _MaxAmount, value, "MAxAmount", null); }
        }
        public decimal Increment
        {
            get { return _Increment; }
            set { SetProperty(ref _Increment, value, "Increment", null); }
        }


        /// <summary>
        /// Holds the symbol's formatted Ask, updated by FillData and on AskWithSpread changes.
        /// </summary>
        public string AskPrice
        {
            get { return _AskPrice; }
            set { SetProperty(ref _AskPrice, value, "AskPrice", null); }
        }
        /// <summary>
        /// Holds the symbol's formatted Bid, updated by FillData and on BidWithSpread changes.
        /// </summary>
        public string BidPrice
        {
            get { return _BidPrice; }
            set { SetProperty(ref _BidPrice, value, "BidPrice", null); }
        }

        public Color AskColor
        {
            get { return _AskColor; }
            set { SetProperty(ref _AskColor, value, "AskColor", null); }
        }

        public Color BidColor
        {
            get { return _BidColor; }
            set { SetProperty(ref _BidColor, value, "BidColor", null); }
        }

        #region old_modview

        string _amount;
        bool _HasError;
        public bool HasError
        {
            get
            {
                return _HasError;
            }
            set
            {
                // The code after SetProperty runs even when the value is unchanged, so re-setting
                // the flag refreshes the colours, the label and isEnabled.
                SetProperty(ref _HasError, value, "HasError", null);
                // With no entry price, the neutral look and the rule text are shown whatever the
                // flag says.
                if (string.IsNullOrEmpty(AtPrice.ToString()))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AtPriceColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        AtPriceHelperLabel = AtPriceCondition;
                        AtPriceLabelColor = Color.Gray;
                    });
                }
                else if (value == true)
                {
                    // ErrorType is read when this callback runs, so it must already hold the new
                    // text. Because the colours are posted again, they change one main-thread turn
                    // after the flag itself.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AtPriceHelperLabel = ErrorType ;
                        AtPriceLabelColor = Color.Red;
                        AtPriceColor = Color.Red;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AtPriceColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
                        AtPriceLabelColor = Color.Gray;
                        AtPriceHelperLabel = AtPriceCondition;
                    });
                }

                // Submit stays enabled only while no error flag and no oversized number is set.
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer;
            }
        }
        string _ErrorType;
        /// <summary>
        /// Entry-price error text. The HasError setter copies it into AtPriceHelperLabel when the
        /// flag is true.
        /// </summary>
        public string ErrorType
        {
            get => _ErrorType;
            set
            {
                SetProperty(ref _ErrorType, value, "ErrorType", null);

            }
        }
        bool _HasAmountError;
        /// <summary>
        /// Setting it recomputes isEnabled from all the error flags and TooLongNumer.
        /// </summary>
        public bool HasAmountError
        {
            get => _HasAmountError;
            set
            {
                SetProperty(ref _HasAmountError, value, "HasAmountError", null);
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !HasAmountError && !TooLongNumer;
            }
        }
        string _AmountError;
        public string AmountError
        {
            get => _AmountError;
            set
            {
                SetProperty(ref _AmountError, value, "AmountError", null);

            }
        }
        string _AmountHelperText;
        /// <summary>
        /// Min and max hint for the amount, built in FillData.
        /// </summary>
        public string AmountHelperText
        {
            get => _AmountHelperText;
            set
            {
                SetProperty(ref _AmountHelperText, value, "AmountHelperText", null);

            }
        }

        bool _TPHasError;
        public bool TPHasError
        {
            get
            {
                return _TPHasError;
            }
            set
            {
                SetProperty(ref _TPHasError, value, "TPHasError", null);
                // An empty TP shows its rule in neutral colours whatever the flag says. The
                // callers in this class set this flag inside BeginInvokeOnMainThread because it
                // changes bound colours.
                if (string.IsNullOrEmpty(TPvalue.ToString()))
                {
                    TPHelper = TPCondition;
                    TPLabelColor = Color.Gray;
                    TPColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
                }
                else if (value == true)
                {
                    // Every TP branch of CheckSLTPValue assigns TPError before this flag, so the
                    // helper shows the current message.
                    TPHelper = TPError;
                    TPLabelColor = Color.Red;
                    TPColor = Color.Red;
                }
                else
                {
                    TPHelper = TPCondition;
                    TPLabelColor = Color.Gray;
                    TPColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
                }

                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !HasAmountError && !TooLongNumer;
            }
        }
        string _TPError;
        public string TPError
        {
            get => _TPError;
            set
            {
                SetProperty(ref _TPError, value, "TPError", null);

            }
        }

        bool _SLHasError;
        public bool SLHasError
        {
            get
            {
                return _SLHasError;
            }
            set
            {
                SetProperty(ref _SLHasError, value, "SLHasError", null);
                // An empty SL shows its rule in neutral colours whatever the flag says.
                if (string.IsNullOrEmpty(SLvalue.ToString()))
                {
                    SLHelper = SLCondition;
                    SLLabelColor = Color.Gray;
                    SLColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
                }
                else if (value == true)
                {
                    // SLHelper takes SLError as it stands at the moment the flag is set.
                    SLHelper = SLError;
                    SLLabelColor = Color.Red;
                    SLColor = Color.Red;
                }
                else
                {

                    SLHelper = SLCondition;
                    SLLabelColor = Color.Gray;
                    SLColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
                }
                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !HasError && !TooLongNumer;
            }
        }
        string _SLError;
        public string SLError
        {
            get => _SLError;
            set
            {
                SetProperty(ref _SLError, value, "SLError", null);

            }
        }
        /// <summary>
        /// Written by FillData and by the HasError callbacks. It shows either AtPriceCondition or
        /// ErrorType.
        /// </summary>
        string _AtPriceHelperLabel;
        public string AtPriceHelperLabel
        {
            get => _AtPriceHelperLabel;
            set
            {
                SetProperty(ref _AtPriceHelperLabel, value, "AtPriceHelperLabel", null);

            }
        }
        /// <summary>
        /// Set only by the SLHasError setter, to SLCondition or SLError.
        /// </summary>
        string _SLHelper;
        public string SLHelper
        {
            get => _SLHelper;
            set
            {
                SetProperty(ref _SLHelper, value, "SLHelper", null);

            }
        }
        /// <summary>
        /// Set only by the TPHasError setter, to TPCondition or TPError.
        /// </summary>
        string _TPHelper;
        public string TPHelper
        {
            get => _TPHelper;
            set
            {
                SetProperty(ref _TPHelper, value, "TPHelper", null);

            }
        }

        /// <summary>
        /// Entry-field colour: red on error, otherwise the theme's on-background colour.
        /// </summary>
        public Color AtPriceColor
        {
            get => _AtPriceColor;
            set
            {
                SetProperty(ref _AtPriceColor, value, "AtPriceColor", null);

            }
        }
        public Color AtPriceLabelColor
        {
            get => _AtPriceLabelColor;
            set
            {
                SetProperty(ref _AtPriceLabelColor, value, "AtPriceLabelColor", null);

            }
        }
        public Color SLLabelColor
        {
            get => _SLLabelColor;
            set
            {
                SetProperty(ref _SLLabelColor, value, "SLLabelColor", null);

            }
        }
        public Color TPLabelColor
        {
            get => _TPLabelColor;
            set
            {
                SetProperty(ref _TPLabelColor, value, "TPLabelColor", null);

            }
        }

        /// <summary>
        /// Like the entry colour, these read the theme and the application resources when the view
        /// model is created, so Application.Current and its resources must exist by then.
        /// </summary>
        Color _SLColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
        public Color SLColor
        {
            get => _SLColor;
            set
            {
                SetProperty(ref _SLColor, value, "SLColor", null);

            }
        }

        Color _TPColor = AppInfo.RequestedTheme == AppTheme.Dark
                ? (Color)Application.Current.Resources["DarkOnBackgroundColor"] :
                (Color)Application.Current.Resources["LightOnBackgroundColor"];
        public Color TPColor
        {
            get => _TPColor;
            set
            {
                SetProperty(ref _TPColor, value, "TPColor", null);

            }
        }

        /// <summary>
        /// The SLvalue and TPvalue setters read and clear these flags so that an empty field is
        /// seeded only once.
        /// </summary>
        public bool SLFocused { get; set; } = false;
        public bool ATPriceFocused { get; set; } = false;
        public bool TPFocused { get; set; } = false;

        /// <summary>
        /// As an auto-property it raises no PropertyChanged. Its effect reaches the page only
        /// through isEnabled.
        /// </summary>
        public bool TooLongNumer { get; private set; } = false;
        #endregion
        #region INotifyPropertyChanged implementation
        /// <summary>
        /// This returns false and raises nothing for an equal value. The setters in this class
        /// still run their follow-up code after it.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Decimal equality ignores scale: 1.2 and 1.20 compare equal. Changing only the scale
            // therefore raises nothing and keeps the old stored form.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // Every call in this class passes null here, so only the PropertyChanged notification
            // follows the store.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName); // it is for notify the page what is the name of the property has changed
            return true;
        }
        /// <summary>
        /// Occurs when a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The delegate is copied to a local so an unsubscribe between the null test and the call
        /// cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            NotifyCollectionChangedEventHandler collectionChanged = CollectionChanged;
            if (collectionChanged == null)
                return;

            collectionChanged(this, changeAction);
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The same local-copy pattern as OnCollectionChanged guards the null test.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
