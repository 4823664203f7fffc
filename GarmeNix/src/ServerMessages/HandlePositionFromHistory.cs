/*
 * Turns each "R,@"-separated line into an OpenPosition for the selected account and adds its share
 * to the shared account summary. Parsing runs on the calling thread. Each line's buffer swap and
 * summary arithmetic are queued separately to the main thread, so they run after DoAction returns,
 * in line order. Each callback reads the summary totals as earlier callbacks left them and adds to
 * them.
 */
using System;
using Xamarin.Essentials;
using GarmeNix.Responses;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace GarmeNix.ServerMessages
{
/// <summary>
/// Adds or replaces one open position taken from history and updates the account summary for it.
/// </summary>
class HandlePositionFromHistory : ServerResult
{
    ObservableDictionary<long, OpenPosition> test { get; set; }
    /// <summary>
    /// Returns null instead of a task; all the work happens in DoAction.
    /// </summary>
    public Task DoActionAsync(List<string> ProcessParameters)
    {
        return null;
    }
    public void DoAction(List<string> ProcessParameters)
    {
        foreach (string PositionField in ProcessParameters)
        {
            // Index 13 is the highest field read, so a line needs at least 14 fields. With fewer,
            // an IndexOutOfRangeException leaves DoAction, since nothing here catches it, and the
            // remaining lines are not processed.
            string[] ParamtersPositionField = PositionField.Split(new string[] { "R,@" }, StringSplitOptions.None);
            if (ParamtersPositionField.Length == 1)
                continue;


            // A line for another account ends the whole loop, not just that line.
            if (VertexAppManager.Instance.SelectedAccount != long.Parse(ParamtersPositionField[1]))
                return;


            OpenPosition pos = new OpenPosition();
            pos.Id = long.Parse(ParamtersPositionField[2]);
            pos.BuySellDesc = ParamtersPositionField[4];
            pos.SymbolId = long.Parse(ParamtersPositionField[6]);
            // Any side text other than exactly "Buy" counts as a sell, so BuySell is always 1 or
            // -1; it signs the holding value below.
            if (ParamtersPositionField[4] == "Buy")
            {
                pos.BuySell = 1;
            }
            else
            {
                pos.BuySell = -1;
            }
            // Uses the invariant culture, so a dot decimal separator is read the same on every
            // device; a non-numeric field throws FormatException.
            pos.OpenPrice = decimal.Parse(ParamtersPositionField[7], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            pos.Time = ParamtersPositionField[3];
            pos.Interest = decimal.Parse(ParamtersPositionField[13], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            pos.Amount = decimal.Parse(ParamtersPositionField[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);

            // A zero amount skips this line only.
            if (pos.Amount == 0)
                continue;

            // The lambda captures the pos declared inside this loop pass, so each queued callback
            // handles its own position.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // An existing entry with the same id is removed before adding, so the buffer never
                // holds two copies.
                OpenPosition temppos = VertexAppManager.Instance.DataBuffer.GetOpenPosition(pos.Id);
                if (temppos != null)
                {
                    VertexAppManager.Instance.DataBuffer.PositionsBuffer.Remove(temppos);
                    if (VertexAppManager.Instance.TradePage != null)
                    {
                        VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
                    }
                }



                VertexAppManager.Instance.DataBuffer.PositionsBuffer.Add(pos);

                if (VertexAppManager.Instance.TradePage != null)
                {
                    VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
                }

                // The summary totals are adjusted by this position's own share rather than
                // recalculated from every position.
                decimal floutingPl = VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
                decimal holdingValue = VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue;
                decimal holdingValue1 = 0;

                floutingPl += pos.ProfitLoss;

                decimal tempPrice;

                // Buys use the reference symbol's bid and sells its ask. With no reference symbol,
                // 1 is passed to RefPriceCaseVal instead.
                if (pos.BuySell == (long)BSType.Buying)
                    tempPrice = pos.PosSymbol.RefPriceCaseVal(pos.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);
                else
                    tempPrice = pos.PosSymbol.RefPriceCaseVal(pos.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1);

                // Holding value is factor × amount × reference price × current price, signed by
                // side, plus commission; for example 1 × 10 × 1 × 5 × 1 + 2 = 52.
                holdingValue1 = (pos.PosSymbol.SymbolFactor * pos.Amount * tempPrice * pos.CurrentPrice) * pos.BuySell + (pos.Commission);

                holdingValue += holdingValue1;

                // Both totals are stored before the branches below, because Cash, AssetsValue and
                // Equity read them back from the summary.
                VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue = holdingValue;
                VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL = floutingPl;

                // Margin accounts get equity, free margin and margin level recalculated; cash
                // accounts get cash and assets value.
                if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
                {
                    // Order matters: Equity is set before FreeMargin reads it, and both before
                    // CalculateMarginLevel. For example, 1000 + 200 + 50 gives 1250 equity, and a
                    // ReqMargin of 300 leaves 950 free margin.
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
                    // Uses the HoldingValue just stored. For example, a balance of 1000, floating
                    // P/L of 50 and holding value of 52 give 1000 + (50 - 52) = 998.
                    VertexAppManager.Instance.DataBuffer.AccountSummary.Cash =
                        VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
                        (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL -
                        VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue);

                    VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue =
                        VertexAppManager.Instance.DataBuffer.AccountSummary.Balance +
                        VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
                }

            });



        }
    }
}
}
