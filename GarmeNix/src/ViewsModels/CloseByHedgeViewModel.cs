/*
 * Backs a form for closing a position against positions on the other side of the same symbol. The
 * constructor collects the matching positions from PositionsBuffer, sets the MinAmount–MaxAmount
 * range, fills Amount with the maximum, and copies the symbol's ask and bid.
 * PosSymbol_PropertyChanged keeps that ask and bid current. The Amount setter checks each value
 * against the range and, through AmountHasError, drives isEnabled, while the increase and decrease
 * commands step Amount by the symbol's minimum deal size. The class declares its own
 * PropertyChanged, SetProperty and OnPropertyChanged, and its properties raise changes through
 * these.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarmeNix.Models;
using GarmeNix.Responses;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using GarmeNix.ViewModels;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using System.Globalization;

namespace GarmeNix.ViewsModels
{
    class CloseByHedgeViewModel : BaseViewModel, INotifyPropertyChanged, INotifyCollectionChanged
    {
        private OpenPosition pos;

        List<OpenPosition> _Positions = new List<OpenPosition>
        {
        };

        /// <summary>
        /// Scratch value written by TryParse in the step commands.
        /// </summary>
        private decimal amount = 0;
        string _AskPrice = "";
        string _BidPrice = "";
        private string _AmountError;
        private bool _AmountHasError = false;
        /// <summary>
        /// Stored as System.Drawing.Color while AskColor exposes Xamarin.Forms.Color, so each get
        /// and set converts.
        /// </summary>
        private System.Drawing.Color _AskColor;
        private Xamarin.Forms.Color _BidColor;


        private string _AmountHelperText = "";
        private string _Amount;
        private string amountUnit = "";
        private bool _isEnabled;
        /// <summary>
        /// Upper bound for Amount: the smaller of the position's amount and the symbol's
        /// MaxAmountPerDeal.
        /// </summary>
        public double _MaxAmount = 0;

        /// <summary>
        /// Lower bound shown in the helper text and used by DecreaseAmount when a step falls below
        /// the minimum deal size.
        /// </summary>
        public double minamount = 0;

        public ICommand IncreaseAmountCommand
        {
            get { return new Command(IncreaseAmount); }
        }

        public ICommand DecreaseAmountCommand
        {
            get { return new Command(DecreaseAmount); }
        }


        /// <summary>
        /// Adds one MinAmountPerDeal to the parsed Amount, and any result above MaxAmount becomes
        /// MaxAmount. With a step of 0.1 and a maximum of 2, "1.95" becomes 2. Text that does not
        /// parse leaves Amount unchanged.
        /// </summary>
        private void IncreaseAmount()
        {

            if (decimal.TryParse(Amount, out amount))
            {

                amount = amount + Position.PosSymbol.MinAmountPerDeal;
                if ((amount >= Position.PosSymbol.MinAmountPerDeal) && (amount <= (decimal)this.MaxAmount))
                {
                    this.Amount = VFXUtils.SetAmmount(amount, Position.PosSymbol);
                }
                else
                {
                    this.Amount = VFXUtils.SetAmmount((decimal)this.MaxAmount, Position.PosSymbol);

                }

            }


        }
        /// <summary>
        /// A result below the minimum is clamped to MinAmount; any other result outside the range
        /// becomes MaxAmount. With a minimum of 0.1 and a maximum of 2, "0.15" becomes 0.1.
        /// </summary>
        private void DecreaseAmount()
        {

            // Text that does not parse leaves Amount unchanged.
            if (decimal.TryParse(Amount, out amount))
            {

                amount = amount - Position.PosSymbol.MinAmountPerDeal;

                if ((amount >= Position.PosSymbol.MinAmountPerDeal) && (amount <= (decimal)this.MaxAmount))
                {
                    this.Amount = VFXUtils.SetAmmount(amount, Position.PosSymbol);
                }
                else
                {
                    this.Amount = VFXUtils.SetAmmount(amount < Position.PosSymbol.MinAmountPerDeal ? (decimal)this.MinAmount : (decimal)this.MaxAmount, Position.PosSymbol);

                }
            }

        }

        public CloseByHedgeViewModel(OpenPosition pos1)
        {
            // Requiring the other BuySell side excludes pos1 itself.
            foreach (OpenPosition pos in VertexAppManager.Instance.DataBuffer.PositionsBuffer)
            {

                if ((pos.SymbolId == pos1.SymbolId) && (pos.BuySell != pos1.BuySell))
                {
                    _Positions.Add(pos);
                }

            }

            Positions = _Positions;
            Position = pos1;

            // Subscribing keeps ask and bid current for as long as this view model exists.
            Position.PosSymbol.PropertyChanged += PosSymbol_PropertyChanged;

            AmountUnit = Position.PosSymbol.AmountUnitDescription;

            // A position of 5 with a per-deal limit of 3 gives a maximum of 3. The MaxAmount
            // setter runs while MinAmount is still 0, so its helper text is replaced below.
            if (Position.Amount > Position.PosSymbol.MaxAmountPerDeal)
            {
                this.MaxAmount = (double)Position.PosSymbol.MaxAmountPerDeal;
            }
            else
            {
                this.MaxAmount = (double)Position.Amount;
            }

            AskPrice = Position.PosSymbol.FormattedAskWithSpread;
            AskColor = Position.PosSymbol.AskColor;

            BidPrice = Position.PosSymbol.FormattedBidWithSpread;
            BidColor = Position.PosSymbol.BidColor;

            this.Amount = VFXUtils.SetAmmount((decimal)this.MaxAmount, Position.PosSymbol);

            // When the maximum is below the minimum deal size, the minimum drops to the maximum so
            // the range is not empty. The Amount setter still checks against MinAmountPerDeal
            // directly.
            if (this.MaxAmount < (double)Position.PosSymbol.MinAmountPerDeal)
            {
                this.MinAmount = (double)this.MaxAmount;
            }
            else
            {
                this.MinAmount = (double)Position.PosSymbol.MinAmountPerDeal;
            }

            // The Max part reuses the formatted Amount, which equals the maximum at this point.
            AmountHelperText = LocalizationResourceManager.Current.GetValue("Min") + ":" + VFXUtils.SetAmmount((decimal)MinAmount, Position.PosSymbol) + ", " + LocalizationResourceManager.Current.GetValue("Max") + ":" + Amount + " " + AmountUnit;

        }

        /// <summary>
        /// Only the ask and bid text and colour are refreshed. Other symbol property changes are
        /// ignored.
        /// </summary>
        public void PosSymbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AskWithSpread":
                    AskPrice = Position.PosSymbol.FormattedAskWithSpread;
                    AskColor = Position.PosSymbol.AskColor;
                    break;
                case "BidWithSpread":
                    BidPrice = Position.PosSymbol.FormattedBidWithSpread;
                    BidColor = Position.PosSymbol.BidColor;
                    break;

            }

        }


        public List<OpenPosition> Positions
        {
            get
            {
                return _Positions;

            }
            set
            {
                SetProperty(ref _Positions, value);



            }
        }

        public OpenPosition Position
        {
            get
            {
                return pos;

            }
            set
            {
                SetProperty(ref pos, value);

            }
        }

        public string AskPrice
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

        public bool AmountHasError
        {
            get
            {
                return _AmountHasError;
            }
            set
            {
                SetProperty(ref _AmountHasError, value);

                // Keeps isEnabled the inverse of the error flag on every assignment.
                isEnabled = !value;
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
        public Color AskColor
        {
            get
            {
                return (Color)_AskColor;
            }
            set
            {
                SetProperty(ref _AskColor, (System.Drawing.Color)value);

            }

        }
        public Color BidColor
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

        public string AmountUnit
        {
            get { return amountUnit; }
            set { SetProperty(ref amountUnit, value); }
        }

        public bool isEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public string Amount
        {
            get
            {
                return _Amount;
            }
            set
            {
                // The text is stored and announced before it is checked, so invalid input still
                // shows in the view.
                _Amount = value;


                OnPropertyChanged("Amount");

                decimal parsedAmount;
                // Parses with the current culture and the Float style. With a maximum of 2, both
                // "2.5" and "abc" set the error, and the message includes AmountHelperText.
                if (!decimal.TryParse(value, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out parsedAmount) || (parsedAmount > (decimal)this.MaxAmount) || (parsedAmount < Position.PosSymbol.MinAmountPerDeal))
                {
                    AmountHasError = true;
                    AmountError = LocalizationResourceManager.Current.GetValue("InvalidAmount") + " (" + AmountHelperText + ")";
                }
                else
                {
                    AmountHasError = false;

                }



            }
        }

        public double MaxAmount
        {
            get { return _MaxAmount; }
            set
            {
                SetProperty(ref _MaxAmount, value);

                // Rebuilt on each change of MaxAmount, using whatever MinAmount holds at that
                // moment.
                this.AmountHelperText = LocalizationResourceManager.Current.GetValue("Min") + ":" + VFXUtils.SetAmmount((decimal)MinAmount, Position.PosSymbol) + ", " + LocalizationResourceManager.Current.GetValue("Max") + ":" + VFXUtils.SetAmmount((decimal)value, Position.PosSymbol) + " " + AmountUnit;

            }

        }

        public double MinAmount
        {
            get { return minamount; }
            set
            {
                SetProperty(ref minamount, value);

            }

        }


        /// <summary>
        /// An equal value returns false without notifying. Otherwise it stores the value, runs
        /// onChanged, then raises this class's PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberNameAttribute]string propertyName = "", Action onChanged = null)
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
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            if (CollectionChanged == null)
                return;


            CollectionChanged(this, changeAction);
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override void OnCallBack()
        {

        }

    }
}
