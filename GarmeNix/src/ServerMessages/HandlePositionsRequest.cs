/*
 * Loads the account's open positions into DataBuffer.PositionsBuffer and keeps the live
 * AccountSummary totals in step. Each record with more than one "R,@" field becomes an
 * OpenPosition. Its buffer add and all the summary arithmetic are queued on the main thread, so
 * totals grow one position at a time in arrival order. A record with a single field only signals
 * that orders were included; if none is seen, the handler ends by asking ClientService for orders.
 * IsCartVisible is cleared first and set again only when a position's Id equals the saved
 * "CartPositionID" preference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandlePositionsRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                bool HasPendingOrders = false;
                if (ProcessParameters.Count == 0)
                    HasPendingOrders = false;

                VertexAppManager.Instance.IsCartVisible = false;

                // If the preference is empty, cartdposid stays 0, so only a position with Id 0
                // could show the cart.
                long cartdposid = 0;
                if (!string.IsNullOrEmpty(App.ReadPreferences("CartPositionID")))
                {
                    cartdposid = Convert.ToInt64(App.ReadPreferences("CartPositionID"));
                }

                foreach (string position in ProcessParameters)
                {
                    string[] rec = position.Split(new[] { "R,@" }, StringSplitOptions.None);
                    if (rec.Length == 1)
                        HasPendingOrders = true;
                    else
                    {
                        // Field 1 is the account id. The first record for a different account
                        // returns at once, skipping later records, the trade-list refresh and the
                        // GetOrders call; positions already queued are still added.
                        if (VertexAppManager.Instance.SelectedAccount != Int64.Parse(rec[1]))
                            return;

                        // Indexes used are 2 Id, 3 Time, 4 side text, 5 Amount, 6 SymbolId, 7 open
                        // price, 11 swap, 13 Interest, 15 Note and 16 frozen flag, so a record
                        // needs at least 17 fields.
                        OpenPosition pos = new OpenPosition();
                        pos.Id = Int64.Parse(rec[2]);
                        pos.BuySellDesc = rec[4];
                        pos.SymbolId = Int64.Parse(rec[6]);

                        // Only the exact text "Buy" gives BuySell 1; any other text gives -1,
                        // which is the sign applied to the holding value below.
                        if (rec[4] == "Buy")
                            pos.BuySell = 1;
                        else
                            pos.BuySell = -1;

                        pos.OpenPrice = Math.Round(decimal.Parse(rec[7], NumberStyles.Float, CultureInfo.InvariantCulture),
                            Math.Abs(pos.PosSymbol.PipLocation), MidpointRounding.AwayFromZero);

                        pos.Note = rec[15];
                        pos.Time = rec[3];
                        pos.Interest = decimal.Parse(rec[13], NumberStyles.Float, CultureInfo.InvariantCulture);
                        pos.Amount = decimal.Parse(rec[5], NumberStyles.Float, CultureInfo.InvariantCulture);
                        var swap = decimal.Parse(rec[11], NumberStyles.Float, CultureInfo.InvariantCulture);
                        pos.IsFreezed = rec[16] == "1";

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            VertexAppManager.Instance.DataBuffer.PositionsBuffer.Add(pos);
                            var FloatPL = VertexAppManager.Instance.DataBuffer
                                .AccountSummary.FloatingPL;

                            if (pos.Id == cartdposid)
                            {
                                VertexAppManager.Instance.IsCartVisible = true;
                            }


                            // FloatingPL is read, increased by this position's ProfitLoss and
                            // written back inside the main-thread action, so the running total
                            // builds up in queue order.
                            decimal sum = VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
                            sum += pos.ProfitLoss;

                            var Margin = VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;

                            VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL = sum;

                            var HoldingValue = VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue;
                            decimal opPrice;
                            decimal Holding = 0;
                            // A buy is valued against the reference symbol's bid with spread and a
                            // sell against its ask; with no reference symbol, 1 is passed to
                            // RefPriceCaseVal.
                            if (pos.BuySell == 1)
                                opPrice = pos.PosSymbol.RefPriceCaseVal(pos.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);
                            else
                                opPrice = pos.PosSymbol.RefPriceCaseVal(pos.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1);

                            // For SymbolFactor 1, Amount 2, CurrentPrice 10, opPrice 1 and a sell,
                            // Holding is -20 plus the commission.
                            Holding = (pos.PosSymbol.SymbolFactor * pos.Amount * pos.CurrentPrice * opPrice * (int)pos.BuySell)
                                + pos.Commission;

                            HoldingValue += Holding;
                            VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue = HoldingValue;

                            // Recomputed after every position. Margin accounts get Equity =
                            // Balance + Credit + FloatingPL and FreeMargin = Equity - ReqMargin,
                            // so 1000 + 0 + 50 - 300 leaves 750 free. Other accounts get Cash =
                            // Balance + FloatingPL - HoldingValue and AssetsValue = Balance +
                            // FloatingPL.
                            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                            {
                                VertexAppManager.Instance.DataBuffer.AccountSummary.Equity =
                                   VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
                                    VertexAppManager.Instance.DataBuffer.AccountSummary.Credit +
                                    VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;

                                VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin =
                                    VertexAppManager.Instance.DataBuffer.AccountSummary.Equity -
                                    VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;

                                VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
                            }
                            else
                            {
                                VertexAppManager.Instance.DataBuffer.AccountSummary.Cash =
                              VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
                              (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL - VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue);
                                VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue =
                     VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL);
                            }
                        });
                    }
                }

                // Queued after all the position actions, so the trade list refreshes behind them.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (VertexAppManager.Instance.TradePage != null)
                        VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
                });

                if (!HasPendingOrders)
                    VertexAppManager.Instance.ClientService.GetOrders();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
