/*
 * Drives the screen that attaches take-profit and stop-loss levels and an amount to an open
 * position. FillData, run by the constructor, binds the position and subscribes to its symbol's
 * PropertyChanged. It caps the amount at what existing manage orders leave of the position, and
 * builds the TP/SL boundary texts from the current bid or ask. Symbol price updates reach
 * Value_PropertyChanged, which refreshes the shown quotes and boundaries and re-runs both level
 * checks. Edits and the increase buttons go through the TPvalue and SLvalue setters, whose error
 * flags toggle isEnabled. ModifyManage repeats the checks, submits through the client service and
 * leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using OperationResult;


using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GarmeNix.Responses;

namespace GarmeNix.ViewModels
{
    /// <summary>
    /// Almost every member dereferences Position.PosSymbol. Position must therefore be set before
    /// any setter, check or increase method runs; the constructor does this through FillData.
    /// </summary>
    public class ManageOrderViewModel : INotifyPropertyChanged, INotifyCollectionChanged
    {
        private string _Comment;
        private string _AskPrice;
        private string _BidPrice;
        private Xamarin.Forms.Color _AskColor;
        private Xamarin.Forms.Color _BidColor;
        /// <summary>
        /// Numeric TP and SL levels, where null means no level. ModifyManage copies them into the
        /// TP and SL strings before validating.
        /// </summary>
        private decimal? _TPvalue;
        private decimal? _SLvalue;
        private string _TP;
        private string _SL;
        private string amount;
        private string amountUnit;
        /// <summary>
        /// Public backing fields for MaxAmount and MinAmount. Writing them directly skips the
        /// PropertyChanged notification that the properties raise.
        /// </summary>
        public decimal maxamount;
        public decimal minamount;
        private string _SLCondition;
        private string _TPCondition;
        private bool _isEnabled;
        private bool _HasError;
        private string _ErrorType;
        private bool _HasAmountError;
        private string _AmountError;
        private string _AmountHelperText;
        private bool _TPHasError;
        private string _TPError;
        private bool _SLHasError;
        private string _SLError;
        /// <summary>
        /// Backing store for Position. The Position setter moves the symbol subscription whenever
        /// this changes.
        /// </summary>
        private OpenPosition pos;
        private ObservableCollection<PendingOrder> orders;
        private string _SLCond;
        private string _TPCond;

        /// <summary>
        /// Assigned once in the constructor; it awaits ModifyManage.
        /// </summary>
        public ICommand ModifyManageComand { get; }
        /// <summary>
        /// This is expression-bodied, so each read builds a new Command. Like ModifyManage,
        /// executing it pops the current page.
        /// </summary>
        public ICommand BackCommand => new Xamarin.Forms.Command(ExecuteBackButton);
        void ExecuteBackButton(object obj)
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }
        /// <summary>
        /// Validates the amount and both levels again, then submits. An amount failure or both
        /// levels being empty shows a toast and writes a journal entry. Tick-grid and bound
        /// failures return silently, leaving the inline errors already set by CheckTPValue and
        /// CheckSLValue as the only feedback.
        /// </summary>
        async Task ModifyManage()
        {
            // ToString on a null decimal? gives an empty string. An unset level therefore becomes
            // an empty TP or SL and is treated as absent below.
            TP = TPvalue.ToString();
            SL = SLvalue.ToString();
            // The amount must lie between the symbol's per-deal minimum and MaxAmount, the
            // remaining unmanaged amount. AllowDecimalPoint alone rejects signs and group
            // separators, so text containing them makes decimal.Parse throw here.
            if (decimal.Parse(Amount, System.Globalization.NumberStyles.AllowDecimalPoint) < Position.PosSymbol.MinAmountPerDeal || decimal.Parse(Amount, System.Globalization.NumberStyles.AllowDecimalPoint) > MaxAmount)
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;

            }
            // At least one level is required. When only one is set, the other is sent as an empty
            // string.
            if (string.IsNullOrEmpty(TP) & string.IsNullOrEmpty(SL))
            {
                App.ToastMSG(LocalizationResourceManager.Current.GetValue("SLTPEmpty"), true, false);
                App.SaveInJournal($"SL & TP cannot be empty for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }

            if (string.IsNullOrEmpty(TP))
            {
                TP = "";
            }

            else
            {
                // TP must be a whole multiple of the tick step PipValue * TickPip. For example,
                // PipValue 0.0001 and TickPip 5 give a step of 0.0005: 1.2345 passes, while 1.2347
                // leaves 0.0002 and is rejected.
                if (decimal.Remainder(decimal.Parse(TP, System.Globalization.NumberStyles.AllowDecimalPoint), Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) != decimal.Zero)
                {
                    return;
                }
                // For a sell (BuySell -1), TP must be strictly below ask minus the limit offset.
                // For a buy (BuySell 1), it must be strictly above bid plus the limit offset.
                if (Position.BuySell == -1 && (decimal.Parse(TP, System.Globalization.NumberStyles.AllowDecimalPoint) >= (Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue)))
                {
                    return;
                }
                if (Position.BuySell == 1 && (decimal.Parse(TP, System.Globalization.NumberStyles.AllowDecimalPoint) <= (Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue)))
                {
                    return;
                }
                
            }

            if (string.IsNullOrEmpty(SL))
            {
                SL = "";
            }
            else
            {
                // Same tick-grid rule as for TP.
                if (decimal.Remainder(decimal.Parse(SL, System.Globalization.NumberStyles.AllowDecimalPoint), Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) != decimal.Zero)
                {
                    return;
                }
                // The SL bounds mirror TP. A sell needs SL strictly above ask plus the stop
                // offset, and a buy needs it strictly below bid minus the stop offset.
                if (Position.BuySell == -1 && decimal.Parse(SL, System.Globalization.NumberStyles.AllowDecimalPoint) <= (Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue))
                {
                    return;
                }
                if (Position.BuySell == 1 && decimal.Parse(SL, System.Globalization.NumberStyles.AllowDecimalPoint) >= (Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue))
                {
                    return;
                }

            }
            // Sends the position id, the symbol id, the amount text, both level texts and the
            // symbol's last quote time. The page is then popped without waiting on any result from
            // this call.
            VertexAppManager.Instance.ClientService.NewManageSLTP(Position.Id.ToString(), Position.PosSymbol.Id.ToString(), Amount, TP, SL, Position.PosSymbol.LastQuoteTime);
            VertexAppManager.Instance.Navigation.PopAsync();
        } 
        public string Comment
        {
            get
            {
                return _Comment;
            }
            set
            {
                SetProperty(ref _Comment, value);
            }
        }
        /// <summary>
        /// Steps the amount up by one MinAmountPerDeal. A sum outside the allowed range is replaced
        /// by MaxAmount. For example, 0.95 with a step of 0.1 and a maximum of 1 becomes 1, not
        /// 1.05. Text that does not parse leaves Amount unchanged.
        /// </summary>
        public void IncreaseAmount()
        {
            if (decimal.TryParse(Amount, out decimal amount))
            {
                amount = amount + Position.PosSymbol.MinAmountPerDeal;
                if (amount >= Position.PosSymbol.MinAmountPerDeal && amount <= MaxAmount)
                {
                    // SetAmmount formats the number for the symbol. The Amount setter then re-runs
                    // its validation on the result.
                    Amount = VFXUtils.SetAmmount(amount, Position.PosSymbol);

                }
                else
                    Amount = VFXUtils.SetAmmount(MaxAmount, Position.PosSymbol);
            }

        } public string AskPrice
        {
            get
            {
                return _AskPrice;
            }
            set
            {
                SetProperty(ref _AskPrice, value);
            }
        }
        public string BidPrice
        {
            get
            {
                return _BidPrice;
            }
            set
            {
                SetProperty(ref _BidPrice, value);
            }
        }

        public Xamarin.Forms.Color AskColor
        {
            get
            {
                return _AskColor;
            }
            set
            {
                SetProperty(ref _AskColor, value);
            }
        }

        public Xamarin.Forms.Color BidColor
        {
            get
            {
                return _BidColor;
            }
            set
            {
                SetProperty(ref _BidColor, value);
            }
        }

        /// <summary>
        /// Every assignment re-runs CheckTPValue, including each intermediate assignment made by
        /// IncreaseTP.
        /// </summary>
        public decimal? TPvalue
        {
            get => _TPvalue;

            set
            {
                // The limit is 99999999 on either level. TooLongNumer only reaches isEnabled the
                // next time one of the error flags or ErrorType is set.
                if ((value > 99999999) || (SLvalue > 99999999))
                    TooLongNumer = true;
                else
                    TooLongNumer = false;

                // If the level is empty while TPFocused is set, the incoming value is discarded
                // and replaced by the side's boundary price: bid plus limit offset for a buy, ask
                // minus limit offset for a sell. TPFocused is then reset, so this seeding happens
                // once each time the flag is raised.
                if (TPvalue == null && TPFocused)
                {
                    TPFocused = false;

                    if (Position.BuySell == 1)
                        value = Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue;
                    else
                        value = Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue;

                    SetProperty(ref _TPvalue, value);
                  
                    CheckTPValue(value.ToString());
                }
                else
                {
                    SetProperty(ref _TPvalue, value);
                    CheckTPValue(value.ToString());
                }
            }
        }
        /// <summary>
        /// Sets TPHasError and TPError for the given text. A tick-grid failure is flagged
        /// immediately. Bound failures are posted to the main thread. A pass clears TPHasError
        /// immediately. A null TPvalue arrives here as an empty string and clears the error.
        /// </summary>
        private void CheckTPValue(string TP)
        {
            if (string.IsNullOrEmpty(TP))
            {
                TP = "";
                TPHasError = false;
            }
            else
            {
                // This message quotes the step itself, for example 0.0005, and is set on the
                // calling thread.
                if (decimal.Remainder(decimal.Parse(TP, System.Globalization.NumberStyles.AllowDecimalPoint), Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) != decimal.Zero)
                {
                    TPError = $"{LocalizationResourceManager.Current.GetValue("TPMustMulOf")} {Position.PosSymbol.PipValue * Position.PosSymbol.TickPip}";
                    TPHasError = true;
                    return;
                }
                // Only BuySell values -1 and 1 are checked. Any other value leaves TPHasError as
                // it was after the grid check.
                if (Position.BuySell == -1)
                {
                    if (decimal.Parse(TP, System.Globalization.NumberStyles.AllowDecimalPoint) >= (Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // TPCond holds the current boundary text, built in FillData and
                            // refreshed on price updates, so the message names the limit being
                            // enforced.
                            TPError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + TPCond + ")";
                            TPHasError = true; 
                        });

                        return;
                    }
                    TPHasError = false;
                }
                if (Position.BuySell == 1)
                {
                    if (decimal.Parse(TP, System.Globalization.NumberStyles.AllowDecimalPoint) <= (Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            TPError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + TPCond + ")";

                            TPHasError = true;
                        });
                        return;
                    }
                    TPHasError = false;
                }
            }
        }


        /// <summary>
        /// Mirrors TPvalue, but clears SLHasError first. Each assignment therefore starts with no
        /// SL error until CheckSLValue decides.
        /// </summary>
        public decimal? SLvalue
        {
            get => _SLvalue;

            set
            {
                if (TPvalue > 99999999 || value > 99999999)
                    TooLongNumer = true;
                else
                    TooLongNumer = false;

                SLHasError = false;

                // Focusing an empty SL seeds the boundary price instead of the incoming value: bid
                // minus stop offset for a buy, ask plus stop offset for a sell.
                if (SLvalue == null && SLFocused)
                {
                    SLFocused = false;

                    if (Position.BuySell == 1)
                        value = Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue;
                    else
                        value = Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue;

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
        /// Mirrors CheckTPValue for SL, using the stop offsets. For a buy, both the failure and the
        /// clearing of SLHasError are posted to the main thread. For a sell, a pass clears the flag
        /// immediately.
        /// </summary>
        private void CheckSLValue(string SL)
        {
            if (!string.IsNullOrEmpty(SL))
            {
                if (decimal.Remainder(decimal.Parse(SL, System.Globalization.NumberStyles.AllowDecimalPoint), Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) != decimal.Zero)
                {
                    SLError = $"{LocalizationResourceManager.Current.GetValue("SLMustMulOf")} {Position.PosSymbol.PipValue * Position.PosSymbol.TickPip}";
                    SLHasError = true;
                    return;
                }
                if (Position.BuySell == -1)
                {
                    if (decimal.Parse(SL, System.Globalization.NumberStyles.AllowDecimalPoint) <= (Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + SLCond + ")";

                            SLHasError = true;
                        });
                    
                        return;
                    }
                    SLHasError = false;
                }
                if (Position.BuySell == 1)
                {
                    if (decimal.Parse(SL, System.Globalization.NumberStyles.AllowDecimalPoint) >= (Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue))
                    {
                        // For a buy, the message is set immediately and then set again on the main
                        // thread together with the flag.
                        SLError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + SLCond + ")";
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SLError = LocalizationResourceManager.Current.GetValue("InvalidPrice") + " (" + LocalizationResourceManager.Current.GetValue("MustBe") + " " + SLCond + ")";

                            SLHasError = true;
                        });

                    
                        return;
                    }
                    MainThread.BeginInvokeOnMainThread(() => { SLHasError = false; });
                }
            }
            else
            {
                SLHasError = false;
            }
        }

        /// <summary>
        /// Moves TP by one step. With no TP text, or text that does not parse, it seeds one pip
        /// beyond the side's boundary and snaps onto the tick grid away from the market. With
        /// parsable text it adds TickPip * 10^PipLocation to TPvalue. Every assignment to TPvalue
        /// goes through the setter and CheckTPValue.
        /// </summary>
        public void IncreaseTP()
        {
            // Cleared up front; the setter's check sets it again if the final value fails.
            TPHasError = false;
            decimal remain;

            if (string.IsNullOrEmpty(TP))
            {
                if (Position.BuySell == 1)
                {
                    TPvalue = Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue;

                    // Worked example for a buy: bid plus offset 1.2341 becomes 1.2342 after one
                    // pip of 0.0001. The remainder against a 0.0005 step is 0.0002, so 0.0003 is
                    // added and TP rounds up to 1.2345.
                    TPvalue += Position.PosSymbol.PipValue;

                    remain = decimal.Remainder(TPvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                    if (remain != decimal.Zero)
                        TPvalue += ((Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) - remain);

                }
                else
                {
                    TPvalue = Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue;

                    // For a sell, the seed moves down by one pip and the remainder is subtracted,
                    // rounding down. For example, ask minus offset 1.2339 becomes 1.2338, leaves
                    // 0.0003, and ends at 1.2335.
                    TPvalue -= Position.PosSymbol.PipValue;

                    remain = decimal.Remainder(TPvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                    if (remain != decimal.Zero)
                        TPvalue -= remain;
                }
            }
            else
            {
                if (decimal.TryParse(TP, out decimal parsedTP))
                {
                    // The increment is TickPip scaled by a power of ten computed as a double and
                    // cast to decimal. It is added to TPvalue, not to the parsed text. If TPvalue
                    // is null, the sum stays null and the block below clears both fields.
                    TPvalue = TPvalue + (decimal)Position.PosSymbol.TickPip * (decimal)Math.Pow(10, Position.PosSymbol.PipLocation);
                }
                else
                {
                    if (Position.BuySell == 1)
                    {
                        TPvalue = Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue;

                        TPvalue += Position.PosSymbol.PipValue;

                        remain = decimal.Remainder(TPvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                        if (remain != decimal.Zero)
                            TPvalue += ((Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) - remain);

                    }
                    else
                    {
                        TPvalue = Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue;

                        TPvalue -= Position.PosSymbol.PipValue;

                        remain = decimal.Remainder(TPvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                        if (remain != decimal.Zero)
                            TPvalue -= remain;
                    }
                }

            }
            // A null TPvalue prints as an empty string, so both TP and TPvalue are cleared.
            // Otherwise TP receives the price formatted for the symbol.
            if (string.IsNullOrWhiteSpace(TPvalue.ToString()))
            {
                TP = null;
                TPvalue = null;
            }
            else
                TP = VFXUtils.SetPrice(TPvalue.Value, Position.PosSymbol);

        }

        /// <summary>
        /// Mirrors IncreaseTP for SL. Seeding goes one pip further from the market past the stop
        /// boundary. For a buy that is below bid minus stop offset, rounded down onto the grid. For
        /// a sell it is above ask plus stop offset, rounded up.
        /// </summary>
        public void IncreaseSL()
        {
            SLHasError = false;

            decimal remain;

            if (string.IsNullOrEmpty(SL))
            {
                if (Position.BuySell == 1)
                {
                    SLvalue = Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue;

                    // Worked example for a buy: bid minus offset 1.2344 drops a pip to 1.2343.
                    // That leaves 0.0003 against a 0.0005 step, so the SL ends at 1.2340.
                    SLvalue -= Position.PosSymbol.PipValue;

                    remain = decimal.Remainder(SLvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                    if (remain != decimal.Zero)
                        SLvalue -= remain;


                }
                else
                {
                    SLvalue = Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue;

                    SLvalue += Position.PosSymbol.PipValue;

                    remain = decimal.Remainder(SLvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                    if (remain != decimal.Zero)
                        SLvalue += ((Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) - remain);
                }
            }
            else
            {
                if (decimal.TryParse(SL, out decimal parsedSL))
                {
                    // Parsable SL text steps SLvalue up by TickPip * 10^PipLocation, whichever
                    // side of the market the SL is on. A null SLvalue stays null.
                    SLvalue = SLvalue + (decimal)Position.PosSymbol.TickPip * (decimal)Math.Pow(10, Position.PosSymbol.PipLocation);
                }
                else
                {
                    if (Position.BuySell == 1)
                    {
                        SLvalue = Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue;

                        SLvalue -= Position.PosSymbol.PipValue;

                        remain = decimal.Remainder(SLvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                        if (remain != decimal.Zero)
                            SLvalue -= remain;

                    }
                    else
                    {
                        SLvalue = Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue;

                        SLvalue += Position.PosSymbol.PipValue;

                        remain = decimal.Remainder(SLvalue.Value, (Position.PosSymbol.PipValue * Position.PosSymbol.TickPip));

                        if (remain != decimal.Zero)
                            SLvalue += ((Position.PosSymbol.PipValue * Position.PosSymbol.TickPip) - remain);
                    }
                }

            }
            // If SLvalue is not null, SL receives the formatted price. Otherwise both fields are
            // cleared.
            if (!string.IsNullOrEmpty(SLvalue.ToString()))
                SL = VFXUtils.SetPrice(SLvalue.Value, Position.PosSymbol);
            else
            {
                SLvalue = null;

                SL = null;
            }
        }


        /// <summary>
        /// Text form of the TP level. The setter does no validation; validation runs through
        /// TPvalue.
        /// </summary>
        public string TP
        {
            get { return _TP; }
            set
            {
                SetProperty(ref _TP, value);

            }
        }

        /// <summary>
        /// Text form of the SL level. Like TP, it is checked only through SLvalue and ModifyManage.
        /// </summary>
        public string SL
        {
            get { return _SL; }
            set
            {
                SetProperty(ref _SL, value);

            }
        }
        public string AmountUnit
        {
            get { return amountUnit; }
            set
            {
                SetProperty(ref amountUnit, value);
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even for an equal value, and then validates.
        /// </summary>
        public string Amount
        {
            get { return amount; }
            set
            {
                // This check uses the symbol's MaxAmountPerDeal. The tighter MaxAmount cap is
                // enforced only by ModifyManage and IncreaseAmount.
                amount = value;
                OnPropertyChanged();

                // The amount must lie within the per-deal limits and be a whole multiple of
                // MinAmountPerDeal. With a minimum of 0.01, a value of 0.015 leaves 0.005 and is
                // flagged. A null or unparsable Amount is flagged. The second and third parses use the
                // current culture's default number style.
                if (!decimal.TryParse(Amount, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out decimal parsedAmount)
                    || parsedAmount < Position.PosSymbol.MinAmountPerDeal
                    || decimal.Parse(Amount) > Position.PosSymbol.MaxAmountPerDeal || decimal.Remainder(decimal.Parse(Amount), Position.PosSymbol.MinAmountPerDeal) != decimal.Zero)
                {
                    // The error text embeds AmountHelperText. FillData sets Amount before
                    // AmountHelperText, so a failure on that first assignment quotes whatever
                    // helper text was set before.
                    HasAmountError = true;
                    AmountError = LocalizationResourceManager.Current.GetValue("InvalidAmount") + " (" + AmountHelperText + ")";
                }
                else
                    HasAmountError = false;
            }
        }
        /// <summary>
        /// Remaining amount that can still be managed, as computed by FillData.
        /// </summary>
        public decimal MaxAmount
        {
            get
            {
                return maxamount;
            }
            set
            {
                SetProperty<decimal>(ref maxamount, value);
            }
        }

        /// <summary>
        /// Lower bound shown in the helper text. It can fall below the per-deal minimum when little
        /// of the position remains.
        /// </summary>
        public decimal MinAmount
        {
            get
            {

                return minamount;
            }
            set
            {
                SetProperty<decimal>(ref minamount, value);
            }
        }
        /// <summary>
        /// The first buffered amount unit whose Id matches the symbol's AmountUnitId, or null when
        /// none does.
        /// </summary>
        public Unit UnitItem { get; private set; }
        /// <summary>
        /// Builds the submit command and then binds the position through FillData.
        /// </summary>
        public ManageOrderViewModel(OpenPosition pos1)
        {
            
            ModifyManageComand = new Xamarin.Forms.Command(async () => {

                await ModifyManage();
            });
            FillData(pos1);

        }
        /// <summary>
        /// Can be called again with another position; the Position setter detaches the handler from
        /// the previous symbol.
        /// </summary>
        public void FillData(OpenPosition pos1)
        {
            this.Position = pos1;
            this.ManageOrders = pos1.ManageOrders;
            this.AmountUnit = pos1.PosSymbol.AmountUnitDescription;
            this.UnitItem = VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Where(a => a.Id == Position.PosSymbol.AmountUnitId).FirstOrDefault();
            // MaxAmount is the position amount less everything its manage orders already hold. For
            // example, an amount of 10 with orders of 3 and 2 leaves 5.
            decimal managedAmount = 0;
            Position.ManageOrders.ForEach(x => { managedAmount += x.Amount; });
            MaxAmount = Position.Amount - managedAmount;
            // MinAmount is decided before the per-deal cap below. If only 0.05 remains and the
            // per-deal minimum is 0.1, MinAmount drops to 0.05.
            if (MaxAmount < Position.PosSymbol.MinAmountPerDeal)
                MinAmount = MaxAmount;
            else
                MinAmount = Position.PosSymbol.MinAmountPerDeal;

            // Then capped by the per-deal maximum, so 5 remaining with a per-deal maximum of 4
            // gives 4.
            if (MaxAmount > Position.PosSymbol.MaxAmountPerDeal)
                MaxAmount = Position.PosSymbol.MaxAmountPerDeal;

            // The quote display properties are posted to the main thread; everything else here is
            // set on the calling thread.
            MainThread.BeginInvokeOnMainThread(() => 
            {
                this.AskPrice = Position.PosSymbol.FormattedAskWithSpread;
                this.AskColor = Position.PosSymbol.AskColor;
                this.BidPrice = Position.PosSymbol.FormattedBidWithSpread;
                this.BidColor = Position.PosSymbol.BidColor;
            });
            // Amount defaults to the full MaxAmount. The helper text then reuses that formatted
            // Amount as its maximum.
            Amount = VFXUtils.SetAmmount(MaxAmount, Position.PosSymbol);
            AmountHelperText = LocalizationResourceManager.Current.GetValue("Min") + ":" + VFXUtils.SetAmmount(MinAmount, Position.PosSymbol) + ", " + LocalizationResourceManager.Current.GetValue("Max") + ":" + Amount + " " + AmountUnit;

            // Boundary texts use ask for a sell and bid for a buy, matching the bounds in the
            // checks. Value_PropertyChanged keeps them current as prices move.
            if (Position.BuySell == -1)//SELL
            {
                TPCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue, Position.PosSymbol);
                SLCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue, Position.PosSymbol);
            }

            if (Position.BuySell == 1)//Buy
            {
                TPCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue, Position.PosSymbol);
                SLCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue, Position.PosSymbol);

            }

        }

        public string SLCondition
        {
            get
            {
                return _SLCondition;
            }
            set
            {
                SetProperty(ref _SLCondition, value);
            }
        }
        public string TPCondition
        {
            get
            {
                return _TPCondition;
            }
            set
            {
                SetProperty(ref _TPCondition, value);
            }
        }
        public bool isEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }
        public bool HasError
        {
        
            get
            {
                return _HasError;
            }
            set
            {
                SetProperty(ref _HasError, value);

            }
        }

        /// <summary>
        /// Setting ErrorType also recomputes isEnabled from the four flags.
        /// </summary>
        public string ErrorType
        {
            get
            {
                return _ErrorType;
            }
            set
            {
                SetProperty(ref _ErrorType, value);

                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }
        /// <summary>
        /// isEnabled is true only when none of the amount, SL, TP or too-long flags is set. Each
        /// error flag setter recomputes it after storing its value.
        /// </summary>
        public bool HasAmountError
        {
            get
            {
                return _HasAmountError;
            }
            set
            {
                SetProperty(ref _HasAmountError, value);

                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }

        public string AmountError
        {
            get
            {
                return _AmountError;
            }
            set
            {
                SetProperty(ref _AmountError, value);
            }
        }
        public string AmountHelperText
        {
            get
            {
                return _AmountHelperText;
            }
            set
            {
                SetProperty(ref _AmountHelperText, value);
            }
        }
        
        /// <summary>
        /// Like HasAmountError, storing this recomputes isEnabled, so an error posted to the main
        /// thread disables submission only once it runs.
        /// </summary>
        public bool TPHasError
        {
            get
            {
                return _TPHasError;
            }
            set
            {
                SetProperty(ref _TPHasError, value);

                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }

        public string TPError
        {
            get
            {
                return _TPError;
            }
            set
            {
                SetProperty(ref _TPError, value);
            }
        }

        public bool SLHasError
        {
            get
            {
                return _SLHasError;
            }
            set
            {
                SetProperty(ref _SLHasError, value);

                isEnabled = !HasAmountError && !SLHasError && !TPHasError && !TooLongNumer;
            }
        }

        public string SLError
        {
            get
            {
                return _SLError;
            }
            set
            {
                SetProperty(ref _SLError, value);
            }
        }
        /// <summary>
        /// The value must be non-null and carry a PosSymbol, because that symbol is subscribed
        /// right after storing. Unsubscribing the previous symbol first keeps one handler attached,
        /// even when the same position is set again.
        /// </summary>
        public OpenPosition Position
        {
            get
            {
                return pos;
            }
            set
            {
                if(Position != null)
                    Position.PosSymbol.PropertyChanged -= Value_PropertyChanged;
                SetProperty(ref pos, value);
                Position.PosSymbol.PropertyChanged += Value_PropertyChanged;


            }
        }
        public ObservableCollection<PendingOrder> ManageOrders
        {
            get
            {
                return orders;
            }
            set
            {
                SetProperty(ref orders, value);
            }
        }

        public OperationResult.Result<long, string> Res { get; private set; }
        /// <summary>
        /// Read and reset by the SLvalue and TPvalue setters, which seed a boundary price when the
        /// level is empty and the flag is set.
        /// </summary>
        public bool SLFocused { get; set; }
        public bool TPFocused { get; set; }
        /// <summary>
        /// True when TPvalue or SLvalue exceeded 99999999 at the last assignment of either.
        /// </summary>
        public bool TooLongNumer { get; private set; }
        /// <summary>
        /// Current SL boundary text used in the error messages. It is refreshed by FillData and on
        /// price updates.
        /// </summary>
        public string SLCond
        {
            get => _SLCond;
            set
            {
                SetProperty(ref _SLCond, value);
            }
        }

        public string TPCond
        {
            get => _TPCond;
            set
            {
                SetProperty(ref _TPCond, value);
            }
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }
        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value, runs onChanged, then raises PropertyChanged under the
        /// caller's property name.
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
       

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Handles the bound symbol's PropertyChanged. Ask and bid changes update the displayed
        /// quote. Each updates the boundary texts only for the side whose bounds use that price:
        /// ask for sells, bid for buys. Both level checks then run for every symbol notification,
        /// so the errors follow moving prices.
        /// </summary>
        public void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                
                // nameof yields only the member name, so this matches the symbol's AskWithSpread
                // notification.
                case nameof(Position.PosSymbol.AskWithSpread):

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AskPrice = Position.PosSymbol.FormattedAskWithSpread;
                        AskColor = Position.PosSymbol.AskColor;
                    });
                    if (Position.BuySell == -1)
                    {
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            TPCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.AskWithSpread - Position.PosSymbol.LimitOffsetValue, Position.PosSymbol);
                            SLCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.AskWithSpread + Position.PosSymbol.StopOffsetValue, Position.PosSymbol);
                        });

                    }
                    break;
                case nameof(Position.PosSymbol.BidWithSpread):
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        BidPrice = Position.PosSymbol.FormattedBidWithSpread;
                        BidColor = Position.PosSymbol.BidColor;
                    });
                    if (Position.BuySell == 1)
                    {
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            TPCond = LocalizationResourceManager.Current.GetValue("GreaterThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.BidWithSpread + Position.PosSymbol.LimitOffsetValue, Position.PosSymbol);
                            SLCond = LocalizationResourceManager.Current.GetValue("LessThan") + " " + VFXUtils.SetPrice(Position.PosSymbol.BidWithSpread - Position.PosSymbol.StopOffsetValue, Position.PosSymbol);
                        });
                    }
                    break;
            }

            // Runs outside the switch, after every notification whatever its property name.
            CheckSLValue(SLvalue.ToString());
            CheckTPValue(TPvalue.ToString());
        }
    }
}
