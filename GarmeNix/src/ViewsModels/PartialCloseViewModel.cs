/*
 * Drives the partial-close popup for an open position. FillData copies the position's prices,
 * colors, open price, symbol and side, and subscribes to the symbol's price changes. MinAmount and
 * MaxAmount are set by the caller. Each Amount assignment checks range and step, updates the error
 * and enable flags, and rebuilds the button caption with the deal profit for that amount. Price
 * ticks rebuild the caption while the page is visible. CloseButtonCommand checks the amount again
 * before sending the close order.
 */
using System;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
	public class PartialCloseViewModel : BaseViewModel
	{
		#region variable
		private string _ButtonDesc = "";
		private string _AskPrice = "";
		private string _BidPrice = "";
		private Color _AskColor;
		private Color _BidColor;
		private string _AmountHelperText;
		/// <summary>
		/// Bounds for Amount; MinAmount also acts as the step, so a valid amount is a whole
		/// multiple of it.
		/// </summary>
		public decimal MaxAmount;
		public decimal MinAmount;
		MWSymbol symbol;
		double amount;
		string unit;
		decimal openPrice;
		bool isbuy;
		bool issell;
		bool _CloseBtn;
		bool _IsEnabled;
		bool _AmountHasError;
		string _AmountError;
		#endregion

		#region Properties
		public OpenPosition Position { get; internal set; }
		public string ButtonDesc { get => this._ButtonDesc; set => SetProperty<string>(ref _ButtonDesc, value, "ButtonDesc"); }
		public string AskPrice { get => this._AskPrice; set => SetProperty<string>(ref _AskPrice, value, "AskPrice"); }
		public string BidPrice { get => this._BidPrice; set => SetProperty<string>(ref _BidPrice, value, "BidPrice"); }
		public Color AskColor { get => this._AskColor; set => SetProperty<Color>(ref _AskColor, value, "AskColor"); }
		public Color BidColor { get => this._BidColor; set => SetProperty<Color>(ref _BidColor, value, "BidColor"); }
		public string AmountHelperText { get => this._AmountHelperText; set => SetProperty<string>(ref _AmountHelperText, value, "AmountHelperText"); }
		public MWSymbol Symbol { get => this.symbol; set => SetProperty<MWSymbol>(ref symbol, value); }
		public double Amount
		{
			get => this.amount;
			set
			{
				SetProperty<double>(ref amount, value);

                // Out of range. The error text appends AmountHelperText as it stands at this
                // moment, which is the text from the last valid amount.
                if ((decimal)value > this.MaxAmount || (decimal)value < this.MinAmount)
				{
					this.isEnabled = false;
					this.AmountHasError = true;
					this.AmountError = LocalizationResourceManager.Current.GetValue("InvalidAmount") + " (" + this.AmountHelperText + ")";
				}
				else
                {
					// Checks the step. With MinAmount 0.01, 0.03 leaves 0 and passes, while 0.015
					// leaves 0.005 and fails. A MinAmount of 0 makes Decimal.Remainder throw
					// DivideByZeroException.
					if (Decimal.Remainder((decimal)value, (decimal)this.MinAmount) != 0)
					{
						AmountError = LocalizationResourceManager.Current.GetValue("AmountMustBeMultiplicationOf") + String.Format(" {0}", this.MinAmount);
						AmountHasError = true;
						this.isEnabled = false;
						// Returning here skips the caption update. The out-of-range branch above
						// does not return, so the caption can still change below.
						return;
					}

					this.isEnabled = true;
					this.AmountHasError = false;
					// Builds text such as "Min: 0.01,Max: 5 lots" from the localized labels and
					// the Unit property.
					this.AmountHelperText = LocalizationResourceManager.Current.GetValue("Min") + String.Format(": {0},", this.MinAmount) +
								LocalizationResourceManager.Current.GetValue("Max") + string.Format(": {0} {1}", this.MaxAmount, this.Unit);
					
				}

				// Uses Position and Symbol, so FillData must run first. A caption is built only
				// for amounts above zero and no larger than the position.
				if (this.Amount > 0 && this.Amount <= (double)this.Position.Amount)
				{
					decimal profit = this.Symbol.DealProfit(this.OpenPrice, this.Position.CurrentPrice,
						(decimal)this.Amount, this.Position.BuySell, this.Position.Interest, this.Position.Commission);
					// The profit or loss wording follows Position.ProfitLoss for the whole
					// position, not the profit just computed; a ProfitLoss of 0 gets the loss
					// wording.
					if (this.Position.ProfitLoss > 0)
						ButtonDesc = LocalizationResourceManager.Current.GetValue("Close") + " " + VFXUtils.SetAmmount((decimal)this.Amount, this.Position.PosSymbol) + " " + LocalizationResourceManager.Current.GetValue("WithProfit") + " " + profit.ToString("#,##0.00");
					else
						ButtonDesc = LocalizationResourceManager.Current.GetValue("Close") + " " + VFXUtils.SetAmmount((decimal)this.Amount, this.Position.PosSymbol) + " " + LocalizationResourceManager.Current.GetValue("WithLoss") + " " + profit.ToString("#,##0.00");
				}
			}
		}
		public string Unit { get => this.unit; set => SetProperty<string>(ref unit, value); }
		public decimal OpenPrice { get => this.openPrice; set => SetProperty<decimal>(ref openPrice, value); }
		public bool IsBuy { get => this.isbuy; set => SetProperty<bool>(ref isbuy, value); }
		public bool IsSell { get => this.issell; set => SetProperty<bool>(ref issell, value); }
		public bool CloseBtn { get => this._CloseBtn; set => SetProperty<bool>(ref _CloseBtn, value, "CloseBtn"); }
		public bool isEnabled { get => this._IsEnabled; set => SetProperty<bool>(ref _IsEnabled, value, "isEnabled"); }
		public bool AmountHasError { get => this._AmountHasError; set => SetProperty<bool>(ref _AmountHasError, value, "AmountHasError"); }
		public string AmountError { get => this._AmountError; set => SetProperty<string>(ref _AmountError, value, "AmountError"); }

		#endregion

		public ICommand CloseButtonCommand { get; }

		public PartialCloseViewModel()
		{
			CloseButtonCommand = new Command(CloseButtonClicked);	
		}

		/// <summary>
		/// Call this function before showing the parital closing popup so that it gets updated
		/// values to work with
		/// </summary>
		/// <param name="OpenPosition"></param>
		public void FillData(OpenPosition OpenPosition)
		{
			// Position must be non-null with a PosSymbol, since every line below reads through it.
			this.Position = OpenPosition;
			this.AskPrice = this.Position.PosSymbol.FormattedAskWithSpread;
			this.BidPrice = this.Position.PosSymbol.FormattedBidWithSpread;
			this.AskColor = this.Position.PosSymbol.AskColor;
			this.BidColor = this.Position.PosSymbol.BidColor;
			// Removing before adding keeps a single handler when FillData is called again with the
			// same symbol.
			this.Position.PosSymbol.PropertyChanged -= PosSymbol_PropertyChanged;
			this.Position.PosSymbol.PropertyChanged += PosSymbol_PropertyChanged;
			this.OpenPrice = this.Position.OpenPrice;
			this.Symbol = this.Position.PosSymbol;
			// BuySell 1 means buy and -1 means sell; any other value leaves both flags false.
			this.IsBuy = this.Position.BuySell == 1;
			this.IsSell = this.Position.BuySell == -1;
		}

		/// <summary>
		/// To update ask/bid values when symbol price is updated
		/// </summary>
		public void PosSymbol_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Ignores ticks while the popup is hidden. This reads
			// VertexAppManager.Instance.PartialClosePage, so that page must be set.
			if (!VertexAppManager.Instance.PartialClosePage.PageVisible)
			{
				return;
			}
			switch (e.PropertyName)
			{
				// The caption logic repeats the Amount setter's, so a change to one must be made
				// in all three places.
				case "AskWithSpread":
					this.AskPrice = this.Position.PosSymbol.FormattedAskWithSpread;
					this.AskColor = this.Position.PosSymbol.AskColor;
					if (this.Amount > 0 && this.Amount <= (double)this.Position.Amount)
					{
						decimal profit = this.Symbol.DealProfit(this.OpenPrice, this.Position.CurrentPrice,
							(decimal)this.Amount, this.Position.BuySell, this.Position.Interest, this.Position.Commission);
						if (this.Position.ProfitLoss > 0)
							ButtonDesc = LocalizationResourceManager.Current.GetValue("Close") + " " + VFXUtils.SetAmmount((decimal)this.Amount, this.Position.PosSymbol) + " " + LocalizationResourceManager.Current.GetValue("WithProfit") + " " + profit.ToString("#,##0.00");
						else
							ButtonDesc = LocalizationResourceManager.Current.GetValue("Close") + " " + VFXUtils.SetAmmount((decimal)this.Amount, this.Position.PosSymbol) + " " + LocalizationResourceManager.Current.GetValue("WithLoss") + " " + profit.ToString("#,##0.00");
					}
					break;
				// Same as the ask case, but refreshes the bid text and color.
				case "BidWithSpread":
					this.BidPrice = this.Position.PosSymbol.FormattedBidWithSpread;
					this.BidColor = this.Position.PosSymbol.BidColor;
					if (this.Amount > 0 && this.Amount <= (double)this.Position.Amount)
					{
						decimal profit = this.Symbol.DealProfit(this.OpenPrice, this.Position.CurrentPrice,
							(decimal)this.Amount, this.Position.BuySell, this.Position.Interest, this.Position.Commission);
						if (this.Position.ProfitLoss > 0)
							ButtonDesc = LocalizationResourceManager.Current.GetValue("Close") + " " + VFXUtils.SetAmmount((decimal)this.Amount, this.Position.PosSymbol) + " " + LocalizationResourceManager.Current.GetValue("WithProfit") + " " + profit.ToString("#,##0.00");
						else
							ButtonDesc = LocalizationResourceManager.Current.GetValue("Close") + " " + VFXUtils.SetAmmount((decimal)this.Amount, this.Position.PosSymbol) + " " + LocalizationResourceManager.Current.GetValue("WithLoss") + " " + profit.ToString("#,##0.00");
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		///  To close the selected trade
		/// </summary>
		private void CloseButtonClicked()
		{
			decimal amount = (decimal)this.Amount;

			// Checked again here because the command can run while Amount shows an error.
			if (amount <= this.Position.Amount && amount >= this.MinAmount && amount <= this.MaxAmount)
			{
				if (Decimal.Remainder(amount, this.MinAmount) == 0)
				{
					// Sends the selected account, the amount as text and the position id. It then
					// pops the page without awaiting.
					VertexAppManager.Instance.ClientService.CloseOrder(VertexAppManager.Instance.DataBuffer.SelectedAccount, amount.ToString(), this.Position.Id, "");
					VertexAppManager.Instance.Navigation.PopAsync();
				}
				else
				{
					App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
					App.SaveInJournal("Cannot place order, invalid Amount for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
				}
			}
			else
			{
				// Any failed check shows the same toast and journals the username and account id.
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
				App.SaveInJournal("Cannot place order, invalid Amount for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
			}
		}

		#region CallBack handling
		public override void OnCallBack()
		{
		}
		#endregion
	}
}
