/*
 * Applies a server notice that a position of the selected account was closed, either in full or in
 * part. A full close queues main-thread work that clears any cart tied to the position and removes
 * the position and its managed orders from the buffers. A second queued step then recomputes
 * floating P/L, holding value and the margin or cash figures from the positions that remain. A
 * partial close lowers the position's amount and interest and rebuilds the net entries for its
 * symbol, including their net-hedge text. In both cases DefineAccHistory records a history row,
 * and if the ticket has a registered inverse, an opposite order for the closed amount is sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SQLite;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    internal class HandleCloseRequest : ServerResult
    {
        #region Methods

        public void DoAction(List<string> ProcessParameters)
        {
            try
            {

                // Notices for any other account are ignored. A malformed id makes long.Parse
                // throw, and the catch at the end passes that exception to TrackError.
                if (VertexAppManager.Instance.SelectedAccount != long.Parse(ProcessParameters[1]))
                {
                    return;
                }
                long ticketId = long.Parse(ProcessParameters[3]);
                OpenPosition pos = VertexAppManager.Instance.DataBuffer.GetOpenPosition(ticketId);
                // If the ticket is not among the open positions, only the history row is recorded
                // and nothing else changes.
                if (pos == null)
                {
                    DefineAccHistory(ProcessParameters[6] + ProcessParameters[2], ProcessParameters[3]);
                    return;
                }
                string SymbolName = pos.SymbolName;
                // Rows use "R,@" as the field separator. In the close row, field 3 is the symbol
                // id, 4 the closed amount, 5 the side and 11 the interest.
                string[] closeRow = ProcessParameters[6].Split(new string[] { "R,@" }, StringSplitOptions.None);
                string[] openRow = ProcessParameters[4].Split(new string[] { "R,@" }, StringSplitOptions.None);
                string accHistoryKey;
                // Exact decimal equality chooses the branch. For a position of 2, a close of 2 is
                // a full close, while a close of 0.5 is partial and leaves 1.5.
                if (decimal.Parse(closeRow[4], NumberStyles.Float, CultureInfo.InvariantCulture) == pos.Amount)
                {
                    // Buffers bound to the UI are only changed on the main thread, so this work is
                    // queued rather than run inline.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        pos.ProfitLoss = 0;
                        // When the saved cart preference points at this position, the cart list,
                        // the symbol's stored Cart column and the cart visibility are all cleared.
                        if (App.ReadPreferences("CartPositionID") == pos.Id.ToString())
                        {
                            if (VertexAppManager.Instance.CartViewModel != null)
                            {
                                VertexAppManager.Instance.CartViewModel.BucketList = new List<DeliveryItem>();
                            }
                            SqliteDB.SymbolDB UpdatedSymbol = VertexAppManager.Instance.DBConn.SelectSymbol(pos.PosSymbol.Name);
                            UpdatedSymbol.Cart = "";
                            VertexAppManager.Instance.DBConn.db.Update(UpdatedSymbol);
                            VertexAppManager.Instance.IsCartVisible = false;

                        }

                        VertexAppManager.Instance.DataBuffer.PositionsBuffer.Remove(pos);
                        if (VertexAppManager.Instance.TradePage != null)
                        {
                            VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
                        }
                        // Iterates over a copy of the managed orders and drops each one from the
                        // pending orders buffer.
                        foreach (var item in pos.ManageOrders.ToList())
                        {
                            VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Remove(item);
                        }
                        if (VertexAppManager.Instance.TradePage != null)
                        {
                            VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                        }


                    });

                    // Totals are computed on the main thread, queued after the removal above, so
                    // the closed position is no longer counted.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        decimal RefPrice;
                        decimal FPL = 0;
                        decimal ReqMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
                        decimal HoldingValue = 0;
                        decimal PosValue = 0;
                        VertexAppManager.Instance.DataBuffer.PositionsBuffer.ToList().ForEach(a =>
                        {
                            // Buy positions (BuySell 1) use the reference symbol's bid and other
                            // positions use its ask. Without a reference symbol, RefPriceCaseVal
                            // receives 1.
                            RefPrice = a.BuySell == 1 ? a.PosSymbol.RefPriceCaseVal(a.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1) : a.PosSymbol.RefPriceCaseVal(a.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1);
                            FPL += a.ProfitLoss;
                            // For example, factor 1, amount 2, reference 1, current price 10, side
                            // -1 and commission -3 give 1·2·1·10·(-1) + (-3) = -23.
                            PosValue = a.PosSymbol.SymbolFactor * a.Amount * RefPrice * a.CurrentPrice * a.BuySell + a.Commission;
                            HoldingValue += PosValue;
                        });
                        VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL = FPL;
                        VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue = HoldingValue;
                        // Margin accounts: with balance 1000, credit 0 and floating P/L -50,
                        // equity is 950. With a required margin of 200, free margin is 750.
                        if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                        {
                            VertexAppManager.Instance.DataBuffer.AccountSummary.Equity = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
                            VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Equity - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
                            VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
                        }
                        else
                        {
                            // Cash accounts: with balance 1000, floating P/L -50 and holding value
                            // 300, cash is 650 and assets value is 950.
                            VertexAppManager.Instance.DataBuffer.AccountSummary.Cash = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL - VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue;
                            VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
                        }
                    });

                }
                else
                {

                    // Net entries are keyed "symbolId,side". For symbol 42 on the buy side, the
                    // keys are "42,1" for the position's own side and "42,-1" for the opposite
                    // side. So BuyPosition here means the entry for the position's own side.
                    string PositionBuyKey = pos.SymbolId + "," + pos.BuySell;
                    string PositionSellKey = pos.SymbolId + "," + -1 * pos.BuySell;
                    OpenPosition BuyPosition = VertexAppManager.Instance.DataBuffer.GetNetTradePosition(PositionBuyKey);
                    OpenPosition SellPosition = VertexAppManager.Instance.DataBuffer.GetNetTradePosition(PositionSellKey);
                    // Values from before the close are kept because the net entry first has the
                    // old contribution taken out, and then the reduced one added back in.
                    decimal PrevAmount = pos.Amount;
                    decimal PrevComm = pos.Commission;
                    decimal PrevInterst = pos.Interest;
                    pos.Amount -= decimal.Parse(closeRow[4], NumberStyles.Float, CultureInfo.InvariantCulture);
                    pos.Interest -= decimal.Parse(closeRow[11], NumberStyles.Float, CultureInfo.InvariantCulture);
                    if (BuyPosition != null)
                    {

                        // Takes the old contribution out of the weighted open price, using 0 when
                        // nothing would remain. A net entry of 3 at 100 minus 1 at 130 gives (300
                        // − 130) / 2 = 85.
                        if ((BuyPosition.Amount + PrevAmount * -1) == 0)
                        {
                            BuyPosition.OpenPrice = 0;
                        }
                        else
                        {
                            BuyPosition.OpenPrice = (BuyPosition.OpenPrice * BuyPosition.Amount + pos.OpenPrice * PrevAmount * -1) / (BuyPosition.Amount + PrevAmount * -1);
                        }
                        BuyPosition.Commission += PrevComm * -1;
                        BuyPosition.Interest += PrevInterst * -1;
                        BuyPosition.Amount -= PrevAmount;

                        // Adds the reduced position back in. Continuing the example, 2 at 85 plus
                        // 0.5 at 130 gives (170 + 65) / 2.5 = 94. The price is left unchanged when
                        // the total is not positive.
                        if (BuyPosition.Amount + pos.Amount > 0)
                        {
                            BuyPosition.OpenPrice = (BuyPosition.OpenPrice * BuyPosition.Amount + pos.OpenPrice * pos.Amount) / (BuyPosition.Amount + pos.Amount);
                        }



                        BuyPosition.Commission += pos.Commission;
                        BuyPosition.Interest += pos.Interest;
                        BuyPosition.Amount += pos.Amount;
                        BuyPosition.NetHedge = "";
                        // NetHedge is emptied and the values are reformatted before the hedge
                        // rules below set the text again.
                        BuyPosition.FormatValues();
                    }
                    // If only the own side exists, it shows its formatted amount, with a minus
                    // sign for the sell side. If both sides exist, the larger one shows the
                    // difference and the other is cleared, and equal amounts clear both.
                    if (BuyPosition == null)
                    {
                        // No net entry exists for the position's own side, so no hedge text is set.
                    }
                    else if (SellPosition == null)
                    {
                        // BuyPosition is known to be non-null in this branch.
                        if (BuyPosition.BuySell == 1)
                        {
                            BuyPosition.NetHedge = BuyPosition.FormattedAmount;
                        }
                        else
                        {
                            BuyPosition.NetHedge = "-" + BuyPosition.FormattedAmount;
                        }
                    }
                    else if (SellPosition.Amount > BuyPosition.Amount)
                    {
                        // When the opposite side is larger, a buy opposite shows a positive
                        // difference and a sell opposite shows a negative one. For example, a sell
                        // of 5 against a buy of 3 gives -2.
                        if (SellPosition.BuySell == 1)
                        {
                            SellPosition.NetHedge = VFXUtils.SetAmmount(SellPosition.Amount - BuyPosition.Amount, SellPosition.PosSymbol);
                            BuyPosition.NetHedge = "";
                        }
                        else
                        {
                            SellPosition.NetHedge = VFXUtils.SetAmmount((BuyPosition.Amount - SellPosition.Amount), SellPosition.PosSymbol);
                            BuyPosition.NetHedge = "";
                        }
                    }
                    else if (SellPosition.Amount < BuyPosition.Amount)
                    {
                        // When the own side is larger, the sign follows that side. A buy of 5
                        // against a sell of 3 shows 2, while a sell of 5 against 3 shows -2.
                        if (BuyPosition.BuySell == 1)
                        {
                            BuyPosition.NetHedge = VFXUtils.SetAmmount((BuyPosition.Amount - SellPosition.Amount), BuyPosition.PosSymbol);
                            SellPosition.NetHedge = "";
                        }
                        else
                        {
                            BuyPosition.NetHedge = VFXUtils.SetAmmount(SellPosition.Amount - BuyPosition.Amount, BuyPosition.PosSymbol);
                            SellPosition.NetHedge = "";
                        }
                    }
                    else
                    {
                        SellPosition.NetHedge = "";
                        BuyPosition.NetHedge = "";
                    }
                }
                // Reached after either branch. The history row text is field 6 followed by field
                // 2, then split on "R,@" inside DefineAccHistory.
                accHistoryKey = ProcessParameters[6] + ProcessParameters[2];
                DefineAccHistory(accHistoryKey, ProcessParameters[3]);
                // A flag of "1" in field 8 on an account without hedging adds a toast and a
                // journal entry naming the order.
                if (ProcessParameters[8] == "1" && !VertexAppManager.Instance.DataBuffer.CurrentAccount.EnableHedging)
                {
                    App.ToastMSG(" Order#" + ProcessParameters[3] + " " + LocalizationResourceManager.Current.GetValue("OrderClosedOnNegHedging"));
                    App.SaveInJournal(" Order#" + ProcessParameters[3] + " has been closed due to hedging not allowed for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                }
                // A nonzero result means the closed ticket has a registered inverse. One opposite
                // order is placed and the entry is then removed, so the inverse fires once.
                long inversePosition = VertexAppManager.Instance.DataBuffer.GetInversePosition(ProcessParameters[3]);
                if (inversePosition != 0)
                {
                    MWSymbol symbol;
                    // The symbol comes from field 3 of the close row and supplies the id and the
                    // quote used for the new order.
                    _ = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(closeRow[3]), out symbol);

                    decimal FreeMargin;
                    // Margin accounts pass their current free margin. Other accounts pass balance
                    // plus credit minus net profit.
                    if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                    {
                        FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
                    }
                    else
                    {
                        FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
                    }

                    // A closed sell (side "-1") is answered with a buy at the ask price, and a
                    // closed buy (side "1") with a sell at the bid price.
                    if (closeRow[5] == "-1")
                    {
                        VertexAppManager.Instance.ClientService.NewBuyOrder(symbol.Id, 1, decimal.Parse(closeRow[4], CultureInfo.InvariantCulture), symbol.AskWithSpread, FreeMargin, VertexAppManager.Instance.DataBuffer.LastTickTime, symbol.LastQuoteTime, "",
                            $"Inverse of position #{inversePosition}", "", 0, -1, "", "");
                        VertexAppManager.Instance.DataBuffer.InversePositions.Remove(inversePosition);

                    }
                    if (closeRow[5] == "1")
                    {
                        VertexAppManager.Instance.ClientService.newSellOrder(symbol.Id, -1, decimal.Parse(closeRow[4], CultureInfo.InvariantCulture), symbol.BidWithSpread, FreeMargin, VertexAppManager.Instance.DataBuffer.LastTickTime, symbol.LastQuoteTime, "",
                            $"Inverse of position #{inversePosition}", "", 0, -1, "", "");
                        VertexAppManager.Instance.DataBuffer.InversePositions.Remove(inversePosition);

                    }

                }





            }
            catch (Exception ex)
            {
                // Parse and index errors in this method end processing at the point of failure.
                // Work already queued to the main thread runs outside this try block.
                VertexAppManager.Instance.TrackError(ex);
            }

        }

        /// <summary>
        /// Builds an AccountHistory from a "R,@" row. Fields: 0 ticket, 1 date, 2 type, 3 symbol
        /// id, 4 amount, 5 side, 6 open time, 7 open SL, 8 close TP, 9 DpWdAj, 10 commission, 11
        /// interest, 13 open ticket, 14 profit, 16 method, 17 note.
        /// </summary>
        public void DefineAccHistory(string CloseRow, string OpenTiket)
        {
            try
            {
                string[] closeRow;

                OpenPosition Openposition = VertexAppManager.Instance.DataBuffer.GetOpenPosition(OpenTiket);
                closeRow = CloseRow.Split(new string[] { "R,@" }, StringSplitOptions.None);
                AccountHistory HistoryRow = new AccountHistory();
                HistoryRow.HasPL = true;
                HistoryRow.Ticket = long.Parse(closeRow[0]);
                HistoryRow.DateTime = closeRow[1];
                // TryParse leaves 0 in its output when it fails, so an empty or unreadable numeric
                // field is recorded as 0.
                decimal.TryParse(closeRow[7], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal OpenSL);
                HistoryRow.OpenSl = OpenSL;
                HistoryRow.Type = closeRow[2];
                long.TryParse(closeRow[3], out long SymbolID);
                HistoryRow.SymbolId = SymbolID;

                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(SymbolID, out MWSymbol symbol);

                // An unknown symbol id leaves the name null.
                HistoryRow.SymbolName = symbol?.Name;

                decimal.TryParse(closeRow[4], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Amount);
                HistoryRow.Amount = Amount;


                HistoryRow.BuySell = closeRow[5];
                HistoryRow.OpenTime = closeRow[6];
                decimal.TryParse(closeRow[8], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal CloseTP);
                HistoryRow.CloseTp = CloseTP;
                decimal.TryParse(closeRow[9], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal DpWdAj);
                HistoryRow.DpWdAj = DpWdAj;
                decimal.TryParse(closeRow[10], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Commissions);
                // The commission is always stored as zero or negative, so both 5 and -5 become -5.
                Commissions = Math.Abs(Commissions) * -1;
                HistoryRow.Commission = Commissions.ToString();
                decimal.TryParse(closeRow[11], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal Interest);
                HistoryRow.Interest = Interest.ToString();
                // A profit supplied by the server is used when present. For ON_CLOSE_TYPE
                // accounts, commission and interest are added to it: 100 + (-5) + (-2) = 93.
                if (closeRow[14] != "")
                {
                    if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE)
                    {
                        HistoryRow.ProfitLoss = decimal.Parse(closeRow[14], NumberStyles.Float, CultureInfo.InvariantCulture);
                        HistoryRow.ProfitLoss += Commissions + Interest;
                    }
                    else
                    {
                        HistoryRow.ProfitLoss = decimal.Parse(closeRow[14], NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                }
                else if (Openposition != null)
                {
                    // With no server profit, the profit is computed from the open position, using
                    // CloseTP as the close price. It stays unset if that position is gone.
                    HistoryRow.ProfitLoss = Openposition.PosSymbol.DealProfit(Openposition.OpenPrice, CloseTP, Amount, Openposition.BuySell, Interest, Commissions, true);
                }
                // Types SL/TP, SS, BS and BL, or type SL with field 14 equal to "5", take the open
                // ticket from field 13. All others use the ticket passed in.
                if (HistoryRow.Type == "SL/TP" || HistoryRow.Type == "SS" || HistoryRow.Type == "BS" || HistoryRow.Type == "BL" || HistoryRow.Type == "SL" && closeRow[14] == "5")
                {
                    HistoryRow.OpenTicket = closeRow[13];
                }
                else
                {
                    HistoryRow.OpenTicket = OpenTiket;
                }
                HistoryRow.Method = closeRow[16];
                HistoryRow.Note = closeRow[17];
                // The row always goes into the analytics buffer when that buffer exists. It goes
                // into HistoryBuffer only while the history page exists.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer != null)
                    {
                        VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Add(HistoryRow);
                    }
                    if (VertexAppManager.Instance.HistoryPage != null)
                    {
                        VertexAppManager.Instance.DataBuffer.HistoryBuffer.Add(HistoryRow);
                        VertexAppManager.Instance.HistoryPage.HistoryListDataSource.Refresh();
                    }

                });


            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        #endregion
    }
}
