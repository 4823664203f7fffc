using System;
using GarmeNix.Responses;
using MvvmHelpers;

namespace GarmeNix
{
    /// <summary>
    /// The figures of one account: the live summary of the selected account (Buffers.AccountSummary,
    /// filled from the summary messages and the floating P/L of the open positions) or the
    /// summary of a statement (Buffers.StatementReportSummary). Every figure notifies, so the
    /// information boxes and the statement follow it.
    /// </summary>
    public class Summary : ObservableObject
    {
        decimal balance;
        public decimal Balance
        {
            get => balance;
            set => SetProperty(ref balance, value, onChanged: () => OnPropertyChanged(nameof(FormattedBalance)));
        }

        decimal floatingPL;
        public decimal FloatingPL
        {
            get => floatingPL;
            set => SetProperty(ref floatingPL, value, onChanged: () => OnPropertyChanged(nameof(FormattedFloatingPL)));
        }

        decimal credit;
        public decimal Credit
        {
            get => credit;
            set => SetProperty(ref credit, value);
        }

        decimal freeMargin;
        public decimal FreeMargin
        {
            get => freeMargin;
            set => SetProperty(ref freeMargin, value, onChanged: () => OnPropertyChanged(nameof(FormattedFreeMargin)));
        }

        decimal netProfit;
        public decimal NetProfit
        {
            get => netProfit;
            set => SetProperty(ref netProfit, value);
        }

        decimal equity;
        public decimal Equity
        {
            get => equity;
            set => SetProperty(ref equity, value, onChanged: () => OnPropertyChanged(nameof(FormattedEquity)));
        }

        decimal reqMargin;
        public decimal ReqMargin
        {
            get => reqMargin;
            set => SetProperty(ref reqMargin, value, onChanged: () => OnPropertyChanged(nameof(FormattedUsedMargin)));
        }

        decimal holdingValue;
        public decimal HoldingValue
        {
            get => holdingValue;
            set => SetProperty(ref holdingValue, value);
        }

        decimal assetsValue;
        public decimal AssetsValue
        {
            get => assetsValue;
            set => SetProperty(ref assetsValue, value);
        }

        decimal cash;
        public decimal Cash
        {
            get => cash;
            set => SetProperty(ref cash, value);
        }

        decimal deposit;
        public decimal Deposit
        {
            get => deposit;
            set => SetProperty(ref deposit, value);
        }

        decimal prevMargin;
        public decimal PrevMargin
        {
            get => prevMargin;
            set => SetProperty(ref prevMargin, value);
        }

        decimal commission;
        public decimal Commission
        {
            get => commission;
            set => SetProperty(ref commission, value, onChanged: () => OnPropertyChanged(nameof(FormattedCommission)));
        }

        decimal interest;
        public decimal Interest
        {
            get => interest;
            set => SetProperty(ref interest, value);
        }

        decimal totalTradingPL;
        public decimal TotalTradingPL
        {
            get => totalTradingPL;
            set => SetProperty(ref totalTradingPL, value);
        }

        decimal tradingPL;
        public decimal TradingPL
        {
            get => tradingPL;
            set => SetProperty(ref tradingPL, value);
        }

        decimal effMargin;
        public decimal EffMargin
        {
            get => effMargin;
            set => SetProperty(ref effMargin, value);
        }

        /// <summary>
        /// The ledger balance printed on a statement; HandleStatementReport copies it from the live
        /// balance.
        /// </summary>
        decimal _led;
        public decimal led
        {
            get => _led;
            set => SetProperty(ref _led, value);
        }

        string accountId;
        public string AccountId
        {
            get => accountId;
            set => SetProperty(ref accountId, value);
        }

        /// <summary>
        /// The used margin of a statement, as the server wrote it.
        /// </summary>
        string usedMargin;
        public string UsedMargin
        {
            get => usedMargin;
            set => SetProperty(ref usedMargin, value);
        }

        /// <summary>
        /// The statement's account type: 1 margin account, 0 cash account.
        /// </summary>
        int accountType;
        public int AccountType
        {
            get => accountType;
            set => SetProperty(ref accountType, value);
        }

        /// <summary>
        /// False while the figures belong to no account yet (login, account switch), so the
        /// labels can hide them.
        /// </summary>
        bool labelsVisibility;
        public bool LabelsVisibility
        {
            get => labelsVisibility;
            set => SetProperty(ref labelsVisibility, value);
        }

        /// <summary>
        /// True while an information box shows the figures; the price updates recompute the
        /// floating figures only then.
        /// </summary>
        bool _isExpaneded;
        public bool isExpaneded
        {
            get => _isExpaneded;
            set => SetProperty(ref _isExpaneded, value);
        }

        Account selectedAccount;
        public Account SelectedAccount
        {
            get => selectedAccount;
            set => SetProperty(ref selectedAccount, value);
        }

        public string FormattedBalance => Balance.ToString("#,##0.00");
        public string FormattedCommission => Commission.ToString("#,##0.00");
        public string FormattedEquity => Equity.ToString("#,##0.00");
        public string FormattedFloatingPL => FloatingPL.ToString("#,##0.00");
        public string FormattedFreeMargin => FreeMargin.ToString("#,##0.00");
        /// <summary>
        /// The live used margin is the margin the open positions require.
        /// </summary>
        public string FormattedUsedMargin => ReqMargin.ToString("#,##0.00");

        /// <summary>
        /// The effective margin an order is checked against: the free margin of a margin
        /// account, else the balance plus credit less the net profit.
        /// </summary>
        public void CalculateMarginLevel()
        {
            if (SelectedAccount?.MarginAccount ?? true)
                EffMargin = FreeMargin;
            else
                EffMargin = Balance + Credit - NetProfit;
        }

        /// <summary>
        /// Recomputes the derived figures for the kind of the selected account, after the account
        /// became a margin account or stopped being one.
        /// </summary>
        public void SetValues()
        {
            if (SelectedAccount?.MarginAccount ?? true)
            {
                Equity = Balance + Credit + FloatingPL;
                FreeMargin = Equity - ReqMargin;
            }
            else
            {
                Cash = Balance + (FloatingPL - HoldingValue);
                AssetsValue = Balance + FloatingPL;
            }
            CalculateMarginLevel();
        }

        /// <summary>
        /// Tells the bindings on SelectedAccount that the account's own values changed.
        /// </summary>
        public void OnSelectedAccountChanged(EventArgs e)
        {
            OnPropertyChanged(nameof(SelectedAccount));
        }

        /// <summary>
        /// Sets every figure back to zero, before the figures of another account arrive.
        /// </summary>
        public void ClearData()
        {
            Balance = 0;
            FloatingPL = 0;
            Credit = 0;
            FreeMargin = 0;
            NetProfit = 0;
            Equity = 0;
            ReqMargin = 0;
            HoldingValue = 0;
            AssetsValue = 0;
            Cash = 0;
            Deposit = 0;
            PrevMargin = 0;
            Commission = 0;
            Interest = 0;
            TotalTradingPL = 0;
            TradingPL = 0;
            EffMargin = 0;
            led = 0;
        }
    }
}
